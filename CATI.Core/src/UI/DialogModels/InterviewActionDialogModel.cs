/*
 * Bindable state for the in-interview action menu: seven command slots and three boolean Show
 * flags. The caller fills in every slot, because the class builds no commands itself. Each setter
 * goes through SetProperty, so replacing a command or toggling a flag after binding raises a
 * change notification for that one property.
 */
using CATI.Core.UI.ViewModels;
using System.Windows.Input;

namespace CATI.Core.UI.DialogModels
{
    public class InterviewActionDialogModel : CatiViewModelBase
    {
        private ICommand _closeCommand;
        private ICommand _noteCommand;
        /// <summary>
        /// Backs ChangeLanguageCommand, although the field and property names differ.
        /// </summary>
        private ICommand _languageCommand;
        /// <summary>
        /// Set separately from ChangeLanguageCommand, so a command can be assigned while this flag
        /// stays false.
        /// </summary>
        private bool _showChangeLanguage;
        private ICommand _dispositionCommand;
        private ICommand _sendLogsCommand;
        private ICommand _redialCommand;
        /// <summary>
        /// Like ShowChangeLanguage, this is independent of its command; neither property checks the
        /// other.
        /// </summary>
        private bool _showRedial;
        private ICommand _debugCommand;
        private bool _showDebug;

        public InterviewActionDialogModel()
        {
        }

        public ICommand CloseCommand
        {
            get => _closeCommand;
            set => SetProperty(ref _closeCommand, value);
        }

        public ICommand NoteCommand
        {
            get => _noteCommand;
            set => SetProperty(ref _noteCommand, value);
        }

        public ICommand ChangeLanguageCommand
        {
            get => _languageCommand;
            set => SetProperty(ref _languageCommand, value);
        }

        public bool ShowChangeLanguage
        {
            get => _showChangeLanguage;
            set => SetProperty(ref _showChangeLanguage, value);
        }

        public ICommand DispositionCommand
        {
            get => _dispositionCommand;
            set => SetProperty(ref _dispositionCommand, value);
        }

        public ICommand SendLogsCommand
        {
            get => _sendLogsCommand;
            set => SetProperty(ref _sendLogsCommand, value);
        }

        public ICommand RedialCommand
        {
            get => _redialCommand;
            set => SetProperty(ref _redialCommand, value);
        }

        public bool ShowRedial
        {
            get => _showRedial;
            set => SetProperty(ref _showRedial, value);
        }

        public ICommand DebugCommand
        {
            get => _debugCommand;
            set => SetProperty(ref _debugCommand, value);
        }

        public bool ShowDebug
        {
            get => _showDebug;
            set => SetProperty(ref _showDebug, value);
        }
    }
}
