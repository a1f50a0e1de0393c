/*
 * Code-behind for a Grid whose layout comes from its paired XAML.
 */
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.CallBack
{
    public partial class QualityCheckInterviewView : Grid
    {
        public QualityCheckInterviewView()
        {
            // Builds the XAML-declared children, so named elements exist only after this call.
            InitializeComponent();
        }
    }
}
