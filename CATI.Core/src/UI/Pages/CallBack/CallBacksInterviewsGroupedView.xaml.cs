using Xamarin.Forms;

namespace CATI.Core.UI.Pages.CallBack
{
    /// <summary>
    /// Callbacks list grouped content
    /// </summary>
    public partial class CallBacksInterviewsGroupedView : Grid
    {
        public CallBacksInterviewsGroupedView()
        {
            // Builds the XAML layout; item taps bind through this grid's BindingContext.
            InitializeComponent();
        }
    }
}
