/*
 * Holds the state for a language-choice dialog: a set of language buttons, tracking of which one
 * is selected, and close, cancel and confirm commands that are assigned from outside. ButtonTapped
 * routes each tap to ButtonAction, which clears the previous selection before marking the tapped
 * button, so at most one ButtonView ends up selected. Each ButtonView announces a BackgroundColor
 * change whenever its Selected flag changes, so bound views recolor without further code.
 */
using System.Collections.Generic;
using System.Windows.Input;
using CATI.Core.UI.Pages.Shared;
using GarmeRia.UI.Common.Extensions;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.Interview
{
    public class InterviewChangeLanguageDialogModel : CatiViewModelBase
    {
        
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
        
        private ICommand _confirmCommand;
        public ICommand ConfirmCommand
        {
            get => _confirmCommand;
            set => SetProperty(ref _confirmCommand, value);
        }
        public ICommand ButtonTapped { get; }
        
        private bool _buttonSelected;
        public bool ButtonSelected
        {
            get => _buttonSelected;
            set => SetProperty(ref _buttonSelected, value);
        }
        
        private IEnumerable<ButtonView> _languages;
        public IEnumerable<ButtonView> Languages
        {
            get => _languages;
            set => SetProperty(ref _languages, value);
        }
        private ButtonView _selected;
        public ButtonView Selected
        {
            get => _selected;
            private set => SetProperty(ref _selected, value);
        }
        
        public InterviewChangeLanguageDialogModel()
        {
            // The command passes its parameter through untyped; ButtonAction ignores any parameter
            // that is not a ButtonView.
            ButtonTapped = new Command((btn) => ButtonAction(btn) );
        }

        private void ButtonAction(object obj)
        {
            if (obj is ButtonView btn)
            {
                // Clearing the old selection first keeps a single highlight; tapping the already
                // selected button clears it and then sets it again, so it stays selected.
                if (Selected != null) { Selected.Selected = false; }
                btn.Selected = true;
                Selected = btn;
            }
        }
    }

    
    public class ButtonView: Components.KeyTranslation
    {
        private bool _selected;
        public bool Selected
        {
            get => _selected;
            set
            {
                // BackgroundColor is computed from Selected, so its change is announced only when
                // SetProperty reports that the value changed.
                if (SetProperty(ref _selected, value))
                {
                    NotifyWatchers(nameof(BackgroundColor));
                }
            }
        }

        /// <summary>
        /// Colors are looked up by resource key, with DarkBlue and LightBlue passed as the fallback
        /// colors.
        /// </summary>
        public Color BackgroundColor => Selected ? 
            Application.Current.GetResourceColor("ExtraSelectedButtonColor", Color.DarkBlue) : 
            Application.Current.GetResourceColor("ExtraUnselectedButtonColor", Color.LightBlue);

        public ButtonView(int id, string key, string translation = null) : base(id, key, translation)
        {

        }
    }
}
