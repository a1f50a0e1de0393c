/*
 * Code-behind for a Xamarin.Forms ScrollView whose content is declared in XAML.
 */
using Xamarin.Forms;

namespace CATI.Core.UI.View
{
	public partial class InterviewFinishedView : ScrollView
    {
        public InterviewFinishedView()
        {
			// Loads the XAML content; named elements stay null until this runs.
			this.InitializeComponent ();
        }
    }
}
