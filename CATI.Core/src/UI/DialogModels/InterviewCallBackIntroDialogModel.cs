/*
 * First step of the call-back flow. It holds the CallBackDataModel, the caller-supplied close,
 * cancel and continue commands, and a translated HTML message. The constructor builds that
 * message: it warns that a call-back on another day discards the answers, and asks whether a later
 * time today would do.
 */
using CATI.Core.UI.Components;
using CATI.Core.UI.ViewModels;
using GarmeRia.Package.Translator;
using System.Windows.Input;

namespace CATI.Core.UI.DialogModels
{
    public class InterviewCallBackIntroDialogModel : CatiViewModelBase
    {
        private CallBackDataModel _dataModel;
        private ICommand _closeCommand;
        private ICommand _cancelCommand;
        private ICommand _continueCommand;
        private string _htmlMessage;

        /// <summary>
        /// Same CallBackDataModel type as the schedule and confirm dialogs use. This class never
        /// reads it, so the view binds to whatever instance the caller assigns.
        /// </summary>
        public CallBackDataModel DataModel
        {
            get => _dataModel;
            set => SetProperty(ref _dataModel, value);
        }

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

        public ICommand ContinueCommand
        {
            get => _continueCommand;
            set => SetProperty(ref _continueCommand, value);
        }

        public string HtmlMessage
        {
            get => _htmlMessage;
            set => SetProperty(ref _htmlMessage, value);
        }

        public InterviewCallBackIntroDialogModel()
        {
            HtmlMessage = Translate.GetTranslation("survey.call_back_different_day_html",
                "<b>Please note that if you wish to be called back on a different day, your answers will not be saved due to the nature of the survey. You will have to start the survey from the beginning.</b><br /><br />Do you wish to be called back today still at a later time or would you still prefer another day?",
                null);
        }
    }
}
