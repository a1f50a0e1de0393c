/*
 * Code-behind for a dialog built on DialogCatiBase, whose constructor only loads the XAML-defined
 * layout.
 */
using CATI.Core.UI.Pages.Shared;

namespace CATI.Core.UI.Pages.Interview
{
	public partial class InterviewCallBackScheduleDialog : DialogCatiBase
	{
		public InterviewCallBackScheduleDialog()
		{
			InitializeComponent();
		}
	}
}
