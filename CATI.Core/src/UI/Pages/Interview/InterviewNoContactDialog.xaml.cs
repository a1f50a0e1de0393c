using CATI.Core.UI.Pages.Shared;

namespace CATI.Core.UI.Pages.Interview
{
    /// <summary>
    /// The dialog shown for a no-contact (or appointment) outcome: the instructions, the address
    /// when there is one, the date and a note, with a confirm button; bound to an
    /// InterviewNoContactDialogModel.
    /// </summary>
    public partial class InterviewNoContactDialog : DialogCatiBase
    {
        /// <summary>
        /// Builds the dialog from its XAML.
        /// </summary>
        public InterviewNoContactDialog()
        {
            InitializeComponent();
        }
    }
}
