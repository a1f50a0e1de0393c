/*
 * Declares a dialog derived from DialogCatiBase whose constructor loads the components declared in
 * its XAML markup.
 */
using CATI.Core.UI.Pages.Shared;

namespace CATI.Core.UI.Pages.Interview
{
    public partial class InterviewSendLogsDialog : DialogCatiBase
    {
        public InterviewSendLogsDialog()
        {
            InitializeComponent();
        }
    }
}
