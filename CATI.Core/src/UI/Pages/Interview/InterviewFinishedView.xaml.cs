/*
 * Code-behind for a scrolling Xamarin.Forms view whose content comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Pages.Interview
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InterviewFinishedView : ScrollView
    {
        public InterviewFinishedView()
        {
            // Builds the XAML-declared children; named elements are unavailable before this call.
            InitializeComponent();
        }
    }
}
