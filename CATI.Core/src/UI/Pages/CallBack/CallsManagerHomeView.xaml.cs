/*
 * A Xamarin.Forms grid whose children come from its XAML markup.
 */
namespace CATI.Core.UI.Pages.CallBack
{
  public partial class CallsManagerHomeView : global::Xamarin.Forms.Grid
  {
    public CallsManagerHomeView ()
    {
      // Named child elements stay null until this call loads the markup.
      InitializeComponent ();
    }
  }
}
