/*
 * View-model behind a verification dialog, holding the email and password entries, an error
 * message, a verifying flag, a continue flag, the proceed-button caption and three commands. Every
 * setter goes through SetProperty, so bound controls are notified of changes. The commands carry
 * no logic of their own and are assigned by whoever builds the model.
 */
using System.Windows.Input;
using CATI.Core.UI.Pages.Shared;
using GarmeRia.Package.Translator;

namespace CATI.Core.UI.Pages.Billing
{
    public class DialogVerifyUserModel : CatiViewModelBase
    {
        private string _proceedText;
        public string ProceedText
        {
            get
            {
                // A null or empty caption falls back to the translated "dialog.continue" text, so
                // setting ProceedText to "" makes the next read return the translation. The
                // fallback is written straight to the field, so no change notification is raised
                // for it.
                if (string.IsNullOrEmpty(_proceedText))
                    _proceedText = Translate.GetTranslation("dialog.continue", "Continue");
                return _proceedText;
            }
            set => SetProperty(ref _proceedText, value);
        }

        private bool _verifying;
        public bool Verifying
        {
            get => _verifying;
            set => SetProperty(ref _verifying, value);
        }

        private string _emailEntry;
        public string EmailEntry
        {
            get => _emailEntry;
            set => SetProperty(ref _emailEntry, value);
        }

        private string _passwordEntry;
        public string PasswordEntry
        {
            get => _passwordEntry;
            set => SetProperty(ref _passwordEntry, value);
        }

        private string _errorText;
        public string ErrorText
        {
            get => _errorText;
            set => SetProperty(ref _errorText, value);
        }

        private ICommand _closeCommand;
        public ICommand CloseCommand
        {
            get => _closeCommand;
            set => SetProperty(ref _closeCommand, value);
        }

        private ICommand _cancelCommand;
        public ICommand CancelCommand
        {
            get => _cancelCommand;
            set => SetProperty(ref _cancelCommand, value);
        }

        private ICommand _continueCommand;
        public ICommand ContinueCommand
        {
            get => _continueCommand;
            set => SetProperty(ref _continueCommand, value);
        }

        /// <summary>
        /// Plain flag with change notification.
        /// </summary>
        private bool _continueClicked;
        public bool ContinueClicked
        {
            get => _continueClicked;
            set => SetProperty(ref _continueClicked, value);
        }
    }
}
