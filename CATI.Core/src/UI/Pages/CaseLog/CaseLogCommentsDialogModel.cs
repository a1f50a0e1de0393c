/*
 * Comment dialog for the case log, built like the interview notes dialog. The caller supplies the
 * close and send commands, and the class itself creates DeleteCommand.
 */
using System.Windows.Input;
using CATI.Core.UI.Pages.Shared;

namespace CATI.Core.UI.Pages.CaseLog
{
    public class CaseLogCommentsDialogModel : CatiViewModelBase
    {
        private string _note;
        private ICommand _closeCommand;
        private ICommand _sendCommand;
        private ICommand _deleteCommand;

        public CaseLogCommentsDialogModel()
        {
            DeleteCommand = new Xamarin.Forms.Command(() =>
            {
                // Clears Note to null, not to an empty string, so a send handler that reads Note
                // after a delete gets null.
                Note = null;
            });
        }

        public string Note
        {
            get => _note;
            set => SetProperty(ref _note, value);
        }

        public ICommand CloseCommand
        {
            get => _closeCommand;
            set => SetProperty(ref _closeCommand, value);
        }

        public ICommand SendCommand
        {
            get => _sendCommand;
            set => SetProperty(ref _sendCommand, value);
        }

        public ICommand DeleteCommand
        {
            get => _deleteCommand;
            private set => SetProperty(ref _deleteCommand, value);
        }
    }
}
