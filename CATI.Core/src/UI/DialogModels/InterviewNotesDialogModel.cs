/*
 * Note-editing dialog state. Note holds the text, the caller supplies the close and save commands,
 * and the built-in DeleteCommand clears the text.
 */
using System.Windows.Input;
using CATI.Core.UI.ViewModels;

namespace CATI.Core.UI.DialogModels
{
    public class InterviewNotesDialogModel : CatiViewModelBase
    {
        private string _note;
        private ICommand _closeCommand;
        private ICommand _saveCommand;
        private ICommand _deleteCommand;

        public InterviewNotesDialogModel()
        {
            DeleteCommand = new Xamarin.Forms.Command(() =>
            {
                // Sets Note to null rather than to an empty string, so a save handler that reads
                // Note afterwards must accept null.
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

        public ICommand SaveCommand
        {
            get => _saveCommand;
            set => SetProperty(ref _saveCommand, value);
        }

        public ICommand DeleteCommand
        {
            get => _deleteCommand;
            private set => SetProperty(ref _deleteCommand, value);
        }
    }
}
