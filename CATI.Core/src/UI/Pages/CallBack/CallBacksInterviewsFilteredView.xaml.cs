/*
 * Code-behind for a Xamarin.Forms Grid that only loads its layout from the paired XAML markup.
 */
namespace CATI.Core.UI.Pages.CallBack
{
    public partial class CallBacksInterviewsFilteredView : Xamarin.Forms.Grid
    {
        public CallBacksInterviewsFilteredView()
        {
            InitializeComponent();
        }
    }
}
