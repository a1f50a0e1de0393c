using CATI.Core.UI.Components;
using CATI.Core.UI.Pages.Shared;
using GarmeRia.Package.Translator;
using System.Windows.Input;

namespace CATI.Core.UI.Pages.Interview
{
    /// <summary>
    /// The message is set once in the constructor; changing language afterwards does not refresh it
    /// unless HtmlMessage is reassigned.
    /// </summary>
    public class InterviewCallBackIntroDialogModel : CatiViewModelBase
    {
        /// <summary>
        /// Every property goes through SetProperty so bound views are notified of changes.
        /// </summary>
        private CallBackDataModel _dataModel;

        /// <summary>
        /// The commands are not created here; whoever opens the dialog must assign them, or the
        /// buttons bound to them do nothing.
        /// </summary>
        private ICommand _closeCommand;
        private ICommand _cancelCommand;
        private ICommand _continueCommand;

        private string _htmlMessage;

        /// <summary>
        /// Call back data
        /// </summary>
        public CallBackDataModel DataModel { get => _dataModel; set => SetProperty(ref _dataModel, value); }

        /// <summary>
        /// Command for closing
        /// </summary>
        public ICommand CloseCommand { get => _closeCommand; set => SetProperty(ref _closeCommand, value); }

        /// <summary>
        /// Command for cancelling
        /// </summary>
        public ICommand CancelCommand { get => _cancelCommand; set => SetProperty(ref _cancelCommand, value); }

        /// <summary>
        /// Command for Continuing
        /// </summary>
        public ICommand ContinueCommand { get => _continueCommand; set => SetProperty(ref _continueCommand, value); }

        /// <summary>
        /// Html message
        /// </summary>
        public string HtmlMessage { get => _htmlMessage; set => SetProperty(ref _htmlMessage, value); }

        /// <summary>
        /// Dialog model that presents the user with a message indicating that they could have their call back on a day later than today
        /// </summary>
        public InterviewCallBackIntroDialogModel()
        {
            // The second argument is the fallback text used when the key has no translation; it is
            // HTML, so it must be shown by a view that renders markup rather than plain text.
            HtmlMessage = Translate.GetTranslation("survey.call_back_different_day_html",
                              @"<b>Please note that if you wish to be called back on a different day, your answers will not be saved due to the nature of the survey. You will have to start the survey from the beginning.</b><br /><br />Do you wish to be called back today still at a later time or would you still prefer another day?");
        }
    }
}
