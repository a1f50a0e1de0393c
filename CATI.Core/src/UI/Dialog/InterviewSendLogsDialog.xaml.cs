/*
 * Code-behind that loads this view's layout from its paired XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Dialog
{
	public partial class InterviewSendLogsDialog : DialogCatiBase
	{
		public InterviewSendLogsDialog()
		{
			// Named XAML elements stay null until this call builds them.
			InitializeComponent();
		}
	}
}
