/*
 * Drives the callback screen, where an interviewer redials a respondent whose survey was
 * interrupted and then resumes or restarts it. On appearing, the record's dialer type decides the
 * label, value and prompt shown, and the survey context and current poll load in the background.
 * The dial command resolves a phone number, gathers interviewee data through the interview
 * process, and either places the call or shows an eligibility outcome. Both dialing and resuming
 * first pass through a pre-emptive warning. It offers a restart when the callback day has passed
 * or the poll's questions changed. StartFromBeginning carries the user's answer into the resume
 * step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CATI.Core.Models;
using CATI.Core.Services;
using CATI.Core.Storage;
using CATI.Core.UI.Components;
using CATI.Core.UI.Pages.Shared;
using GarmeRia.AudioRecording.Services;
using GarmeRia.Core;
using GarmeRia.Core.Extensions;
using GarmeRia.Core.Models;
using GarmeRia.Core.Services;
using GarmeRia.Device.Extensions;
using GarmeRia.Device.Services;
using GarmeRia.Quavivio.GpProcessor.Common.Client;
using GarmeRia.Quavivio.GpProcessor.Common.Models;
using GarmeRia.Quavivio.GpProcessor.Impl;
using GarmeRia.InversionOfControl;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Network.Common.Models;
using GarmeRia.Package.Survey.Models;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Translator;
using GarmeRia.UI.PagesWithSubviews.Services;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Poll = GarmeRia.Package.Survey.Models.Poll;

namespace CATI.Core.UI.Pages.CallBack
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CallBackInterviewView : Grid
    {
    }


    /// <summary>
    /// Screen model for one pending callback record; Record, SurveyContext, IntervieweeData and
    /// ReConnectRecords come from the base class and are filled in by whoever builds the view.
    /// </summary>
    public class CallBackInterviewViewModel : CallBackInterviewBaseViewModel
    {
        /// <summary>
        /// Builds the neighbouring screens (the filtered callback list and the interview intro) and
        /// lets them be configured before loading.
        /// </summary>
        private readonly IViewFactory _viewFactory;
        private readonly IDeviceService _deviceService;
        /// <summary>
        /// Permission set checked before dialing from the app; when it is not granted, a request is
        /// shown instead of a call.
        /// </summary>
        private readonly IAccessibilityServicePermissions _audioRecordingPermissions;

        private readonly ReConnectService _callBackService;
        private readonly InterviewerPollManager _interviewPollManager;
        private readonly InterviewerAppService _interviewerAppService;
        private readonly InterviewProcess _interviewProcess;
        private readonly SurveyCacher _surveyCacher;
        
        /// <summary>
        /// Poll handed in by the caller; it is passed on to the next screens and used for data
        /// collection, unlike _currentPoll.
        /// </summary>
        private Poll _poll;
        private string _callType;
        private string _callValue;
        private string _prompt;
        private TextDecorations _linkDecorations;
        /// <summary>
        /// Latest cached version of the survey's poll; its QuestionsVersion is compared with the
        /// one stored in SurveyContext to detect an updated questionnaire.
        /// </summary>
        private Poll _currentPoll;
        private bool _showNumber;

        /// <summary>
        /// Backing field for the dialer and sample kind; DialerType and SampleType are derived from
        /// it.
        /// </summary>
        private DialerSampleType _dialerSampleType;

        public ICommand DialerClickedCommand { get; }
        public ICommand ResumeCommand { get; }

        public CallBackInterviewViewModel(
            Info info,
            IMessagingService msgService,
            EnumeratorService enumeratorService,
            NetworkService networkService,
            SurveySyncController surveySyncController,
            InterviewProcess interviewProcess,
            ReConnectService callBackService,
            InterviewerAppService interviewerAppService,
            IViewFactory viewFactory,
            IDeviceService deviceService,
            IAccessibilityServicePermissions audioRecordingPermissions,
            InterviewerPollManager interviewerPollManager,
            SurveyCacher surveyCacher
        ) : base(info, msgService, enumeratorService, networkService, surveySyncController, surveyCacher, interviewProcess, callBackService, interviewerAppService)
        {
            // The same services are also passed to the base constructor, so these checks run only
            // after the base has received them.
            _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
            _deviceService = deviceService ?? throw new ArgumentNullException(nameof(deviceService));
            _audioRecordingPermissions = audioRecordingPermissions ?? throw new ArgumentNullException(nameof(audioRecordingPermissions));
            _callBackService = callBackService ?? throw new ArgumentNullException(nameof(callBackService));
            _interviewerAppService = interviewerAppService ?? throw new ArgumentNullException(nameof(interviewerAppService));
            _interviewPollManager = interviewerPollManager ?? throw new ArgumentNullException(nameof(interviewerPollManager));
            _interviewProcess = interviewProcess ?? throw new ArgumentNullException(nameof(interviewProcess));
            _surveyCacher = surveyCacher ?? throw new ArgumentNullException(nameof(surveyCacher));

            // Command runs the async handlers without awaiting them, so busy state and errors are
            // handled inside the handlers themselves.
            DialerClickedCommand = new Command(async () => { await DialerClickedActionAsync(); });
            ResumeCommand = new Command(async () => { await ResumeActionAsync(); });
        }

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
        /// Whether the number or code is shown; SetDialerDisplayAsync sets it false only for the
        /// user-id dialer kinds.
        /// </summary>
        public bool ShowNumer
        {
            get => _showNumber;
            set => SetProperty(ref _showNumber, value);
        }

        /// <summary>
        /// Scheduled retry time of the callback, or the current local time when the record has none
        /// or Record is null.
        /// </summary>
        public DateTime CallbackDateTimeLocal
        {
            get
            {
                if (Record?.RetryDateTimeLocal != null)
                {
                    return Record.RetryDateTimeLocal.Value;
                }
                else
                {
                    return DateTime.Now;
                }
            }
        }

        public DialerSampleType DialerSampleType
        {
            get => _dialerSampleType;
            set
            {
                // SetProperty reports true only on a real change, so the dependent display strings
                // are refreshed just once per new value.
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
        /// Null when no record is set rather than throwing.
        /// </summary>
        public string Notes => Record?.Notes;

        /// <summary>
        /// Sets the busy flag and dialer kind on the UI thread, then does the slow loading off it.
        /// Every path clears IsBusy again on the UI thread, and any failure returns the user to the
        /// callback list.
        /// </summary>
        public override void OnAppearing()
        {
            base.OnAppearing();

            ThreadHelper.RunOnUiThread(() =>
            {
                IsBusy = true;

                DialerSampleType = Record.DialerSampleType;
            });

            ThreadHelper.RunOffUiThread(async () =>
            {
                try
                {
                    // Done first so the dial prompt is ready once loading ends; it only awaits a
                    // country-code lookup when the record needs one.
                    await SetDialerDisplayAsync();

                    // Values already supplied by the previous screen are reused; only missing ones
                    // are fetched, and the poll lookup uses the id from the resolved context.
                    var surveyContext = SurveyContext ?? await _callBackService.GetSurveyContextAsync(Record);
                    var poll = CurrentPoll ?? await _surveyCacher.GetPollAsync(surveyContext.Poll.Id);

                    ThreadHelper.RunOnUiThread(() =>
                    {
                        // A missing context or poll is treated as an error, and OnBackButton
                        // leaves the screen once the alert is closed.
                        if (surveyContext == null || poll == null)
                        {
                            Log.Error($"Unable to load the {nameof(SurveyContext)} or {nameof(CurrentPoll)} in {nameof(CallBackInterviewViewModel)}");
                            Alerts.ShowUnexpectedError(Page, null, () => { OnBackButton(); });
                        }
                        else
                        {
                            // Assigned on the UI thread because both raise property-change
                            // notifications bound to the view.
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
                        Alerts.ShowUnexpectedError(Page, null, () => { OnBackButton(); });
                        IsBusy = false;
                    });
                }
            });
        }

        /// <summary>
        /// Returns true to mark the back press as handled. It rebuilds the filtered callback list
        /// with the same polls and records so the list comes back as it was left.
        /// </summary>
        public override bool OnBackButton()
        {
            var view = _viewFactory.GetView<CallBacksInterviewsFilteredViewModel>(vm =>
            {
                vm.QualityCheckPolls = QualityCheckPolls;
                vm.Poll = Poll;
                vm.ReConnectRecords = ReConnectRecords;
            });
            PageController.LoadBody(view);

            return true;
        }
        
        /// <summary>
        /// Fills the prompt area only for dialer kinds that contact by phone; other kinds leave the
        /// display empty. The number is resolved in priority order: stored international value,
        /// then the dialer value combined with the looked-up country code, then the raw dialer
        /// value.
        /// </summary>
        private async Task SetDialerDisplayAsync()
        {
            if (DialerSampleType.ContactByPhone())
            {
                string phoneNumber = null;
                if (!string.IsNullOrEmpty(Record.DialerInternationalValue))
                {
                    phoneNumber = Record.DialerInternationalValue;
                }
                else if (!string.IsNullOrEmpty(Record.CountryCode))
                {
                    var countryCodeInfo = await _interviewerAppService.GetCountryCodeAsync(Record.CountryCode);
                    // If the country code is unknown to the app service, the number is used
                    // without a prefix instead of failing.
                    phoneNumber = countryCodeInfo == null ? Record.DialerValue : Record.DialerValue.BuildPhoneNumber(countryCodeInfo);
                }
                else
                {
                    phoneNumber = Record.DialerValue;
                }

                ThreadHelper.RunOnUiThread(() =>
                {
                    // Each case picks the label, the shown value and the underline. User-id kinds
                    // show the poll-state id as a tappable link. Phone and mobile kinds show a
                    // tappable number. External kinds and unique codes are shown as plain text for
                    // dialing elsewhere.
                    switch (DialerSampleType)
                    {
                        case DialerSampleType.QuaviVio:
                        case DialerSampleType.GsmUserId:
                            {
                                ShowNumer = false;
                                CallTypeDisplay = Translate.GetTranslation("caselog.id", "ID:");
                                CallValue = Record.UserPollStateId;
                                LinkDecorations = TextDecorations.Underline;
                                Prompt = Translate.GetTranslation("survey.dial_gpsample", "Press the user Id to place the call and then press the \"Resume Survey\" button below.");

                                break;
                            }
                        case DialerSampleType.Telephone:
                        case DialerSampleType.Mobile:
                            {
                                ShowNumer = true;
                                CallTypeDisplay = Translate.GetTranslation("survey.sample_prompt_phone_number", "Phone number:");
                                // A plus sign is prefixed to the resolved digits, so a resolved
                                // value of 15551234 is shown as +15551234.
                                CallValue = $"+{phoneNumber}";
                                LinkDecorations = TextDecorations.Underline;
                                Prompt = Translate.GetTranslation("survey.dial_other_phone", "Press the phone number to copy and paste it in your other dialer app and make the call. Then press the \"Resume Survey\" button below.");

                                break;
                            }

                        case DialerSampleType.ExternalQuaviVio:
                        case DialerSampleType.ExternalGsmUserId:
                            {
                                ShowNumer = true;
                                CallTypeDisplay = Translate.GetTranslation("survey.sample_prompt_phone_number", "Phone number:");
                                CallValue = $"+{phoneNumber}";
                                LinkDecorations = TextDecorations.None;
                                Prompt = Translate.GetTranslation("survey.dial_external", "Please place the call using the phone number and then press the \"Resume Survey\" button below.");

                                break;
                            }

                        case DialerSampleType.UniqueCode:
                            {
                                ShowNumer = true;
                                CallTypeDisplay = Translate.GetTranslation("survey.sample_prompt_unique_code", "Unique Code:");
                                // Unique codes are shown raw, without the plus prefix or country
                                // code used for phone numbers.
                                CallValue = Record.DialerValue;
                                LinkDecorations = TextDecorations.None;
                                Prompt = Translate.GetTranslation("survey.dial_unique_code", "Please use the Unique Code to find which number to call and then press the \"Resume Survey\" button below.");

                                break;
                            }
                    }
                });
            }
        }

        /// <summary>
        /// Only dialer kinds that dial from the app react to a tap. Without permission it only asks
        /// for it, so the user must tap again after granting before any call is made.
        /// </summary>
        private async Task DialerClickedActionAsync()
        {
            if (DialerSampleType.DialFromApp())
            {
                var hasPermission = await Alerts.CheckPermissionsAsync(Page, _deviceService, _audioRecordingPermissions);

                if (!hasPermission)
                {
                    await Alerts.RequestPermissionsShortAsync(Page, _deviceService, _audioRecordingPermissions);
                }
                else
                {
                    // Resolves the number with the same priority as SetDialerDisplayAsync, so the
                    // dialed number matches the displayed one.
                    string phoneNumber = null;
                    if (!string.IsNullOrEmpty(Record.DialerInternationalValue))
                    {
                        phoneNumber = Record.DialerInternationalValue;
                    }
                    else if (!string.IsNullOrEmpty(Record.CountryCode))
                    {
                        var countryCodeInfo = await _interviewerAppService.GetCountryCodeAsync(Record.CountryCode);
                        phoneNumber = countryCodeInfo == null ? Record.DialerValue : Record.DialerValue.BuildPhoneNumber(countryCodeInfo);
                    }
                    else
                    {
                        phoneNumber = Record.DialerValue;
                    }

                    // The redial runs only if the pre-emptive warning accepts, either directly
                    // when no warning is needed or through the dialog's Yes button.
                    PreEmptiveWarning(new Action(async () =>
                    {
                        await RedialAsync(Record.CountryCode, phoneNumber);
                    }));
                }
            }
        }

        /// <summary>
        /// Collects interviewee data for the number and then decides between an error, a call, or
        /// an eligibility dialog. IsBusy is always cleared in the finally block, even on an early
        /// return.
        /// </summary>
        private async Task RedialAsync(string countryCode, string phoneOrUniqueCode)
        {
            IsBusy = true;
            try
            {
                var intervieweeData = await _interviewProcess.CollectDataAsync(
                    SurveyContext,
                    Poll,
                    countryCode,
                    phoneOrUniqueCode
                );

                // If any error was found while processing
                if (!intervieweeData.IsSuccess() && intervieweeData.NetworkEx == null)
                {
                    Alerts.ShowNetworkError(Page, intervieweeData);
                    return;
                }

                // A network exception does not block the call: the interviewer can still dial when
                // eligibility could not be checked online.
                if (intervieweeData.IsEligible || intervieweeData.NetworkEx != null)
                {
                    // When the config skips the number dialer, the call counts as successful and
                    // MakeCallAsync is never invoked.
                    var callSuccessful = CatiApp.Config.SkipNumberDialer || await _interviewProcess.MakeCallAsync(intervieweeData, DialerSampleType);
                    if (!callSuccessful)
                    {
                        // The call was unsuccessful, so copy the phone number to the clipboard
                        var callClipboard = Record.DialerInternationalValue ?? intervieweeData.PhoneNumberWithCountryCode;
                        await _deviceService.ClipboardSetTextAsync(callClipboard);

                        Log.Error("Unable to make phone call");
                        Alerts.ShowUnexpectedError(Page, Translate.GetTranslation("survey.error_copied_phone_number", "Unable to make phone call. The phone number has been coppied to the clipboard."));
                    }
                }
                else
                {
                    // An ineligibility dialog is shown whenever the MethodOfContact is "Direct to Recruiter"
                    // because we do not want users to continue the survey after viewing the privacy/ineligibility dialog.
                    // However, only an Eligibility dialog is shown when the MethodOfContact is "SMS"
                    // because in this case we want users to continue the survey after viewing the privacy/eligibility dialog.
                    IsBusy = false;
                    // Busy is cleared before the dialog so the page is not shown as loading
                    // underneath it.
                    _interviewProcess.ShowIneligibilityDialog(Page, intervieweeData, DialerSampleType);
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Collects interviewee data only if none exists yet, using the record's international
        /// value rather than the country-code-built number. It then runs the pre-emptive warning,
        /// whose accept path either starts a new respondent or opens the callback intro.
        /// </summary>
        private async Task ResumeActionAsync()
        {
            IntervieweeData ??= await _interviewProcess.CollectDataAsync(SurveyContext, Poll, Record.CountryCode, Record.DialerInternationalValue);

            void Action()
            {
                // True here means the user accepted a restart in PreEmptiveWarning, during this
                // resume or during an earlier dial.
                if (StartFromBeginning)
                {
                    ResumeNewRespondent();
                }
                else
                {
                    // Hands the whole callback state to the intro screen so the interview can
                    // continue where the record left off.
                    var interviewStartView = _viewFactory.GetView<CallBackInterviewIntroViewModel>(vm =>
                    {
                        vm.QualityCheckPolls = QualityCheckPolls;
                        vm.ReConnectRecords = ReConnectRecords;
                        vm.SurveyContext = SurveyContext;
                        vm.Poll = Poll;
                        vm.Record = Record;
                        vm.IntervieweeData = IntervieweeData;
                    });
                    PageController.LoadBody(interviewStartView);
                }
            }
            PreEmptiveWarning(Action);
        }

        /// <summary>
        /// Set to true just before a restart dialog is shown and reset by Decline or Cancel.
        /// Accepting keeps it true, so later warnings are skipped and a resume starts a new
        /// respondent.
        /// </summary>
        public bool StartFromBeginning { get; private set; }

        /// <summary>
        /// Calls acceptAction directly unless a restart warning applies, and the checks run in
        /// order. First, a callback from an earlier calendar day is offered a restart unless the
        /// survey allows resuming past midnight. Second, a changed questions version forces the
        /// restart dialog. Both branches are skipped once StartFromBeginning is already true.
        /// </summary>
        private void PreEmptiveWarning(Action acceptAction)
        {
            // Check resumePastMidnight flag
            var callBackSettings = SurveyContext.GetCallBackSettings();
            // Missing callback settings count as not allowing a resume past midnight.
            bool resumePastMidnight = callBackSettings?.resumePastMidnight ?? false;
            var now = DateTime.Now;
            var createdOn = Record.CreatedDateTimeUtc.ToLocalTime();
            // Compares calendar days, not elapsed hours. For example, created on day 365 and now
            // day 1 of the next year: 1 > 365 is false but the year is greater, so the day counts
            // as past.
            bool pastCallBackDay = now.DayOfYear > createdOn.DayOfYear || now.Year > createdOn.Year;
            if (!resumePastMidnight && pastCallBackDay && !StartFromBeginning)
            {
                // Declining or dismissing undoes the flag set below, so a later attempt will warn
                // again.
                void DeclineAction() => StartFromBeginning = false;
                void CancelAction() => StartFromBeginning = false;
                // Set before the dialog opens, so the accept action already sees the restart
                // choice when it runs.
                StartFromBeginning = true;

                Alerts.ShowAcceptDenyInfoDialog(Page, QuickTranslate.DialogWarning,
                    Translate.GetTranslation("callback.error_same_day_call_back", "This callback needed to happen on the same day it was started, would you like to start from the beginning?"),
                    QuickTranslate.DialogYes, QuickTranslate.DialogNo, acceptAction, DeclineAction, CancelAction);
            }
            else if (SurveyContext.Poll.QuestionsVersion != CurrentPoll.QuestionsVersion && !StartFromBeginning)
            {
                // Check poll details
                if (SurveyContext.Poll.QuestionsVersion == 0)
                {
                    // A zero stored questions version is logged as an error with ids and versions.
                    // The message asks for the creation time and app version to be checked.
                    Log.Error($"PollId: {SurveyContext.Poll.Id}-->{CurrentPoll.PollId}, " +
                            $"PollVersion: {SurveyContext.Poll.Version}-->{CurrentPoll.PollVersion}, " +
                            $"QuestionsVersion: {SurveyContext.Poll.QuestionsVersion}-->{CurrentPoll.QuestionsVersion}. " +
                            $"{SurveyContext?.UserPollState?.Id ?? "(UserPollStateId Not Preset)"} Check Creation Time and App Version to see if this call back was scheduled before the upgrade");
                }
                else
                {
                    // A normal version change is only logged for information.
                    Log.Info($"PollId: {SurveyContext.Poll.Id}-->{CurrentPoll.PollId}, " +
                        $"PollVersion: {SurveyContext.Poll.Version}-->{CurrentPoll.PollVersion}, " +
                        $"QuestionsVersion: {SurveyContext.Poll.QuestionsVersion}-->{CurrentPoll.QuestionsVersion}");
                }

                void DeclineAction() => StartFromBeginning = false;
                void CancelAction() => StartFromBeginning = false;
                StartFromBeginning = true;
                // Supplies the poll's public name for the #POLL_NAME# placeholder in the
                // translated message.
                var dataDictionary = new Dictionary<string, string> { { "POLL_NAME", SurveyContext.Poll.PublicName } };
                Alerts.ShowAcceptDenyWarnDialog(Page, QuickTranslate.DialogWarning,
                    Translate.GetTranslation("callback.error_poll_updated", "The poll '#POLL_NAME#' has been updated and needs to be restarted from the beginning. Do you want to proceed?", dataDictionary),
                    QuickTranslate.DialogYes, QuickTranslate.DialogNo, acceptAction, DeclineAction, CancelAction, "Start");

            }
            else
            {
                // No restart condition applies, so the dial or resume continues at once without a
                // dialog.
                acceptAction();
            }
        }
    }
}
