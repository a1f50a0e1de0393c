/*
 * Code-behind for a Grid view whose layout and children are declared in compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CallBacksInterviewsFilteredView : Grid
    {
        public CallBacksInterviewsFilteredView()
        {
            // Builds the XAML-declared children, which do not exist until this call.
            InitializeComponent();
        }
    }
}
