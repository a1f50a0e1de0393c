/*
 * Grid-based view whose children come from its XAML counterpart.
 */
using Xamarin.Forms;

namespace CATI.Core.UI.View
{
	public partial class QualityCheckInterviewReviewEndView : Grid
	{
		public QualityCheckInterviewReviewEndView()
		{
			// Builds the XAML-declared children; without it the grid stays empty.
			InitializeComponent();
		}
	}
}
