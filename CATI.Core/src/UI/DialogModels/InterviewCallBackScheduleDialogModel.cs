/*
 * Middle step of the call-back flow, which asks when to call back. It exposes the
 * CallBackDataModel, the caller-supplied close and next commands, a translated HTML prompt and a
 * MinimumDate.
 */
using System;
using System.Windows.Input;
using CATI.Core.UI.Components;
using CATI.Core.UI.ViewModels;
using GarmeRia.Package.Translator;

namespace CATI.Core.UI.DialogModels
{
    public class InterviewCallBackScheduleDialogModel : CatiViewModelBase
    {
        private CallBackDataModel _dataModel;
        private ICommand _closeCommand;
        private ICommand _nextCommand;
        private string _htmlMessage;
        private DateTime _minimumDate;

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

        public ICommand NextCommand
        {
            get => _nextCommand;
            set => SetProperty(ref _nextCommand, value);
        }

        public string HtmlMessage
        {
            get => _htmlMessage;
            set => SetProperty(ref _htmlMessage, value);
        }

        /// <summary>
        /// Stays default(DateTime) until the caller assigns it, because the constructor sets only
        /// HtmlMessage.
        /// </summary>
        public DateTime MinimumDate
        {
            get => _minimumDate;
            set => SetProperty(ref _minimumDate, value);
        }

        public InterviewCallBackScheduleDialogModel()
        {
            // The prompt is resolved from the survey.call_back_when_html key, with the inline HTML
            // passed as default text.
            HtmlMessage = Translate.GetTranslation("survey.call_back_when_html",
                "<b>When would be a good time to call you back?</b><br /><br />[OPERATOR: RECORD SELECTION]",
                null);
        }
    }
}
