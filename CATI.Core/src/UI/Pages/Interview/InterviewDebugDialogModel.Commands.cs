/*
 * Exposes export, share and close commands for the debug dialog. None is created here, so whoever
 * shows the dialog must assign them, and each setter raises a property change so bindings pick up
 * the new command.
 */
using System.Windows.Input;
using CATI.Core.UI.Pages.Shared;
using Xamarin.Forms.Extended;

namespace CATI.Core.UI.Pages.Interview
{
    public class InterviewDebugDialogModel : CatiViewModelBase
    {
        
        private ICommand _exportCommand;
        public ICommand ExportCommand
        {
            get => _exportCommand;
            set => SetProperty(ref _exportCommand, value);
        }
        
        private ICommand _shareCommand;
        public ICommand ShareCommand
        {
            get => _shareCommand;
            set => SetProperty(ref _shareCommand, value);
        }
        
        private ICommand _closeCommand;
        public ICommand CloseCommand
        {
            get => _closeCommand;
            set => SetProperty(ref _closeCommand, value);
        }
    }
}
