/*
 * A Xamarin.Forms Grid view whose constructor only calls InitializeComponent to build its content.
 */
using Xamarin.Forms;

namespace CATI.Core.UI.View
{
    public partial class QualityCheckInterviewsPerformedView : Grid
    {
        public QualityCheckInterviewsPerformedView()
        {
            InitializeComponent();
        }
    }
}
