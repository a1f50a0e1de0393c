using GarmeRia.UI.Common.ViewModels;
using System.Windows.Input;

namespace CATI.Core.UI.Components
{
    /// <summary>
    /// Model for the change language button.
    /// </summary>
    public class ChangeLanguageButtonModel : NotifyBase
    {
        /// <summary>        
        /// The command to execute when the button is pressed.
        /// </summary>
        ICommand _changeLanguageCommand;

        /// <summary>
        /// No command is created here; it stays null until a caller assigns one.
        /// </summary>
        public ChangeLanguageButtonModel()
        {
        }

        /// <summary>
        /// ChangeLanguageCommand property. Throws property changes when its value is modified.
        /// </summary>
        public ICommand ChangeLanguageCommand
        {
            get
            {
                return _changeLanguageCommand;
            }
            set
            {
                // Going through SetProperty lets an already bound button pick up a command
                // assigned later.
                SetProperty(ref _changeLanguageCommand, value);
            }
        }
    }
}
