/*
 * Grid view whose contents come entirely from its paired XAML markup.
 */
using CATI.Core.Resources.Fonts;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Pages.CallBack
{
    public partial class QualityCheckInterviewReviewEndView : Grid
    {
        public QualityCheckInterviewReviewEndView ()
        {
            // Builds the XAML-declared children; without it the grid stays empty.
            InitializeComponent ();
        }
    }
}
