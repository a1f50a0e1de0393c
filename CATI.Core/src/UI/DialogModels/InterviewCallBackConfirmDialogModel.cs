/*
 * Dialog state for confirming a scheduled call-back. It carries the CallBackDataModel and the
 * close and confirm commands, all supplied by the caller. Its only work of its own is in the
 * constructor, which loads the confirmation HTML from the translator.
 */
using System.Windows.Input;
using CATI.Core.UI.Components;
using CATI.Core.UI.ViewModels;
using GarmeRia.Package.Translator;

namespace CATI.Core.UI.DialogModels
{
    public class InterviewCallBackConfirmDialogModel : CatiViewModelBase
    {
        private CallBackDataModel _dataModel;
        private ICommand _closeCommand;
        private ICommand _confirmCommand;
        private string _htmlMessage;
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

        public ICommand ConfirmCommand
        {
            get => _confirmCommand;
            set => SetProperty(ref _confirmCommand, value);
        }

        public string HtmlMessage
        {
            get => _htmlMessage;
            set => SetProperty(ref _htmlMessage, value);
        }

        public InterviewCallBackConfirmDialogModel()
        {
            // Looked up once, under the survey.call_back_confirmation_html key, with the inline
            // HTML as default text and null as the third argument. The public setter lets a caller
            // replace the message afterwards.
            HtmlMessage = Translate.GetTranslation("survey.call_back_confirmation_html",
                "Thank you, we will call you back at the date and time you requested. Thank you again and have a great rest of your day!<br /><br />[OPERATOR: ENTER CALL NOTES BELOW, WHO YOU SPOKE TO AND WHAT THEY SAID]",
                null);
        }
    }
}
