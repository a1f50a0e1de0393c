namespace CATI.Core.UI.Dialog
{
    /// <summary>
    /// Displays an Interview Call Back Schedule Dialog, to set up a new meeting time.
    /// </summary>
    /// <example>
    /// <code>
    /// new InterviewCallBackScheduleDialog();
    /// </code>
    /// </example>
    public partial class InterviewCallBackScheduleDialog : DialogCatiBase
    {
        /// <inheritdoc />
        public InterviewCallBackScheduleDialog()
        {
            // Loads the paired XAML; without this call the title, pickers and Next button never
            // exist.
            this.InitializeComponent();
        }
    }
}
