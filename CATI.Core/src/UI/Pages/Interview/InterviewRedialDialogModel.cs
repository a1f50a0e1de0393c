/*
 * Holds the two commands the redial prompt binds to, storing each through the base class's
 * SetProperty helper, so replacing a command after binding takes the same path as any other
 * property.
 */
using CATI.Core.UI.Pages.Shared;
using System.Windows.Input;

namespace CATI.Core.UI.Pages.Interview
{
    /// <summary>
    /// Model for the redial prompt. The caller assigns both commands.
    /// </summary>
    public class InterviewRedialDialogModel : CatiViewModelBase
    {
        private ICommand _closeCommand;
        private ICommand _redialCommand;

        public ICommand CloseCommand
        {
            get => _closeCommand;
            set => SetProperty(ref _closeCommand, value);
        }

        public ICommand RedialCommand
        {
            get => _redialCommand;
            set => SetProperty(ref _redialCommand, value);
        }

        /// <summary>
        /// Both commands stay null after construction until the caller assigns them.
        /// </summary>
        public InterviewRedialDialogModel()
        {
        }
    }
}
