/*
 * Builds this Grid-based view by loading its compiled XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class QualityCheckInterviewView : Grid
	{
		public QualityCheckInterviewView ()
		{
			// Named XAML elements stay null until this call sets them.
			InitializeComponent ();
		}
	}
}
