/*
 * Drives the callback page that confirms the respondent is the same person as before. It lists
 * their earlier demographic answers under a prompt taken from the callback settings. As on the
 * intro page, OnAppearing requires four inputs, then builds the prompt on a worker thread and
 * publishes it on the UI thread. Continue deletes the record and resumes the existing interview.
 * No Match opens a dialog that either restarts with a new respondent (base ResumeNewRespondent) or
 * declines. Declining deletes the record and picks a list page to return to, trying the same three
 * destinations in the same order as the intro page.
 */
using CATI.Core.Models;
using CATI.Core.Services;
using CATI.Core.UI.Dialog;
using GarmeRia.Package.Survey.Models;
using GarmeRia.Package.Translator;
using GarmeRia.UI.PagesWithSubviews.Services;
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Windows.Input;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Quavivio.GpProcessor.Impl;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Device.Services;
using GarmeRia.Quavivio.GpProcessor.Common.Client;
using GarmeRia.Core;
using GarmeRia.Device.Extensions;
using Xamarin.CommunityToolkit.ObjectModel;

namespace CATI.Core.UI.ViewModels
{
    public class CallBackInterviewVerifyViewModel : CallBackInterviewBaseViewModel
    {
        private readonly IViewFactory _viewFactory;
        /// <summary>
        /// The base class keeps these services privately, so this class holds its own references
        /// for resuming and for the navigation query.
        /// </summary>
        private readonly CallBackService _callBackService;
        private readonly InterviewProcess _interviewProcess;

        /// <summary>
        /// Starts true and is changed only by LoadUserSurveyContext once it has counted the
        /// demographic responses.
        /// </summary>
        private bool _hasVerificationsQuestions = true;
        private Poll _poll;
        private string _promptHtml;
        private string _demographicsHtml;
        private CallBackSettings _callBackSettings;

        /// <summary>
        /// Retains the QualityCheckPolls
        /// </summary>
        public IList<QualityCheckPollInfo> QualityCheckPolls { get; set; }
        /// <summary>
        /// Used to refer back to the Poll when loading UI
        /// </summary>
        public Poll Poll
        {
            get { return _poll; }
            set { SetProperty(ref _poll, value); }
        }
        public bool HasVerificationsQuestions
        {
            get { return _hasVerificationsQuestions; }
            set { SetProperty(ref _hasVerificationsQuestions, value); }
        }
        /// <summary>
        /// Contains notes entered by the dropped respondent
        /// </summary>
        public string Notes
        {
            // This value is read from Record and is null until a record is supplied.
            get { return Record?.Notes; }
        }
        /// <summary>
        /// Prompt HTML set by client
        /// </summary>
        public string PromptHtml
        {
            get { return _promptHtml; }
            set { SetProperty(ref _promptHtml, value); }
        }
        /// <summary>
        /// Demographics HTML that was used to start callback
        /// </summary>
        public string DemographicsHtml
        {
            get { return _demographicsHtml; }
            set { SetProperty(ref _demographicsHtml, value); }
        }
        /// <summary>
        /// Client Callback settings
        /// </summary>
        public CallBackSettings CallBackSettings
        {
            get { return _callBackSettings; }
            set { SetProperty(ref _callBackSettings, value); }
        }
        #region Binding Commands
        public ICommand ContinueCommand { get; }
        public ICommand NoMatchCommand { get; }
        #endregion
        #region Constructor
        public CallBackInterviewVerifyViewModel(IMessagingService msgService, EnumeratorService enumeratorService,
            NetworkService networkService, SurveySyncController surveySyncController, InterviewProcess interviewProcess,
            CallBackService callBackService, InterviewerAppService interviewerAppService, IViewFactory viewFactory) 
            : base(msgService, enumeratorService, networkService, surveySyncController, interviewProcess, 
                  callBackService, interviewerAppService)
        {
            _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
            _callBackService = callBackService ?? throw new ArgumentNullException(nameof(callBackService));
            _interviewProcess = interviewProcess ?? throw new ArgumentNullException(nameof(interviewProcess));
            // Continue awaits the resume work, while No Match only opens a dialog.
            ContinueCommand = new Command(async () => { await ResumeExistingSurvey(); });
            NoMatchCommand = new Command(() => { NoMatchAction(); });
        }
        #endregion

        #region Methods
        /// <summary>
        /// This check must pass before the load starts: all four values come from the page that
        /// opened this one. IsBusy is set before Task.Run, so a second appearance during loading
        /// does not queue another build.
        /// </summary>
        public override void OnAppearing()
        {
            base.OnAppearing();
            // Verify we have our data before continueing
            if (SurveyContext == null)
                throw new ArgumentNullException("SurveyContext must be supplied to this view");
            if (Poll == null)
                throw new ArgumentNullException("Poll must be supplied to this view");
            if (Record == null)
                throw new ArgumentNullException("Record must be supplied to this view");
            if (IntervieweeData == null)
                throw new ArgumentNullException("IntervieweeData must be supplied to this view");

            // Do not block this operation
            if (!IsBusy)
            {
                // Get callback settings and the HTML to display
                IsBusy = true;
                Task.Run(() => LoadUserSurveyContext(true));
            }
        }
        /// <summary>
        /// Builds the prompt in two parts. First come the verification questions: active responses
        /// flagged IsCallBackDemographic, ordered by ModifiedDate. If there are none, the prompt is
        /// only a no-questions message and HasVerificationsQuestions becomes false. Otherwise a
        /// header is chosen using the same language rules as the intro page, then each question is
        /// appended. Example with two questions: header&lt;br /&gt;&lt;br
        /// /&gt;&lt;b&gt;Q1&lt;/b&gt;&lt;br /&gt;A1&lt;br /&gt;&lt;br
        /// /&gt;&lt;b&gt;Q2&lt;/b&gt;&lt;br /&gt;A2.
        /// </summary>
        private void LoadUserSurveyContext(bool hideLoadingWhenDone)
        {
            try
            {
                // Load client side settings
                CallBackSettings callBackSettings = SurveyContext.GetCallBackSettings();

                // Determine language to use
                string languageIso = Record.ClientLanguage;

                // Assemble our Callback resume HTML
                StringBuilder promptHtml = new StringBuilder();
                // A null UserPollState or ActiveResponses makes questions null, which the check
                // below counts as zero.
                var questions = SurveyContext.UserPollState?.ActiveResponses?.Where(r => r.IsCallBackDemographic).OrderBy(cb => cb.ModifiedDate);
                if ((questions?.Count() ?? 0) <= 0)
                {
                    HasVerificationsQuestions = false;
                    promptHtml.Append(Translate.GetTranslation("callback.call_back_no_questions", "There are no questions present to verify the current user."));
                }
                else
                {
                    HasVerificationsQuestions = true;
                    // The language fallback is only worked out when there are questions to show.
                    if (string.IsNullOrEmpty(languageIso))
                        languageIso = SurveyContext?.Poll?.DefaultLanguage;
                    // If verificationResource is null, or no language could be found, the default
                    // text below is used.
                    if (languageIso != null && (callBackSettings?.verificationResource?.ContainsKey(languageIso) ?? false))
                    {
                        // StringBuilder.Append of null adds nothing, so a missing confirmationText
                        // leaves the length at 0 and the default header below is used.
                        promptHtml.Append(callBackSettings.verificationResource[languageIso]?.confirmationText);
                    }
                    // If we do not have a value, set it to a default value
                    if (promptHtml.Length == 0)
                        promptHtml.Append(Translate.GetTranslation("callback.call_back_answer_questions", "Can you reply to the below questions so that I can confirm that I am speaking to the same person and we can continue?"));
                    // Iterate and append
                    foreach (ContextUserResponse cb in questions)
                    {
                        // The separator is added only when text precedes it, so the output never
                        // begins with line breaks.
                        if (promptHtml.Length > 0)
                            promptHtml.Append("<br /><br />");
                        // The question text is inserted as-is, so any markup in it is rendered.
                        // The answer text is HTML-encoded, so its characters show literally.
                        promptHtml.Append("<b>" + cb.QuestionText + "</b>");
                        promptHtml.Append("<br />");
                        promptHtml.Append(WebUtility.HtmlEncode(cb.AnswerText));
                    }
                }
                // All on UI thread (so number does not jump)
                ThreadHelper.RunOnUiThread(() =>
                {
                    // Set Properties
                    CallBackSettings = callBackSettings;
                    // The settings, prompt and busy flag are published together on the UI thread.
                    // The failure path below shows an alert and clears IsBusy only when
                    // hideLoadingWhenDone is true.
                    PromptHtml = promptHtml.ToString();
                    // Clear Loading
                    if (hideLoadingWhenDone)
                        IsBusy = false;
                });
            }
            catch (Exception ex)
            {
                Log.Error("Loading getting Callback SurveyContext", ex);
                // Handled on UI thread
                ThreadHelper.RunOnUiThread(() =>
                {
                    if (hideLoadingWhenDone)
                    {
                        Alerts.ShowUnexpectedError(Page);
                        IsBusy = false;
                    }
                });
            }
        }

        /// <summary>
        /// Back returns to the intro page, passing all six values so that page's OnAppearing checks
        /// pass.
        /// </summary>
        public override bool OnBackButton()
        {
            var view = _viewFactory.GetView<CallBackInterviewIntroViewModel>(vm =>
            {
                // Set Binding Values
                vm.QualityCheckPolls = QualityCheckPolls;
                vm.CallbackRecords = CallbackRecords;
                vm.SurveyContext = SurveyContext;
                vm.Poll = Poll;
                vm.Record = Record;
                vm.IntervieweeData = IntervieweeData;
            });
            PageController.LoadBody(view);
            return true;
        }

        /// <summary>
        /// The record is removed with continuingSurvey true, then the same record and context
        /// resume with a final argument of false. This contrasts with the true that
        /// ResumeNewRespondent passes.
        /// </summary>
        private async Task ResumeExistingSurvey()
        {
            if (!IsBusy)
            {
                try
                {
                    IsBusy = true;
                    // Remove Current Record
                    await RemoveCurrentRecordAsync(true);
                    await _interviewProcess.ResumeInterviewAsync(this, SurveyContext, IntervieweeData, Record, false);
                }
                finally
                {
                    IsBusy = false;
                }
            }
        }
        /// <summary>
        /// Reached from the decline button of the no-match dialog. The record is deleted, the
        /// return page is computed, and navigation happens only after IsBusy is cleared. If either
        /// step throws, there is no navigation.
        /// </summary>
        private async Task DeclinedInterviewAsync()
        {
            if (!IsBusy)
            {
                IsBusy = true;

                // Intend to load a new page unless otherwise told no
                View viewToLoad = null;
                try
                {
                    // Remove Record
                    await RemoveCurrentRecordAsync(false);

                    // Determine which View needs to load next
                    viewToLoad = await CalculateBackViewAfterDelete();
                }
                finally
                {
                    IsBusy = false;
                }
                if (viewToLoad != null)
                    PageController.LoadBody(viewToLoad);
            }
        }

        /// <summary>
        /// Nothing changes until the interviewer picks a button. Accept runs the base
        /// ResumeNewRespondent, and decline runs DeclinedInterviewAsync. Both first remove the
        /// current record.
        /// </summary>
        private void NoMatchAction()
        {
            string title = Translate.GetTranslation("callback.responses_do_not_match", "Responses do not match");
            string html = Translate.GetTranslation("callback.responses_do_not_match_html", "The responses do not match what we have from " +
                "the previous interview.<br /><br />Ask if they would like to still take part of " +
                "this survey.");
            // Start Survey from beginning button
            string acceptText = Translate.GetTranslation("dialog.continue", "Continue");
            // The async lambdas are stored as plain Action delegates, so the dialog does not wait
            // for them to finish.
            Action acceptAction = async () => await ResumeNewRespondent();
            // Decline survey button
            string declineText = Translate.GetTranslation("survey.call_dispo_refusal", "Refusal");
            Action declineAction = async () => await DeclinedInterviewAsync();
            // Show the dialog
            Alerts.ShowAcceptDenyWarnDialog(Page, title, html, acceptText, declineText,
                acceptAction, declineAction, highlightChoice: "Start");
        }

        /// <summary>
        /// Always returns a view: the filtered list while in-memory records remain, otherwise the
        /// grouped view if the service still has callbacks for this poll, otherwise the polls list.
        /// </summary>
        private async Task<View> CalculateBackViewAfterDelete()
        {
            View view = null;
            if (view == null && CallbackRecords.Count > 0)
            {
                view = _viewFactory.GetView<CallBacksInterviewsFilteredViewModel>(vm =>
                {
                    // Load with our callbacks
                    vm.CallbackRecords = CallbackRecords;
                    vm.Poll = Poll;
                });
            }
            if (view == null)
            {
                // Poll must be set here. OnAppearing has already thrown if it was not.
                var items = await _callBackService.GetCallbackInterviewsAsync(Poll.PollId);
                if (items.Count > 0)
                {
                    view = _viewFactory.GetView<CallBacksInterviewsGroupedViewModel>(vm =>
                    {
                        vm.QualityCheckPolls = QualityCheckPolls;
                        vm.Poll = Poll;
                    });
                }
            }
            if (view == null)
            {
                view = _viewFactory.GetView<CallBacksPollsViewModel>(vm =>
                {
                    vm.QualityCheckPolls = QualityCheckPolls;
                });
            }
            return view;
        }

        #endregion
    }
}
