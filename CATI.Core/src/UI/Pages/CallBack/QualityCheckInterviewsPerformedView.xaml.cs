/*
 * Grid-based view whose contents are declared in XAML markup that is compiled ahead of time.
 */
using GarmeRia.UI.Common;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Pages.CallBack
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QualityCheckInterviewsPerformedView : Grid
    {
        public QualityCheckInterviewsPerformedView()
        {
            // Builds the children declared in the XAML; without this call the grid stays empty.
            InitializeComponent();
        }
    }
}
