/*
 * View model for a dialog that confirms a callback after a language problem. It holds the callback
 * data and the close and confirm commands, which whoever creates it must assign. It builds the
 * HTML message once, in the constructor, and every property setter goes through the base class's
 * SetProperty.
 */
using System.Windows.Input;
using CATI.Core.UI.Components;
using CATI.Core.UI.Pages.Shared;
using GarmeRia.Package.Translator;

namespace CATI.Core.UI.Pages.Interview;

public class InterviewLanguageProblemCallBackConfirmDialogModel : CatiViewModelBase
{
    private CallBackDataModel           _dataModel;
    /// <summary>
    /// Both command fields stay null until assigned, since the constructor sets only HtmlMessage.
    /// </summary>
    private ICommand  _closeCommand;
    private ICommand  _confirmCommand;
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

    public InterviewLanguageProblemCallBackConfirmDialogModel()
    {
        // The default text contains <br /> tags, so HtmlMessage is meant to be rendered as HTML
        // rather than shown as plain text.
        HtmlMessage = Translate.GetTranslation("survey.lang_prob_call_back_confirmation_html", "Thank you for your time, someone will call you back<br /><br />OPERATOR: ENTER CALL NOTES BELOW, WHO YOU SPOKE TO AND WHAT THEY SAID. REMEMBER, THIS NUMBER WILL ONLY GET TRANSFERRED TO ANOTHER INTERVIEWER IF YOU ARE ONLINE.]");
    }
}
