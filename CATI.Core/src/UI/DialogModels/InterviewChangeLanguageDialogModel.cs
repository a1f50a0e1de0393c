/*
 * Single-choice language picker. The view binds Languages to ButtonView items and routes each tap
 * through ButtonTapped, which keeps at most one item marked and records it in Selected. The close,
 * cancel and confirm commands come from the caller, which can read Selected afterwards.
 */
using CATI.Core.UI.ViewModels;
using System.Collections.Generic;
using System.Windows.Input;

namespace CATI.Core.UI.DialogModels
{
    public class InterviewChangeLanguageDialogModel : CatiViewModelBase
    {
        private ICommand _closeCommand;
        private ICommand _cancelCommand;
        private ICommand _confirmCommand;
        private bool _buttonSelected;
        private IEnumerable<ButtonView> _languages;
        private ButtonView _selected;

        public ICommand CloseCommand
        {
            get => _closeCommand;
            set => SetProperty(ref _closeCommand, value);
        }

        public ICommand CancelCommand
        {
            get => _cancelCommand;
            set => SetProperty(ref _cancelCommand, value);
        }

        public ICommand ConfirmCommand
        {
            get => _confirmCommand;
            set => SetProperty(ref _confirmCommand, value);
        }

        public bool ButtonSelected
        {
            get => _buttonSelected;
            set => SetProperty(ref _buttonSelected, value);
        }

        public IEnumerable<ButtonView> Languages
        {
            get => _languages;
            set => SetProperty(ref _languages, value);
        }

        public ButtonView Selected
        {
            get => _selected;
            // Private setter: only a tap handled by ButtonAction changes the choice.
            private set => SetProperty(ref _selected, value);
        }

        public ICommand ButtonTapped { get; }

        public InterviewChangeLanguageDialogModel()
        {
            ButtonTapped = new Xamarin.Forms.Command((object btn) =>
            {
                ButtonAction(btn);
            });
        }

        private void ButtonAction(object obj)
        {
            // A tap parameter that is not a ButtonView is ignored, and the current choice stays as
            // it is.
            if (obj is ButtonView newBtn)
            {
                // Clearing the old item first keeps only one button highlighted. Tapping the item
                // that is already selected sets it false and then true again, so it ends selected.
                if (Selected != null)
                    Selected.Selected = false;

                newBtn.Selected = true;
                Selected = newBtn;
            }
        }
    }
}
