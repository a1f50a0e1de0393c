/*
 * Code-behind for a Xamarin.Forms Grid whose content is declared in XAML.
 */
namespace CATI.Core.UI.Pages.Shared
{
	public partial class ChangeLanguageView : global::Xamarin.Forms.Grid
	{
		public ChangeLanguageView ()
		{
			// Builds the XAML-declared children; without this call the grid stays empty.
			this.InitializeComponent ();
		}
	}
}
