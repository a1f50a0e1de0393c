/*
 * Bindable state for the send-logs dialog. The caller supplies the cancel, close and send
 * commands, and Notes holds free text for the view to bind. Beyond the SetProperty change
 * notifications, the class adds no behaviour.
 */
using CATI.Core.UI.Pages.Shared;
using System.Windows.Input;

namespace CATI.Core.UI.Pages.Interview
{
    public class InterviewSendLogsDialogModel : CatiViewModelBase
    {
        private ICommand _cancelCommand;
        private ICommand _closeCommand;
        private ICommand _sendLogsCommand;
        private string _notes;

        public ICommand CancelCommand
        {
            get => _cancelCommand;
            set => SetProperty(ref _cancelCommand, value);
        }

        public ICommand CloseCommand
        {
            get => _closeCommand;
            set => SetProperty(ref _closeCommand, value);
        }

        public ICommand SendLogsCommand
        {
            get => _sendLogsCommand;
            set => SetProperty(ref _sendLogsCommand, value);
        }

        public string Notes
        {
            get => _notes;
            set => SetProperty(ref _notes, value);
        }

        public InterviewSendLogsDialogModel()
        {
        }
    }
}
