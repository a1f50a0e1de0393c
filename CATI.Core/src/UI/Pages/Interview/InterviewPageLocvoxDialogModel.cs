using System.Windows.Input;
using CATI.Core.UI.Pages.Shared;

namespace CATI.Core.UI.Pages.Interview
{
    /// <summary>
    /// The dialog shown while the app waits for LocVox.
    /// </summary>
    public class InterviewPageLocvoxDialogModel : CatiViewModelBase
    {
        private string _waitingForLocVoxTranslation;
        private ICommand _cancelCommand;

        /// <summary>
        /// The text shown while waiting.
        /// </summary>
        public string WaitingForLocVoxTranslation
        {
            get => _waitingForLocVoxTranslation;
            set => SetProperty(ref _waitingForLocVoxTranslation, value);
        }

        /// <summary>
        /// Closes the dialog.
        /// </summary>
        public ICommand CancelCommand
        {
            get => _cancelCommand;
            set => SetProperty(ref _cancelCommand, value);
        }
    }
}
