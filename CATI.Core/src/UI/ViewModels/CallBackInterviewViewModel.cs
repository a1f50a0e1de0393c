/*
 * Drives the screen for one scheduled callback: it shows how to reach the respondent, places the
 * call from the app when the sample type allows it, and resumes or restarts the interview.
 * OnAppearing copies the record's sample type, fills the dial display, and loads the survey
 * context and current poll off the UI thread before writing them back on it. The dial and resume
 * commands both send their last step through PreEmptiveWarning, which may ask the interviewer to
 * restart. Accepting sets StartFromBeginning, which then decides how a resume proceeds and stops
 * further prompts. Back navigation rebuilds the filtered callback list from the Poll,
 * CallbackRecords and QualityCheckPolls that the list handed in.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using CATI.Core.Models;
using CATI.Core.Services;
using CATI.Core.Storage;
using CATI.Core.UI.Components;
using CATI.Core.UI.Dialog;
using CATI.Core.UI.Extensions;
using CATI.Core.UI.Helpers;
using CATI.Core.UI.Presents;
using GarmeRia.Core;
using GarmeRia.Core.Extensions;
using GarmeRia.Core.Models;
using GarmeRia.Device.Extensions;
using GarmeRia.Device.Services;
using GarmeRia.Quavivio.GpProcessor.Client;
using GarmeRia.Quavivio.GpProcessor.Common;
using GarmeRia.Quavivio.GpProcessor.Common.Client;
using GarmeRia.Quavivio.GpProcessor.Impl;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Network.Common.Models;
using GarmeRia.Package.Survey.Models;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Translator;
using GarmeRia.UI.PagesWithSubviews.Services;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using GarmeRia.AudioRecording.Services;

namespace CATI.Core.UI.ViewModels
{
    public class CallBackInterviewViewModel : CallBackInterviewBaseViewModel
    {
        private readonly IViewFactory _viewFactory;
        private readonly IDeviceService _deviceService;
        private readonly IAccessibilityServicePermissions _audioRecordingPermissions;
        private readonly CallBackService _callBackService;
        private readonly InterviewerPollManager _interviewPollManager;
        private readonly InterviewerAppService _interviewerAppService;
        private readonly InterviewProcess _interviewProcess;
        private readonly SurveyCacher _surveyCacher;

        /// <summary>
        /// Poll handed in by the list screen that opened this view; it is passed on when navigating
        /// and to CollectDataAsync, while the version check uses _currentPoll instead.
        /// </summary>
        private Poll _poll;
        private string _callType;
        private string _callValue;
        private string _prompt;
        private TextDecorations _linkDecorations;
        /// <summary>
        /// Poll loaded from the survey cache by the survey context's poll id when not already set;
        /// PreEmptiveWarning compares its PollVersion with the survey context's version.
        /// </summary>
        private Poll _currentPoll;
        private bool _showNumber;
        /// <summary>
        /// Copied from the record in OnAppearing; it picks the dial display and whether the dial
        /// command does anything.
        /// </summary>
        private DialerSampleType _dialerSampleType;

        public ICommand DialerClickedCommand { get; }
        public ICommand ResumeCommand { get; }

        public CallBackInterviewViewModel(IMessagingService msgService,
            EnumeratorService enumeratorService,
            NetworkService networkService,
            SurveySyncController surveySyncController,
            InterviewProcess interviewProcess,
            CallBackService callBackService,
            InterviewerAppService interviewerAppService,
            IViewFactory viewFactory,
            IDeviceService deviceService,
            IAccessibilityServicePermissions audioRecordingPermissions,
            InterviewerPollManager interviewerPollManager,
            SurveyCacher surveyCacher)
            : base(msgService, enumeratorService, networkService, surveySyncController, interviewProcess, callBackService, interviewerAppService)
        {
            _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
            _deviceService = deviceService ?? throw new ArgumentNullException(nameof(deviceService));
            _audioRecordingPermissions = audioRecordingPermissions ?? throw new ArgumentNullException(nameof(audioRecordingPermissions));
            _callBackService = callBackService ?? throw new ArgumentNullException(nameof(callBackService));
            _interviewerAppService = interviewerAppService ?? throw new ArgumentNullException(nameof(interviewerAppService));
            _interviewPollManager = interviewerPollManager ?? throw new ArgumentNullException(nameof(interviewerPollManager));
            _interviewProcess = interviewProcess ?? throw new ArgumentNullException(nameof(interviewProcess));
            _surveyCacher = surveyCacher ?? throw new ArgumentNullException(nameof(surveyCacher));

            DialerClickedCommand = new Command(async () => { await DialerClickedActionAsync(); });
            ResumeCommand = new Command(async () => { await ResumeActionAsync(); });
        }

        /// <summary>
        /// Passed through unchanged to each screen this one navigates to, so it survives the round
        /// trip back to the polls list.
        /// </summary>
        public IList<QualityCheckPollInfo> QualityCheckPolls { get; set; }

        public Poll Poll
        {
            get => _poll;
            set => SetProperty(ref _poll, value);
        }

        public string CallTypeDisplay
        {
            get => _callType;
            set => SetProperty(ref _callType, value);
        }

        public string CallValue
        {
            get => _callValue;
            set => SetProperty(ref _callValue, value);
        }

        public string Prompt
        {
            get => _prompt;
            set => SetProperty(ref _prompt, value);
        }

        public TextDecorations LinkDecorations
        {
            get => _linkDecorations;
            set => SetProperty(ref _linkDecorations, value);
        }

        public Poll CurrentPoll
        {
            get => _currentPoll;
            set => SetProperty(ref _currentPoll, value);
        }

        /// <summary>
        /// Shown-number flag; set false only for the GeoPoll sample types, where the user id is
        /// displayed in place of a phone number.
        /// </summary>
        public bool ShowNumer
        {
            get => _showNumber;
            set => SetProperty(ref _showNumber, value);
        }

        /// <summary>
        /// Read from the base class's Record on each access, so it raises no change notification of
        /// its own.
        /// </summary>
        public DateTime CallbackDateTimeLocal => Record.CallbackDateTimeLocal;

        public DialerSampleType DialerSampleType
        {
            get => _dialerSampleType;
            set
            {
                // SetProperty returns true only on a real change; then the two derived labels
                // below are announced too, since bindings cannot see that they depend on this
                // value.
                if (SetProperty(ref _dialerSampleType, value))
                {
                    NotifyWatchers(nameof(DialerType));
                    NotifyWatchers(nameof(SampleType));
                }
            }
        }

        public string DialerType => DialerSampleType.GetDialerType();

        public string SampleType => DialerSampleType.GetSampleType();

        /// <summary>
        /// Null when no record has been assigned, instead of throwing.
        /// </summary>
        public string Notes => Record?.Notes;

        /// <summary>
        /// Stores the collected data on the shared IntervieweeData property as well as returning
        /// it, so ResumeActionAsync can reuse a result from an earlier dial instead of collecting
        /// again.
        /// </summary>
        private async Task<IntervieweeData> LoadIntervieweeData(string countryCode, string phoneOrUniqueCode)
        {
            IntervieweeData = await _interviewProcess.CollectDataAsync(SurveyContext, Poll, countryCode, phoneOrUniqueCode);

            return IntervieweeData;
        }

        public override void OnAppearing()
        {
            base.OnAppearing(); //Do not remove
            // IsBusy is cleared on the UI thread by whichever branch below finishes: success,
            // missing data or exception.
            IsBusy = true;
            Task.Run(async () =>
            {
                try
                {
                    // The sample type is set first because SetDialerDisplayAsync switches on it.
                    DialerSampleType = Record.DialerSampleType;
                    await SetDialerDisplayAsync();
                    // Values already present, e.g. when this screen is shown again, are kept; only
                    // missing ones are fetched.
                    var surveyContext = SurveyContext ?? await _callBackService.GetSurveyContextAsync(Record);
                    var poll = CurrentPoll ?? await _surveyCacher.GetPollAsync(surveyContext.Poll.Id);

                    ThreadHelper.RunOnUiThread(() =>
                    {
                        // A missing context or poll shows an error whose dismissal calls
                        // OnBackButton, returning to the filtered list.
                        if (surveyContext == null || poll == null)
                        {
                            Log.Error("Unable to load the SurveyContext or CurrentPoll in CallBackInterviewViewModel");
                            Alerts.ShowUnexpectedError(Page, null, () => OnBackButton());
                        }
                        else
                        {
                            SurveyContext = surveyContext;
                            CurrentPoll = poll;
                        }

                        IsBusy = false;
                    });
                }
                catch (Exception ex)
                {
                    Log.Error("Error while trying to load the old survey context", ex);
                    ThreadHelper.RunOnUiThread(() =>
                    {
                        Alerts.ShowUnexpectedError(Page, null, () => OnBackButton());
                        IsBusy = false;
                    });
                }
            });
        }

        /// <summary>
        /// Loads the filtered list again with the same poll, records and quality-check polls, then
        /// returns true.
        /// </summary>
        public override bool OnBackButton()
        {
            var view = _viewFactory.GetView<CallBacksInterviewsFilteredViewModel>(vm =>
            {
                vm.QualityCheckPolls = QualityCheckPolls;
                vm.Poll = Poll;
                vm.CallbackRecords = CallbackRecords;
            });

            PageController.LoadBody(view);

            return true;
        }

        /// <summary>
        /// Fills the four bound display values from the record and the current sample type. The
        /// number is built from the resolved country info; if the record's country code does not
        /// resolve, an error is logged and the raw dialer value is used. Sample types not named in
        /// the switch leave the earlier display values as they were.
        /// </summary>
        private async Task SetDialerDisplayAsync()
        {
            string phoneNumber;

            var ci = await _interviewerAppService.GetCountryCodeAsync(Record.CountryCode);

            if (ci != null)
            {
                phoneNumber = Record.DialerValue.BuildPhoneNumber(ci);
            }
            else
            {
                Log.Error("Count not match callback record country cocde " + Record.CountryCode);
                phoneNumber = Record.DialerValue;
            }
            switch (DialerSampleType)
            {
                // GeoPoll samples hide the phone number and show the parent user poll state id as
                // an underlined link to tap for the call.
                case DialerSampleType.GeoPollSample:
                case DialerSampleType.GeoPollSplitSample:
                    ShowNumer = false;
                    CallTypeDisplay = "ID:";
                    CallValue = Record.ParentUserPollStateId;
                    LinkDecorations = TextDecorations.Underline;
                    Prompt = Translate.GetTranslation("survey.dial_gpsample","Press the user Id to place the call and then press the \"Resume Survey\" button below.");
                    break;

                // Local samples show "+" and the built number, underlined, to be copied into
                // another dialer app.
                case DialerSampleType.Local:
                case DialerSampleType.SplitlocalSample:
                    ShowNumer = true;
                    CallTypeDisplay = Translate.GetTranslation("survey.sample_prompt_phone_number","Phone number:");
                    CallValue = $"+{phoneNumber}";
                    LinkDecorations = TextDecorations.Underline;
                    Prompt = Translate.GetTranslation("survey.dial_other_phone","Press the phone number to copy and paste it in your other dialer app and make the call. Then press the \"Resume Survey\" button below.");
                    break;

                // Both International spellings show the number without underline, as the call is
                // placed outside the app.
                case DialerSampleType.Interntional:
                case DialerSampleType.International:
                    ShowNumer = true;
                    CallTypeDisplay = Translate.GetTranslation("survey.sample_prompt_phone_number","Phone number:");
                    CallValue = $"+{phoneNumber}";
                    LinkDecorations = TextDecorations.None;
                    Prompt = Translate.GetTranslation("survey.dial_external","Please place the call using the phone number and then press the \"Resume Survey\" button below.");
                    break;

                // Unique codes are shown raw, with no "+" prefix or country code.
                case DialerSampleType.UniqueCode:
                    ShowNumer = true;
                    CallTypeDisplay = Translate.GetTranslation("survey.sample_prompt_unique_code","Unique Code:");
                    CallValue = Record.DialerValue;
                    LinkDecorations = TextDecorations.None;
                    Prompt = Translate.GetTranslation("survey.dial_unique_code","Please use the Unique Code to find which number to call and then press the \"Resume Survey\" button below.");
                    break;
            }
        }

        /// <summary>
        /// Does nothing unless the sample type dials from the app. Missing permissions are
        /// requested and the method stops there, so the interviewer has to tap again once they are
        /// granted.
        /// </summary>
        private async Task DialerClickedActionAsync()
        {
            if (DialerSampleType.DialFromApp())
            {
                if (!await Alerts.CheckPermissionsAsync(Page, _deviceService, _audioRecordingPermissions))
                {
                    await Alerts.RequestPermissionsShortAsync(Page, _deviceService, _audioRecordingPermissions);
                }
                else
                {
                    var ci = await _interviewerAppService.GetCountryCodeAsync(Record.CountryCode);
                    // When the country code cannot be resolved, the raw dialer value is used
                    // without a country prefix, as on the display.
                    var phoneNumber = ci == null ? Record.DialerValue : Record.DialerValue.BuildPhoneNumber(ci);

                    // Written as an async void local function so it fits the Action that
                    // PreEmptiveWarning takes; it runs only if no warning is needed or the warning
                    // is accepted.
                    async void preEmptiveAction() => await RedialAsync(Record.CountryCode, phoneNumber);

                    PreEmptiveWarning(preEmptiveAction);
                }
            }
        }

        /// <summary>
        /// Collects interviewee data for the number and acts on the outcome: a failure without a
        /// network exception shows a network error; an eligible result, or any result carrying a
        /// network exception, goes on to dialing; anything else shows the ineligibility dialog.
        /// IsBusy is cleared in finally whichever branch runs.
        /// </summary>
        private async Task RedialAsync(string countryCode, string phoneOrUniqueCode)
        {
            IsBusy = true;
            try
            {
                var data = await LoadIntervieweeData(countryCode, phoneOrUniqueCode);

                if (!data.IsSuccess() && data.NetworkEx == null)
                {
                    Alerts.ShowNetworkError(Page, data);
                }
                else if (data.IsEligible || data.NetworkEx != null)
                {
                    // Only "CATI" tasks dial; "CAPI" gets a warning, and any other task type does
                    // nothing here.
                    if (data.TaskType == "CAPI")
                    {
                        Log.Error($"{Record.PollId}-{Record.PollVersion} is attempting to do a callback but it is an In Persson call. This SHOULD NEVER HAPPEN if everything is programmed correctly.");
                        Alerts.ShowConfirmWarnDialog(Page, QuickTranslate.DialogWarning, "This survey is set as an 'In Person' survey and can not dial. Please resume the survey if the person who started the survey is present.", QuickTranslate.DialogOk, null, null, "Start");
                    }
                    else if (data.TaskType == "CATI")
                    {
                        bool made;

                        // With SkipNumberDialer set, the call counts as made without dialing.
                        if (CatiApp.Config.SkipNumberDialer)
                        {
                            made = true;
                        }
                        else
                        {
                            made = await _interviewProcess.MakeCallAsync(data, DialerSampleType);
                        }

                        if (!made)
                        {
                            // The record's international value is preferred; the collected number
                            // with country code is the fallback.
                            var phoneNumber = Record.DialerInternationalValue ?? data.PhoneNumberWithCountryCode;

                            await _deviceService.ClipboardSetTextAsync(phoneNumber);
                            Log.Error("Unable to make phone call");
                            Alerts.ShowUnexpectedError(Page, Translate.GetTranslation("survey.error_copied_phone_number", "Unable to make phone call. The phone number has been coppied to the clipboard."));
                        }
                    }
                }
                else
                {
                    _interviewProcess.ShowIneligibilityDialog(Page, data, DialerSampleType);
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Collects interviewee data only when no earlier dial or resume has done so, using the
        /// record's international dialer value rather than a number built from the country code.
        /// </summary>
        private async Task ResumeActionAsync()
        {
            if (IntervieweeData == null)
            {
                IntervieweeData = await LoadIntervieweeData(Record.CountryCode, Record.DialerInternationalValue);
            }

            async void preEmptiveAction()
            {
                // True here only after the interviewer accepted a restart prompt on this screen;
                // then a new respondent flow starts instead of the intro screen.
                if (StartFromBeginning)
                {
                    await ResumeNewRespondent();
                }
                else
                {
                    // The intro screen receives the full state, including Record and
                    // IntervieweeData, so it can continue the existing interview.
                    var view = _viewFactory.GetView<CallBackInterviewIntroViewModel>(vm =>
                    {
                        vm.QualityCheckPolls = QualityCheckPolls;
                        vm.CallbackRecords = CallbackRecords;
                        vm.SurveyContext = SurveyContext;
                        vm.Poll = Poll;
                        vm.Record = Record;
                        vm.IntervieweeData = IntervieweeData;
                    });

                    PageController.LoadBody(view);
                }
            }

            PreEmptiveWarning(preEmptiveAction);
        }

        /// <summary>
        /// Set true just before a restart prompt is shown and reset by the deny callbacks; once an
        /// accept has left it true, PreEmptiveWarning skips both prompts and runs the action
        /// directly.
        /// </summary>
        public bool StartFromBeginning { get; private set; }

        /// <summary>
        /// Runs acceptAction at once unless a restart is needed, in which case it asks first. A
        /// restart is asked for when the callback settings do not allow resuming past midnight and
        /// the record was created on an earlier local day, or when the survey context's poll
        /// version differs from CurrentPoll's. A missing setting counts as not allowed.
        /// </summary>
        private void PreEmptiveWarning(Action acceptAction)
        {
            var resumePolicy = SurveyContext.GetCallBackSettings()?.resumePastMidnight ?? false;

            var now = DateTime.Now;
            var earlier = Record.CreatedDateUtc.ToLocalTime();
            // Compares local calendar days, not elapsed time: created 23:50 on day 100 and resumed
            // 00:10 on day 101 counts as different, while 00:10 to 23:50 on one day does not. A
            // new year counts too, e.g. 31 December to 1 January.
            var dayOrYearIsDiff = (now.DayOfYear > earlier.DayOfYear || now.Year > earlier.Year);
            
            if (!resumePolicy && dayOrYearIsDiff && !StartFromBeginning)
            {
                void denyAction() => StartFromBeginning = false;

                // Set before the dialog so acceptAction, which runs on accept, sees true; the deny
                // callback resets it.
                StartFromBeginning = true;
                Alerts.ShowAcceptDenyInfoDialog(Page,
                    QuickTranslate.DialogWarning,
                    Translate.GetTranslation("callback.error_same_day_call_back", "This callback needed to happen on the same day it was started, would you like to start from the beginning?"),
                    QuickTranslate.DialogYes,
                    QuickTranslate.DialogNo, acceptAction, denyAction, denyAction);
            }
            else if (SurveyContext.Poll.Version != CurrentPoll.PollVersion && !StartFromBeginning)
            {
                void denyAction() => StartFromBeginning = false;
                // Fills the #POLL_NAME# token in the translated message with the poll's public
                // name.
                var subs = new Substitutions
                {
                    {"POLL_NAME", SurveyContext.Poll.PublicName}
                };

                StartFromBeginning = true;
                Alerts.ShowAcceptDenyWarnDialog(Page,
                    QuickTranslate.DialogWarning,
                    Translate.GetTranslation("callback.error_poll_updated", "The poll '#POLL_NAME#' has been updated and needs to be restarted from the beginning. Do you want to proceed?", subs),
                    QuickTranslate.DialogYes,
                    QuickTranslate.DialogNo, acceptAction, denyAction, denyAction, QuickTranslate.DialogOk);
            }
            else
            {
                acceptAction.Invoke();
            }
        }
    }
}
