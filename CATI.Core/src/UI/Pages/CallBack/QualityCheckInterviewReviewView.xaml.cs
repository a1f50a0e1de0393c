/*
 * A Xamarin.Forms grid view whose content is declared in compiled XAML.
 */
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.CallBack
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class QualityCheckInterviewReviewView : Grid
    {
        public QualityCheckInterviewReviewView()
        {
            // Builds the children declared in XAML; without this call the grid stays empty.
            InitializeComponent();
        }
    }
}
