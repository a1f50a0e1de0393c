/*
 * Backs a dialog where a language is picked from a set of ButtonView options, and tracks one
 * selection and whether the dialog may proceed. Taps arrive through ButtonTapped, which moves the
 * single selected flag to the tapped button and recomputes CanContinue. Choosing the button with
 * Id 1 switches to free-text mode, where CanContinue follows the length of OtherLanguage as it is
 * typed. GetSelectedLanguage then returns either the typed text or the chosen button's Key. The
 * close, cancel and confirm commands are not created here; they are supplied from outside through
 * their setters.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using CATI.Core.UI.Pages.Shared;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.Interview
{
    public class InterviewLanguageProblemDialogModel : CatiViewModelBase
    {
        private ICommand _closeCommand;

        public ICommand CloseCommand
        {
            get { return _closeCommand; }
            set { this.SetProperty(ref _closeCommand, value); }
        }

        private ICommand _cancelCommand;

        public ICommand CancelCommand
        {
            get { return _cancelCommand; }
            set { this.SetProperty(ref _cancelCommand, value); }
        }

        private ICommand _confirmCommand;

        public ICommand ConfirmCommand
        {
            get { return _confirmCommand; }
            set { this.SetProperty(ref _confirmCommand, value); }
        }

        private bool _buttonSelected;

        public bool ButtonSelected
        {
            get { return _buttonSelected; }
            set { this.SetProperty(ref _buttonSelected, value); }
        }

        private bool _canContinue;

        public bool CanContinue
        {
            get { return _canContinue; }
            set { this.SetProperty(ref _canContinue, value); }
        }

        private IEnumerable<ButtonView> _languages;

        public IEnumerable<ButtonView> Languages
        {
            get { return _languages; }
            set { SetProperty(ref _languages, value); }
        }

        
        private ButtonView _selected;

        public ButtonView Selected
        {
            get { return _selected; }
            private set { SetProperty(ref _selected, value); }
        }

        private string _otherLanguage;

        /// <summary>
        /// The check uses the incoming value before it is stored, so "F" leaves CanContinue false
        /// and "Fr" sets it true. While a listed button is selected, typing does not change
        /// CanContinue.
        /// </summary>
        public string OtherLanguage
        {
            get { return _otherLanguage; }
            set
            {
                if (IsOtherSelected)
                {
                    if (!String.IsNullOrEmpty(value) && value.Length > 1)
                    {
                        CanContinue = true;
                    }
                    else
                    {
                        CanContinue = false;
                    }

                }
                SetProperty(ref _otherLanguage, value);
            }
        }

        private bool _isOtherSelected;

        public bool IsOtherSelected
        {
            get { return _isOtherSelected; }
            private set { this.SetProperty(ref _isOtherSelected, value); }
        }

        public ICommand ButtonTapped { get; }

        public InterviewLanguageProblemDialogModel()
        {
            ButtonTapped = new Command(btn => ButtonAction(btn));            
        }

        /// <summary>
        /// Selected stays null until the first tap, so this expects a button to have been tapped
        /// already. When the Id 1 option is chosen it returns the typed text, which may still be
        /// empty.
        /// </summary>
        public string GetSelectedLanguage()
        {
            if(IsOtherSelected)
            {
                return OtherLanguage;
            }
            else
            {
                return Selected.Key;
            }
        }

        /// <summary>
        /// Parameters that are not a ButtonView are ignored. The previous button is cleared first,
        /// so at most one button shows as selected.
        /// </summary>
        private void ButtonAction(object obj)
        {
            if (obj is ButtonView btn)
            {
                if (Selected != null)
                {
                    Selected.Selected = false;
                }                
                btn.Selected = true;
                Selected = btn;
                // Id 1 marks the free-text option. Typed text is kept when switching away and
                // back, so returning here checks the stored text against the same two-character
                // rule as the setter.
                if (btn.Id == 1)
                {
                    IsOtherSelected = true;
                    if (!String.IsNullOrEmpty(OtherLanguage) && OtherLanguage.Length > 1)
                    {
                        CanContinue = true;
                    }
                    else
                    {
                        CanContinue = false;
                    }              
                }
                else
                {
                    // Any other button is a complete answer on its own, so continuing is allowed
                    // at once.
                    IsOtherSelected = false;
                    CanContinue = true;
                }
            }

        }
    }
}
