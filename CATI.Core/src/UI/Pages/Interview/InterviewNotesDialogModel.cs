/*
 * Holds the state for a notes dialog: the note text plus close, save and delete commands, each
 * stored through the base class's SetProperty. The caller assigns the close and save commands,
 * while the delete command is built in the constructor.
 */
using System.Windows.Input;
using CATI.Core.UI.Pages.Shared;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.Interview
{
    public class InterviewNotesDialogModel : CatiViewModelBase
    {
        private string _note;
        private ICommand _closeCommand;
        private ICommand _saveCommand;


        public InterviewNotesDialogModel()
        {
            // Delete only sets Note to null; it neither closes the dialog nor invokes SaveCommand.
            DeleteCommand = new Command(() =>
                Note = null);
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

        public ICommand SaveCommand
        {
            get => _saveCommand;
            set => SetProperty(ref _saveCommand, value);
        }

        private ICommand _deleteCommand;
        public ICommand DeleteCommand
        {
            get => _deleteCommand;
            private set => SetProperty(ref _deleteCommand, value);
        }
    }
}
