/*
 * Code-behind for a Xamarin.Forms Grid whose content comes from XAML.
 */
namespace CATI.Core.UI.View
{
    public partial class QualityCheckInterviewView : Xamarin.Forms.Grid
    {
        public QualityCheckInterviewView ()
        {
            // Loads the XAML-declared children; without it the grid stays empty.
            InitializeComponent();
        }
    }
}
