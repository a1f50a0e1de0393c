/*
 * Grid-based view whose content is built from its XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Pages.CallBack
{
	public partial class QualityCheckPollsView : Grid
	{
		public QualityCheckPollsView ()
		{
			// Builds the XAML-declared children; they are unavailable before this call.
			InitializeComponent();
		}
	}
}
