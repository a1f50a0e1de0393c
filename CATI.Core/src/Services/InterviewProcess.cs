/*
 * Starts, resumes and gates interviews. It checks that a survey is downloaded, that recording is
 * supported and that permissions are granted, then either draws a sample or loads the survey
 * context and sends a page-load message through the messaging service. The eligibility path
 * dispatches on the poll's task type. The CATI branch calls lookup and eligibility services over
 * gRPC or REST, maps their HTTP codes onto IntervieweeData, and ShowIneligibilityDialog turns the
 * resulting status strings into dialogs. Resuming clones saved progress into a new context and
 * picks between continuing and restarting. Async loading methods expect to run off the UI thread
 * and marshal every dialog and IsBusy change through ThreadHelper.RunOnUiThread.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using CATI.Core.Extensions;
using CATI.Core.Messages;
using CATI.Core.Models;
using CATI.Core.Storage;
using CATI.Core.UI.Components;
using GarmeRia.AudioRecording.Services;
using GarmeRia.Core;
using GarmeRia.Device.Extensions;
using GarmeRia.Device.Services;
using GarmeRia.FileSystem.Common;
using GarmeRia.Quavivio.GpProcessor.Common.Client;
using GarmeRia.Quavivio.GpProcessor.Common.Models;
using GarmeRia.Quavivio.GpProcessor.Impl;
using GarmeRia.InversionOfControl.Common;
using GarmeRia.KeyValueStorage.Common;
using GarmeRia.Messaging.Common;
using GarmeRia.Messaging.Common.Model;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Network.Common.Models;
using GarmeRia.Network.Common.Services;
using GarmeRia.Package.Survey.Extensions;
using GarmeRia.Package.Survey.Models;
using GarmeRia.Package.Survey.Network;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Survey.Storage;
using GarmeRia.Package.Translator;
using GarmeRia.UI.Common.Components;
using GarmeRia.UI.PagesWithSubviews.Controllers;
using GarmeRia.UI.PagesWithSubviews.Pages;
using GarmeRia.UI.PagesWithSubviews.ViewModels;
using Xamarin.Forms;
using CATI.Core.UI.Pages.Shared;
using System.Linq;
using static Xamarin.CommunityToolkit.Markup.GridRowsColumns;
using Poll = GarmeRia.Package.Survey.Models.Poll;
using GpPoll = GarmeRia.Quavivio.GpProcessor.Common.Models.Poll;

namespace CATI.Core.Services
{
    /// <summary>
    /// Keeps no mutable state of its own. Everything it changes lives in the injected services or
    /// in the view models, contexts, polls and records passed into each call, so one instance can
    /// serve several pages.
    /// </summary>
    public class InterviewProcess
    {
        /// <summary>
        /// Carries the page-load messages that open the interview page. New interviews are sent on
        /// the main thread, while resumed ones are sent on the current messaging thread.
        /// </summary>
        private readonly IMessagingService _msgService;
        private readonly IFileSystemMobile _fileSystem;
        private readonly IKeyValueStorage _keyValueStorage;
        /// <summary>
        /// Used only for the unique-code eligibility request; the phone lookup and the phone
        /// eligibility check go through the gRPC service instead.
        /// </summary>
        private readonly IRestService _restService;
        private readonly IGrpcService _grpcService;
        private readonly IAudioRecordingService _audioRecordingService;
        /// <summary>
        /// Checked before both a new interview and a resume, and handed to the permission request
        /// dialog when the check fails.
        /// </summary>
        private readonly IAccessibilityServicePermissions _audioRecordingPermissions;
        private readonly IDeviceService _deviceService;
        private readonly INetworkSettings _networkSettings;
        private readonly NetworkService _networkService;
        /// <summary>
        /// Source of poll contexts, download state, cached polls and saved user progress; both the
        /// loading and the resume paths read from it.
        /// </summary>
        private readonly SurveyCacher _surveyCacher;
        /// <summary>
        /// Builds the context user, the user-poll and the user-poll state objects that new and
        /// resumed contexts are assembled from.
        /// </summary>
        private readonly SurveyProcessor _surveyProcessor;
        /// <summary>
        /// Receives a dial event each time the device dialer is invoked for a manual or auto-dial
        /// sample.
        /// </summary>
        private readonly SurveyEventLogger _surveyEventLogger;
        /// <summary>
        /// Supplies the enumerator's UserId sent with the mobile lookup and the unique-code
        /// eligibility requests.
        /// </summary>
        private readonly EnumeratorService _enumeratorService;
        /// <summary>
        /// Reports whether a poll's local sample is depleted, peeks at the next sample and exposes
        /// the last network exception that the retry dialogs show.
        /// </summary>
        private readonly SampleService _sampleService;
        private readonly ReConnectService _callBackService;
        /// <summary>
        /// Refreshes the poll list when an expired poll must be verified before the interview
        /// starts.
        /// </summary>
        private readonly InterviewerPollManager _interviewerPollManager;

        public InterviewProcess(IMessagingService msgService, IFileSystemMobile fileSystem, IKeyValueStorage keyValueStorage, IRestService restService
            , IGrpcService grpcService, IDeviceService deviceService, IAudioRecordingService audioRecordingService, IAccessibilityServicePermissions audioRecordingPermissions
            , NetworkService networkService, INetworkSettings networkSettings, SurveyCacher surveyCacher, SurveyProcessor surveyProcessor, SurveyEventLogger surveyEventLogger
            , EnumeratorService enumeratorService, SampleService sampleService, ReConnectService callBackService, InterviewerPollManager interviewerPollManager)
        {
            // Every dependency is mandatory: a null argument throws ArgumentNullException naming
            // that parameter, so a missing registration fails at construction rather than on the
            // first interview.
            _msgService = msgService ?? throw new ArgumentNullException(nameof(msgService));
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            _keyValueStorage = keyValueStorage ?? throw new ArgumentNullException(nameof(keyValueStorage));
            _restService = restService ?? throw new ArgumentNullException(nameof(restService));
            _grpcService = grpcService ?? throw new ArgumentNullException(nameof(grpcService));
            _deviceService = deviceService ?? throw new ArgumentNullException(nameof(deviceService));
            _audioRecordingService = audioRecordingService ?? throw new ArgumentNullException(nameof(audioRecordingService));
            _audioRecordingPermissions = audioRecordingPermissions ?? throw new ArgumentNullException(nameof(audioRecordingPermissions));
            _networkSettings = networkSettings ?? throw new ArgumentNullException(nameof(networkSettings));
            _networkService = networkService ?? throw new ArgumentNullException(nameof(networkService));
            _surveyCacher = surveyCacher ?? throw new ArgumentNullException(nameof(surveyCacher));
            _surveyProcessor = surveyProcessor ?? throw new ArgumentNullException(nameof(surveyProcessor));
            _surveyEventLogger = surveyEventLogger ?? throw new ArgumentNullException(nameof(surveyEventLogger));
            _enumeratorService = enumeratorService ?? throw new ArgumentNullException(nameof(enumeratorService));
            _sampleService = sampleService ?? throw new ArgumentNullException(nameof(sampleService));
            _callBackService = callBackService ?? throw new ArgumentNullException(nameof(callBackService));
            _interviewerPollManager = interviewerPollManager ?? throw new ArgumentNullException(nameof(interviewerPollManager));
        }

        /// <summary>
        /// Builds the download dialog without showing it. It returns the progress control, which
        /// callers update and whose Nav button they rewire, together with the background view that
        /// wraps it and is passed to ShowCustomAlert. onClose may be null because it is invoked
        /// through a null-conditional call inside a wrapper lambda.
        /// </summary>
        public Tuple<DialogCatiLoadingProgressBase, View> CreatePollLoadingDialog(PageBase pageBase, Action onClose = null)
        {
            // The current HasInternet value is read once here and given to the dialog when it is
            // created.
            var progressBar = Alerts.CreateLoadingDialogBase(pageBase
                , Translate.GetTranslation("tasks.survey_not_downloaded", "Survey not fully downloaded")
                , Translate.GetTranslation("tasks.survey_not_downloaded_msg_html", "The survey has not fully downloaded to your device. In progress.<br /><br />Please wait until this is complete and then press \"OK\"", null, false)
                , "DialogConfirmWarn"
                , _networkService.HasInternet
                , () => onClose?.Invoke());

            // The OK button starts in the disabled colour and has no Command, so pressing it does
            // nothing until a caller recolours it and attaches a command once the download has
            // finished.
            var OkButton = new Button
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = DialogCatiLoadingProgress.DefaultButtonMarginValue,
                BackgroundColor = AppResourceConstants.ButtonDisabledColor,
                TextColor = AppResourceConstants.PrimaryWhite,
                Text = QuickTranslate.DialogOk
            };
            // Stored in Nav so that OpenDownloadSurveyDialog and DownloadSurvey can later get it
            // back as a Button and enable it.
            progressBar.Nav = OkButton;

            // The background view is what the page displays; the progress control only becomes
            // visible as its content.
            var progressDialog = Alerts.CreateDialogBackground();
            progressDialog.Content = progressBar;

            return new Tuple<DialogCatiLoadingProgressBase, View>(progressBar, progressDialog);
        }

        /// <summary>
        /// Precondition: data.IsEligible must be false, otherwise an ArgumentException is thrown
        /// before any dialog appears. Status strings are matched exactly and case-sensitively,
        /// which is why both "Ongoing" and "OnGoing" are listed.
        /// </summary>
        public void ShowIneligibilityDialog(PageBase Page, IntervieweeData data, DialerSampleType dialerSampleType)
        {
            if (data.IsEligible)
            {
                throw new ArgumentException($"{nameof(IntervieweeData)} MUST have {nameof(IntervieweeData.IsEligible)} of false");
            }

            // The sample type is a flags value and several flags can be set at once. These three
            // are only consulted in the invalid-number branch, to choose its message.
            var isUniqueCode = dialerSampleType.HasFlag(DialerSampleType.UniqueCode);
            var isGeoPollSample = dialerSampleType.HasFlag(DialerSampleType.GeoPollSample);
            var isManualInput = dialerSampleType.HasFlag(DialerSampleType.ManualInput);

            // Statuses come from the collection methods below ("BadPhoneNumber",
            // "EnumeratorAuthorization", "EnumeratorForbidden", "UniqueCodeAlreadyUsed",
            // "UnknownTaskType", a lookup failure reason) or straight from the server's
            // IneligibleStatus.
            switch (data.IneligibleStatus)
            {
                case "UniqueCodeAlreadyUsed":
                    Alerts.ShowConfirmInfoDialog(Page, string.Empty, Translate.GetTranslation("survey.error_unique_code_used", "This user with this Code has already taken this survey, please try another."), QuickTranslate.DialogOk);
                    break;
                case "Completed":
                    Alerts.ShowConfirmInfoDialog(Page, string.Empty, Translate.GetTranslation("survey.error_survey_taken", "This user has already completed this survey, please try another."), QuickTranslate.DialogOk);
                    break;
                case "Ongoing":
                case "OnGoing":
                    Alerts.ShowConfirmInfoDialog(Page, string.Empty, Translate.GetTranslation("survey.error_survey_inprogress", "This user is already taking this survey."), QuickTranslate.DialogOk);
                    break;
                case "Ineligible":
                    Alerts.ShowConfirmInfoDialog(Page, string.Empty, Translate.GetTranslation("survey.error_ineligible", "This user is not eligible for this survey."), QuickTranslate.DialogOk);
                    break;
                case "Invalid":
                case "BadPhoneNumber":
                    // Fills the #PHONENUMBER# placeholder in the translated texts with the
                    // normalised number held in the data.
                    var translationKeys = new Dictionary<string, string>
                            {
                                { "PHONENUMBER", data.PhoneNumberWithCountryCode }
                            };
                    string msg = null;
                    // The checks run in order: manual input, then the sample flag, then unique
                    // code. For example ManualInput|UniqueCode gets the manual-input message and
                    // an info log. Only the final generic branch translates without the
                    // phone-number key.
                    if (isManualInput)
                    {

                        Log.Info("Invalid Manual Input " + data.PhoneNumberWithCountryCode);
                        msg = Translate.GetTranslation("survey.invalid_number_manual", "Invalid mobile number. Please verify that #PHONENUMBER# is correct and try again.", translationKeys);
                    }
                    else if (isGeoPollSample)
                    {
                        Log.Error("Invalid Phone Number in GeoPoll Sample " + data.PhoneNumberWithCountryCode);
                        msg = Translate.GetTranslation("survey.invalid_number_geosample", "Invalid number. Please contact your supervisor.", translationKeys);
                    }
                    else if (isUniqueCode)
                    {
                        Log.Error("Invalid Unique Code in GeoPoll Sample " + data.PhoneNumberWithCountryCode);
                        msg = Translate.GetTranslation("survey.invalid_number_code", "Invalid number. Please ensure that #PHONENUMBER# is a valid code.", translationKeys);
                    }
                    else
                    {
                        Log.Error("Invalid number that is not manual, GeoSample, or UniqueCode " + data.PhoneNumberWithCountryCode);
                        msg = Translate.GetTranslation("survey.invalid_number_generic", "That is not registered as a valid number in our system. Please try again later.");
                    }
                    Alerts.ShowConfirmInfoDialog(Page, string.Empty, msg, QuickTranslate.DialogOk);
                    break;
                // The whole data object goes to the network error dialog so that it can use the
                // stored network exception.
                case "NetworkException":
                    Alerts.ShowNetworkError(Page, data);
                    break;
                // These named statuses fall through to default on purpose. Any unlisted or null
                // status also lands here, including the "not implimented" text
                // CollectCatiDataAsync sets for unsupported sample types. The status is logged and
                // inserted as #REASON# in a generic error dialog.
                case "UnknownTaskType":
                case "EnumeratorAuthorization":
                case "EnumeratorForbidden":
                default:
                    Log.Error("IneligibleStatus '" + data.IneligibleStatus + "'");
                    var translationKeysERR = new Dictionary<string, string>
                            {
                                { "REASON", data.IneligibleStatus }
                            };
                    Alerts.ShowNoActionErrorDialog(Page, QuickTranslate.DialogError, Translate.GetTranslation("survey.error_unknown", "An unexpected error happened while trying to start the survey. #REASON#", translationKeysERR));
                    break;
            }
        }

        /// <summary>
        /// Returns whether the interview may proceed. UniqueCode and ReContact samples need no
        /// device call and return true without logging a dial; these flags are checked first, so
        /// UniqueCode|AutoDial never dials. ManualDial and AutoDial dial through the device service
        /// and log a dial event whatever the call returned. Any other type logs an error and
        /// returns false.
        /// </summary>
        public async Task<bool> MakeCallAsync(DialerSampleType dialerSampleType, string phoneNumber)
        {
            var canDial = false;
            if (dialerSampleType.HasFlag(DialerSampleType.UniqueCode) || dialerSampleType.HasFlag(DialerSampleType.ReContact))
            {
                canDial = true;
            }
            else if (dialerSampleType.HasFlag(DialerSampleType.ManualDial) || dialerSampleType.HasFlag(DialerSampleType.AutoDial))
            {
                canDial = await _deviceService.MakeCallAsync(phoneNumber);
                _surveyEventLogger.AddDialEvent(phoneNumber);
            }
            else
            {
                Log.Error($"LaunchDialerAsync not handled for '{dialerSampleType}'!");
            }
            return canDial;
        }

        /// <summary>
        /// Dials the number already normalised into the data, so for CATI collection leading or
        /// trailing '+' characters and spaces have been removed.
        /// </summary>
        public async Task<bool> MakeCallAsync(IntervieweeData data, DialerSampleType dialerSampleType)
        {
            return await MakeCallAsync(dialerSampleType, data.PhoneNumberWithCountryCode);
        }

        // this is for a single poll, not the list of polls
        public async Task LoadInterviewAsync(ViewModelBase viewModelBase, Poll poll, PollDisplay pollDisplay, string phoneNumber = null)
        {
            // Expected to run on a background thread because it awaits cache and network work. On
            // the UI thread it only logs a critical entry and carries on.
            if (ThreadHelper.OnUiThread)
            {
                Log.Critical($"{nameof(LoadInterviewAsync)} is running on the UI thread and should not", new Exception("Should not be on UI Thread"));
            }

            // A null context means the survey is not fully cached, so the user sees an error, the
            // page's busy flag is cleared on the UI thread and nothing starts.
            var surveyContext = await _surveyCacher.GetPollContext(poll.PollId, poll.PollVersion, true);

            if (surveyContext == null)
            {
                var msg = Translate.GetTranslation("tasks.survey_not_downloaded", "Survey not fully downloaded");
                ThreadHelper.RunOnUiThread(() =>
                {
                    Alerts.ShowUnexpectedError(viewModelBase.Page, msg);
                    viewModelBase.Page.IsBusy = false;
                });
                return;
            }

            // A CATI survey containing any question of type "startrecording" (compared
            // lower-cased, null types skipped) needs a recording service that uses the
            // accessibility service. Otherwise the user gets a dialog whose Next button opens a
            // help page on the device, and loading stops.
            if (poll.IsCati())
            {
                var recordQuestions = surveyContext.Questions.FirstOrDefault(q => (q.QuestionType?.ToLower() == "startrecording"));

                if (recordQuestions != null && !_audioRecordingService.UsesAccessibilityService)
                {
                    var msg = Translate.GetTranslation("tasks.survey_not_supported_by_application", "This version of GeoPoll Interviewer does not support this survey. Please select 'Next' for further instructions.");
                    ThreadHelper.RunOnUiThread(() =>
                    {
                        Alerts.ShowAcceptDenyErrorDialog(viewModelBase.Page,
                            Translate.GetTranslation("dialog.alert", "Alert"),
                            msg,
                            Translate.GetTranslation("survey.next", "Next"),
                            QuickTranslate.DialogCancel,
                            async () => await _deviceService.LaunchUriAsync("https://www.interviewer-help.example/about-us/frequently-asked-questions/#app"));
                        viewModelBase.Page.IsBusy = false;
                    });
                    return;
                }
            }

            // Permissions are checked only after the survey checks. On failure the request dialog
            // is scheduled on the UI thread and the method returns, so nothing starts until the
            // caller tries again.
            if (!await Alerts.CheckPermissionsAsync(viewModelBase.Page, _deviceService, _audioRecordingPermissions))
            {
                ThreadHelper.RunOnUiThread(async () => await Alerts.RequestPermissionsShortAsync(viewModelBase.Page, _deviceService, _audioRecordingPermissions));
                return;
            }

            // A CATI poll with the GeoPollSample flag and no phone number draws its next
            // respondent from the sample. Every other case, including CAPI polls and calls with a
            // number, loads the survey directly with the given (possibly null) phone number.
            if (poll.IsCati() && string.IsNullOrEmpty(phoneNumber) && poll?.DialerSampleType.HasFlag(DialerSampleType.GeoPollSample) == true)
            {
                await LoadSampleAndStartSurvey(viewModelBase, poll, pollDisplay);
            }
            else
            	await LoadAndStartSurvey(viewModelBase, poll, phoneNumber);
        }

        /// <summary>
        /// Only changes objects in memory: the state is set to "Refusal" and an activity with an
        /// empty response id is appended to the last re-contact, and nothing is persisted here. Any
        /// exception, such as a null context or state at the first assignment or a null Activities
        /// list, is logged and returns false; in the last case the state has already been set to
        /// "Refusal".
        /// </summary>
        public bool RefuseResumeInterview(QuavivioSurveyContext surveyContext, ReConnectRecord reConnectRecord)
        {
            try
            {
                surveyContext.UserPollState.State = "Refusal";
                var lastRecontact = surveyContext?.UserPollState?.ReContacts?.LastOrDefault();
                lastRecontact?.Activities.Add(new ReContactActivity()
                {
                    ResumeDateTimeUtc = DateTime.UtcNow,
                    UserResponseId = string.Empty
                });

                return true;
            }
            catch (Exception e)
            {
                Log.Error("Exception while refusing a survey", e);
                return false;
            }
        }

        /// <summary>
        /// Returns false only when permissions are missing, after awaiting the request dialog.
        /// Otherwise it picks a restart reason through ordered checks in which only the first match
        /// changes the value (new respondent, then midnight rule, then changed questions version),
        /// hands it to CloneAndResumePollAsync and returns true.
        /// </summary>
        public async Task<bool> ResumeInterviewAsync(ViewModelBase viewModelBase, QuavivioSurveyContext previousContext, IntervieweeData data, ReConnectRecord reConnectRecord, bool newRespondent)
        {
            if (!await Alerts.CheckPermissionsAsync(viewModelBase.Page, _deviceService, _audioRecordingPermissions))
            {
                await Alerts.RequestPermissionsShortAsync(viewModelBase.Page, _deviceService, _audioRecordingPermissions);
                return false;
            }

            // Fetches the currently cached poll so that its questions version can be compared with
            // the one the interrupted interview used.
            var poll = await _surveyCacher.GetPollAsync(previousContext.Poll.Id);
            var restartReason = CallBackResumeState.SameUser_ContinueSurvey;

            if (restartReason == CallBackResumeState.SameUser_ContinueSurvey)
            {
                if (newRespondent)
                {
                    restartReason = CallBackResumeState.NewUser_RestartSurvey;
                }
            }

            if (restartReason == CallBackResumeState.SameUser_ContinueSurvey)
            {
                if (reConnectRecord.RetryDateTimeLocal.HasValue)
                {
                    // If the context has no call-back settings, resuming past midnight counts as
                    // not allowed.
                    var resumePastMindnight = previousContext.GetCallBackSettings()?.resumePastMidnight ?? false;
                    var now = DateTime.Now;
                    // Example: retry scheduled on day 120 of a year, resumed on day 121 of the
                    // same year with resumePastMidnight false gives MidnightRule_RestartSurvey.
                    // With resumePastMidnight true, or a scheduled day not earlier than today in
                    // the same year, the survey continues.
                    if ((now.DayOfYear > reConnectRecord.RetryDateTimeLocal.Value.DayOfYear || now.Year > reConnectRecord.RetryDateTimeLocal.Value.Year) && !resumePastMindnight)
                    {
                        restartReason = CallBackResumeState.MidnightRule_RestartSurvey;
                    }
                }
            }

            if (restartReason == CallBackResumeState.SameUser_ContinueSurvey)
            {
                // A different questions version means saved answers may not fit the current
                // questions, so the survey restarts from the beginning instead of continuing.
                if (poll.QuestionsVersion != previousContext.Poll.QuestionsVersion)
                {
                    Log.Warning($"Unable to continue the survey because the poll versions have updated. Need to start from the beginning");
                    restartReason = CallBackResumeState.PollUpdated_RestartSurvey;
                }
            }

            await CloneAndResumePollAsync(previousContext, poll, data, reConnectRecord, restartReason);
            return true;
        }

        /// <summary>
        /// Dispatches on TaskType, matched exactly as "CAPI" or "CATI". CATI requires a non-empty
        /// country code and phone or code, otherwise ArgumentNullException is thrown, with the
        /// explanatory text passed as the parameter name. Any other task type is logged as a survey
        /// programming error and returns ineligible data with "UnknownTaskType", which
        /// ShowIneligibilityDialog reports as a generic error.
        /// </summary>
        public async Task<IntervieweeData> CollectDataAsync(QuavivioSurveyContext surveyContext, Poll poll, string countryCode = null, string phoneOrUniqueCode = null)
        {
            switch (poll?.TaskType)
            {
                case "CAPI":
                    return CollectCapiData(surveyContext, poll);

                case "CATI":
                    if (string.IsNullOrEmpty(countryCode))
                    {
                        throw new ArgumentNullException(nameof(countryCode) + " must be present for a CATI interview.");
                    }
                    if (string.IsNullOrEmpty(phoneOrUniqueCode))
                    {
                        throw new ArgumentNullException(nameof(phoneOrUniqueCode) + " must be present for a CATI interview.");
                    }

                    return await CollectCatiDataAsync(surveyContext, poll, countryCode, phoneOrUniqueCode);
            }

            var msg = $"Unknown poll Task Type " +
                $"{ poll?.TaskType ?? null}";
            Log.SurveyProgrammingError(msg, poll.PollId, poll.PollVersion);

            return new IntervieweeData()
            {
                IsEligible = false,
                IneligibleStatus = "UnknownTaskType",
            };
        }

        
        /// <summary>
        /// CAPI makes no server call: the respondent is always eligible with a freshly generated
        /// temporary user id and HTTP 200.
        /// </summary>
        private IntervieweeData CollectCapiData(QuavivioSurveyContext surveyContext, Poll poll)
        {
            return new IntervieweeData()
            {
                TaskType = "CAPI",

                IsEligible = true,
                IneligibleStatus = string.Empty,
                UserId = StringExtensions.GenerateTempUserId(),
                HttpCode = (int)HttpStatusCode.OK
            };
        }

        /// <summary>
        /// Builds the CATI data step by step. Each later step runs only while data.IsSuccess()
        /// still holds, and the data starts at HTTP 200 before the first step. The sample-type
        /// flags decide between the unique-code path and the phone path.
        /// </summary>
        private async Task<IntervieweeData> CollectCatiDataAsync(QuavivioSurveyContext surveyContext, Poll poll, string countryCode, string phoneOrUniqueCode)
        {
            var dialerSampleType = poll?.DialerSampleType ?? 0;
            var isUniqueCode = dialerSampleType.HasFlag(DialerSampleType.UniqueCode);
            var isGeoPollSample = dialerSampleType.HasFlag(DialerSampleType.GeoPollSample);
            var isManualInput = dialerSampleType.HasFlag(DialerSampleType.ManualInput);
            var data = new IntervieweeData()
            {
                TaskType = "CATI",
            };

            // Normalises the stored number. For example "+254 700 000 001" becomes "254 700 000
            // 001" after trimming '+' and "254700000001" after removing the spaces. The raw
            // argument is still what the later requests receive.
            data.PhoneNumberWithCountryCode = phoneOrUniqueCode?.Trim('+').Replace(" ", "");
            data.HttpCode = (int)HttpStatusCode.OK;

            // Example: code "4821" is stored and checked as "CODE-4821". Eligibility is checked
            // first, then the user record is derived from that result, because the second step
            // reads IsEligible.
            if (isUniqueCode)
            {
                var uniqueCode = $"CODE-{phoneOrUniqueCode}";
                data.UniqueCode = uniqueCode;

                if (data.IsSuccess())
                {
                    data = await CollectCatiDataEligibilityByUniquCode(uniqueCode, poll.PollId, data);
                }

                if (data.IsSuccess())
                {
                    data = await CollectCatiDataUserByUniquCode(data, poll.PollId);
                }
            }
            else if (isManualInput || isGeoPollSample)
            {
                if (data.IsSuccess())
                {
                    data = await CollectCatiDataUserByPhoneNumber(countryCode, data);
                }

                if (data.IsSuccess() && data.IsEligible)
                {
                    data = await CollectCatiDataEligibilityByPhoneNumber(phoneOrUniqueCode, poll.PollId, data);
                }
            }
            else
            {
                // May end up here because it hasnt been impliminted yet, or it is up to the implimenter to process the data themselves
                data.IneligibleStatus = $"Eligibility check for {dialerSampleType} not implimented!";
            }

            // When no branch applies, only the status text is set and IsEligible is left
            // untouched. That text then reaches the generic error dialog in
            // ShowIneligibilityDialog.
            return data;
        }

        /// <summary>
        /// Maps the mobile lookup onto the data. A valid result gives an eligible respondent with
        /// the server's user id, or a temporary id derived from the number when the server returns
        /// none. Failures are split by cause: network exception, HTTP 400, 5xx, and any other
        /// failure.
        /// </summary>
        private async Task<IntervieweeData> CollectCatiDataUserByPhoneNumber(string countryCode, IntervieweeData intervieweeData)
        {
            var phoneNumber = intervieweeData.PhoneNumberWithCountryCode;
            // Records the number under the mobile-number key unless one is already there. The
            // successful branch below replaces the dictionary, so this entry survives only if the
            // demographics returned carry it too.
            if (!intervieweeData.ExtraData.ContainsKey(ServerConstants.KEY_MOBILE_NUMBER))
            {
                intervieweeData.ExtraData[ServerConstants.KEY_MOBILE_NUMBER] = phoneNumber;
            }
            var lookupData = await LookupMobileAsync(phoneNumber, countryCode);

            if (lookupData.IsSuccess() && lookupData.IsValid)
            {
                intervieweeData.IsEligible = true;
                intervieweeData.UserId = lookupData.UserId;
                if (string.IsNullOrEmpty(intervieweeData.UserId))
                {
                    intervieweeData.UserId = StringExtensions.GenerateTempUserId(phoneNumber);
                }
                // The demographics dictionary may be null, which is why it is created before the
                // carrier id is added. The carrier is recorded only when its id is positive, so 0
                // or a negative value adds nothing.
                intervieweeData.ExtraData = lookupData.UpiDemographics;
                if (lookupData.MCarrierId > 0)
                {
                    if (intervieweeData.ExtraData == null)
                        intervieweeData.ExtraData = new Dictionary<string, string>();
                    intervieweeData.ExtraData["MCarrierId"] = lookupData.MCarrierId.ToString();
                }
            }
            else
            {
                // On a network exception the exception is kept for the network error dialog, and
                // IsEligible and IneligibleStatus are not changed here. The user id and the
                // mobile-number extra data are still filled in.
                if (lookupData.NetworkEx != null)
                {
                    intervieweeData.NetworkEx = lookupData.NetworkEx;

                    if (string.IsNullOrEmpty(intervieweeData.UserId))
                    {
                        intervieweeData.UserId = StringExtensions.GenerateTempUserId(phoneNumber);
                    }
                    intervieweeData.ExtraData = new Dictionary<string, string>()
                    {
                        {
                            ServerConstants.KEY_MOBILE_NUMBER,
                            phoneNumber
                        }
                    };
                }
                else if (lookupData.HttpCode == (int)HttpStatusCode.BadRequest)
                {
                    Log.Error($"Setting BadPhoneNumber from {nameof(CollectCatiDataUserByPhoneNumber)}. Http Code {lookupData.HttpCode}");
                    // HttpCode == 400 means that the request failed because the phones country code 
                    //      and mobile number couldnt be parsed
                    intervieweeData.IsEligible = false;
                    intervieweeData.IneligibleStatus = "BadPhoneNumber";
                    if (string.IsNullOrEmpty(intervieweeData.UserId))
                    {
                        intervieweeData.UserId = StringExtensions.GenerateTempUserId(phoneNumber);
                    }
                    intervieweeData.ExtraData = new Dictionary<string, string>()
                    {
                        {
                            ServerConstants.KEY_MOBILE_NUMBER,
                            phoneNumber
                        }
                    };
                }
                else if (lookupData.HttpCode >= 500 && lookupData.HttpCode < 600)
                {
                    // We want to pass him through for offline error reporting
                    intervieweeData.IsEligible = true;
                    intervieweeData.IneligibleStatus = "Unknown";
                    if (string.IsNullOrEmpty(intervieweeData.UserId))
                    {
                        intervieweeData.UserId = StringExtensions.GenerateTempUserId(phoneNumber);
                    }
                    intervieweeData.ExtraData = new Dictionary<string, string>()
                    {
                        {
                            ServerConstants.KEY_MOBILE_NUMBER,
                            phoneNumber
                        }
                    };
                }
                else
                {
                    intervieweeData.IsEligible = false;
                    intervieweeData.IneligibleStatus = lookupData.GetFailureReason();
                    intervieweeData.UserId = StringExtensions.GenerateTempUserId(phoneNumber);
                    intervieweeData.ExtraData = new Dictionary<string, string>()
                    {
                        {
                            ServerConstants.KEY_MOBILE_NUMBER,
                            phoneNumber
                        }
                    };
                }
            }

            return intervieweeData;
        }

        /// <summary>
        /// Sends the enumerator's user id, the number and the country code to the gRPC endpoint
        /// using the configured auth provider; success or failure comes back inside the response
        /// object.
        /// </summary>
        private async Task<ResponseLookupMobileNumber> LookupMobileAsync(string phoneNumber, string countryCode)
        {
            var request = new RequestLookupMobileNumber();
            var data = new RequestLookupMobileNumber.RequestData(_enumeratorService.EnumeratorInfo.UserId, phoneNumber, countryCode);
            request.data = data;
            return await request.LookupMobileNumberAsync<ResponseLookupMobileNumber>(_grpcService, _networkSettings.gRPCEndpoint, _networkSettings.AuthProvider);
        }

        /// <summary>
        /// Maps the phone eligibility check onto the data. It first writes the number in the form
        /// the caller passed, which may include '+' or spaces, over the normalised value. Only 400,
        /// 401 and 403 make the respondent ineligible; 5xx and unexpected failures leave them
        /// eligible with an empty status so the interview can still start.
        /// </summary>
        private async Task<IntervieweeData> CollectCatiDataEligibilityByPhoneNumber(string phoneNumberWithCountryCode, long pollId, IntervieweeData intervieweeData)
        {
            var eligibilityCheck = await EligibilityCheckByPhoneNumberAsync(phoneNumberWithCountryCode, pollId, intervieweeData);

            intervieweeData.PhoneNumberWithCountryCode = phoneNumberWithCountryCode;
            if (eligibilityCheck.IsSuccess())
            {
                intervieweeData.IsEligible = eligibilityCheck.IsEligibleForInterview;
                intervieweeData.IneligibleStatus = eligibilityCheck.IneligibleStatus;
            }
            else
            {
                // A network exception is recorded but eligibility is left as the lookup set it, so
                // a respondent passed by the lookup stays eligible.
                if (eligibilityCheck.NetworkEx != null)
                {
                    intervieweeData.NetworkEx = eligibilityCheck.NetworkEx;
                }
                else if (eligibilityCheck.HttpCode == (int)HttpStatusCode.BadRequest)
                {
                    Log.Error($"Setting BadPhoneNumber from {nameof(CollectCatiDataEligibilityByPhoneNumber)}. Http Code {eligibilityCheck.HttpCode}");
                    // HttpCode == 400 means that the request failed because the phones country code 
                    //      and mobile number couldnt be parsed
                    intervieweeData.IsEligible = false;
                    intervieweeData.IneligibleStatus = "BadPhoneNumber";
                    // Clearing the user id drops the value the lookup produced for a number the
                    // server could not parse.
                    intervieweeData.UserId = string.Empty;
                }
                else if (eligibilityCheck.HttpCode == (int)HttpStatusCode.Unauthorized)
                {
                    intervieweeData.IsEligible = false;
                    intervieweeData.IneligibleStatus = "EnumeratorAuthorization";
                }
                else if (eligibilityCheck.HttpCode == (int)HttpStatusCode.Forbidden)
                {
                    intervieweeData.IsEligible = false;
                    intervieweeData.IneligibleStatus = "EnumeratorForbidden";
                }
                else if (eligibilityCheck.HttpCode >= 500 && eligibilityCheck.HttpCode < 600)
                {
                    // We want to pass him through for offline error reporting
                    intervieweeData.IsEligible = true;
                    intervieweeData.IneligibleStatus = string.Empty;
                }
                else if (eligibilityCheck.NetworkEx != null)
                {
                    // its ok we will collect offline data
                    intervieweeData.IsEligible = true;
                    intervieweeData.IneligibleStatus = string.Empty;
                }
                else
                {
                    // AKA Unknown Exception!
                    Log.Error($"Unexpected Failure Flow for {nameof(EligibilityCheckByPhoneNumberAsync)}: {eligibilityCheck.HttpCode}",
                        eligibilityCheck.NetworkEx);

                    intervieweeData.IsEligible = true;
                    intervieweeData.IneligibleStatus = string.Empty;
                }
            }

            return intervieweeData;
        }

        /// <summary>
        /// With SkipNumberValidation set in the app config, no request is made and a ready-made
        /// success response is returned. Otherwise only leading and trailing '+' and spaces are
        /// trimmed, so inner spaces are sent as they are.
        /// </summary>
        private async Task<ResponseEligibilityCheck> EligibilityCheckByPhoneNumberAsync(string phoneNumber, long pollId, IntervieweeData intervieweeData)
        {
            if (CatiApp.Config.SkipNumberValidation)
            {
                return ResponseEligibilityCheck.FakeSuccess;
            }

            var request = new RequestEligibilityCheck(pollId, intervieweeData?.UserId, phoneNumber.Trim('+', ' '));
            return await request.IsEligibleForInterviewAsync(_grpcService, _networkSettings.gRPCEndpoint, _networkSettings.AuthProvider);
        }

        /// <summary>
        /// Same mapping as the phone check, except that a network exception makes the code eligible
        /// and an unexpected failure makes it ineligible with an empty status. The next step
        /// rewrites the status of any ineligible result.
        /// </summary>
        private async Task<IntervieweeData> CollectCatiDataEligibilityByUniquCode(string uniqueCode, long pollId, IntervieweeData intervieweeData)
        {
            ResponseEligibilityCheck eligibilityCheck = null;

            eligibilityCheck = await EligibilityCheckByUniquCodeAsync(uniqueCode, pollId);

            intervieweeData.UniqueCode = uniqueCode;
            if (eligibilityCheck.IsSuccess())
            {
                intervieweeData.IsEligible = eligibilityCheck.IsEligibleForInterview;
                intervieweeData.IneligibleStatus = eligibilityCheck.IneligibleStatus;
            }
            else
            {
                if (eligibilityCheck.HttpCode == (int)HttpStatusCode.BadRequest)
                {
                    Log.Error($"Setting BadPhoneNumber from {nameof(CollectCatiDataEligibilityByUniquCode)}. Http Code {eligibilityCheck.HttpCode}");
                    // HttpCode == 400 means that the request failed because the phones country code 
                    //      and mobile number couldnt be parsed
                    intervieweeData.IsEligible = false;
                    intervieweeData.IneligibleStatus = "BadPhoneNumber";
                    intervieweeData.UserId = string.Empty;
                }
                else if (eligibilityCheck.HttpCode == (int)HttpStatusCode.Unauthorized)
                {
                    intervieweeData.IsEligible = false;
                    intervieweeData.IneligibleStatus = "EnumeratorAuthorization";
                }
                else if (eligibilityCheck.HttpCode == (int)HttpStatusCode.Forbidden)
                {
                    intervieweeData.IsEligible = false;
                    intervieweeData.IneligibleStatus = "EnumeratorForbidden";
                }
                else if (eligibilityCheck.HttpCode >= 500 && eligibilityCheck.HttpCode < 600)
                {
                    // We want to pass him through for offline error reporting
                    intervieweeData.IsEligible = true;
                    intervieweeData.IneligibleStatus = string.Empty;
                }
                else if (eligibilityCheck.NetworkEx != null)
                {
                    // We want to pass him through for offline error reporting
                    intervieweeData.IsEligible = true;
                    intervieweeData.IneligibleStatus = string.Empty;
                }
                else
                {
                    // AKA Unknown Exception!
                    Log.Error($"Unexpected Failure Flow for {nameof(CollectCatiDataEligibilityByUniquCode)}: {eligibilityCheck.HttpCode}",
                        eligibilityCheck.NetworkEx);
                    intervieweeData.IsEligible = false;
                    intervieweeData.IneligibleStatus = string.Empty;
                }
            }

            return intervieweeData;
        }

        /// <summary>
        /// Unlike the phone check, this request goes over REST to the API endpoint and carries the
        /// enumerator's user id rather than the respondent's.
        /// </summary>
        private async Task<ResponseEligibilityCheck> EligibilityCheckByUniquCodeAsync(string uniqueCode, long pollId)
        {
            if (CatiApp.Config.SkipNumberValidation)
            {
                return ResponseEligibilityCheck.FakeSuccess;
            }

            return await new RequestUniqucodeEligibilityCheck(pollId, _enumeratorService.EnumeratorInfo.UserId, uniqueCode)
                .DoRequestAsync(_restService, _networkSettings.ApiEndpoint, _networkSettings.AuthProvider);
        }

        /// <summary>
        /// Finishes synchronously and is wrapped in Task.FromResult so it fits the async chain. An
        /// eligible code gets a temporary user id derived from it and stores the code under the
        /// mobile-number key. Any ineligible result gets "UniqueCodeAlreadyUsed", replacing
        /// whatever status the eligibility step set, for example "EnumeratorForbidden".
        /// </summary>
        private Task<IntervieweeData> CollectCatiDataUserByUniquCode(IntervieweeData intervieweeData, long pollId)
        {
            if (intervieweeData.IsEligible)
            {
                var uniqueCode = intervieweeData.UniqueCode;

                intervieweeData.IsEligible = true;
                intervieweeData.UserId = StringExtensions.GenerateTempUserId(uniqueCode);
                intervieweeData.ExtraData = new Dictionary<string, string>()
                {
                    {
                        ServerConstants.KEY_MOBILE_NUMBER,
                        uniqueCode
                    }
                };
            }
            else
            {
                intervieweeData.IsEligible = false;
                intervieweeData.IneligibleStatus = "UniqueCodeAlreadyUsed";
            }

            return Task.FromResult(intervieweeData);
        }

        /// <summary>
        /// Loads the saved progress named by the record and builds an in-progress context from it,
        /// then rebinds the user. The phone from the data wins over the number in the saved state,
        /// and the previous user guid wins over a temporary id. The user guid also serves as the
        /// user-poll id. After building either a fresh or a copied user-poll state, it sends a
        /// page-load message flagged as a resume.
        /// </summary>
        private async Task CloneAndResumePollAsync(QuavivioSurveyContext previousContext, Poll poll, IntervieweeData data, ReConnectRecord reConnectRecord
            , CallBackResumeState restartReason = CallBackResumeState.SameUser_ContinueSurvey)
        {
            Log.Info("CloneAndResumePollAsync");
            var previousUserPollState = await _surveyCacher.GetPollProgressAsync(reConnectRecord.UserPollStateId);
            var newContext = await _surveyProcessor.LoadInProgressPoll(previousUserPollState);

            var mobileNumber = data?.PhoneNumberWithCountryCode ?? previousContext?.UserPollState?.MobileNumber;
            var userId = previousContext?.User?.UserId ?? 0;
            var userGuid = previousContext?.User?.UserGuid ?? StringExtensions.GenerateTempUserId(mobileNumber);
            newContext.User = _surveyProcessor.CreateGenericContextUser(userId, userGuid, mobileNumber);

            // True only for NewUser_RestartSurvey. That value takes the restart branch, so in the
            // continue branch this is always false.
            var newRespondent = restartReason == CallBackResumeState.NewUser_RestartSurvey;

            var userPollId = userGuid;
            var pollUserPoll = _surveyProcessor.CreateGenericPollUserPoll(poll, userPollId, previousContext?.Poll?.DefaultLanguage);

            
            var historicData = new Dictionary<string, string>();
            // The respondent's extra data is copied into a new dictionary, so the state built
            // below does not share the caller's instance.
            if (data?.ExtraData != null)
            {
                foreach (var key in data.ExtraData.Keys)
                {
                    historicData.Add(key, data.ExtraData[key]);
                }
            }
            // Any restart reason builds a fresh user-poll state. The last re-contact is cloned
            // into a new record with a new id, sequence 1 and no re-contact time, linked to the
            // new state as child and the previous state as parent. The old record is stamped with
            // the same time and the same activity, and both records are mutated in memory only.
            if (restartReason != CallBackResumeState.SameUser_ContinueSurvey)
            {
                var uprId = Guid.NewGuid().ToString();
                var now = DateTime.UtcNow;

                newContext.UserPollState = _surveyProcessor.CreateGenericUserPollState(mobileNumber, pollUserPoll, previousContext, historicData);

                // create a new advanced contact infromation, there will be two that come from the same reContactAttempt
                var oldReconnectInfo = previousContext.UserPollState.ReContacts?.LastOrDefault();
                if (oldReconnectInfo != null)
                {
                    var newReContact = oldReconnectInfo.Clone();
                    newReContact.Id = uprId;
                    newReContact.UserPollStateId = newContext.UserPollState.Id;
                    newReContact.ParentUserPollStateId = previousContext.UserPollState.Id;
                    newReContact.Sequence = 1;
                    newReContact.CreatedDateUTC = now;
                    newReContact.ReContactDateTimeUtc = null;

                    // Either Activities list may be null on older records, so each one is created
                    // before the new activity is appended.
                    if (newReContact.Activities == null)
                        newReContact.Activities = new List<ReContactActivity>();
                    newReContact.Activities.Add(new ReContactActivity()
                    {
                        ResumeDateTimeUtc = now,
                        UserResponseId = newContext.UserPollState.Id
                    });

                    newContext.UserPollState.ReContacts = new List<ReContact>()
                    {
                        newReContact
                    };

                    oldReconnectInfo.ReContactDateTimeUtc = now;

                    if (oldReconnectInfo.Activities == null)
                        oldReconnectInfo.Activities = new List<ReContactActivity>();
                    oldReconnectInfo.Activities.Add(new ReContactActivity()
                    {
                        ResumeDateTimeUtc = now,
                        UserResponseId = newContext.UserPollState.Id
                    });
                }
            }
            else
            {
                // Continuing copies the previous state, updates the call-back data on both the new
                // and the previous state, and gives the current user response a newly generated id
                // written to both Id and _id.
                newContext.UserPollState = _surveyProcessor.CopyUserPollStateForResume(mobileNumber, pollUserPoll, previousContext, historicData);
                
                newContext.UserPollState.UpdateCallBackData(newRespondent, reConnectRecord, restartReason);
                previousContext.UserPollState.UpdateCallBackData(newRespondent, reConnectRecord, restartReason);
                var uprId = GpProcessorHelper.GenerateUserResponseID();
                newContext.UserPollState.CurrentUserResponse.Id = uprId;
                newContext.UserPollState.CurrentUserResponse._id = uprId;
            }

            // WE have just got a phone number (not yet validated), not eligibility data
            var queryMobileNumber = string.IsNullOrEmpty(reConnectRecord.DialerInternationalValue) == false
                ? reConnectRecord.DialerInternationalValue
                : reConnectRecord.DialerValue;
            // The message is built from the resumed context and the dialled value, and the resume
            // flag lets the receiving page tell it apart from a new interview.
            var msg = InterviewPageLoadConsts.CreatePageLoadMessage(newContext, poll, queryMobileNumber);

            msg.ExtraData[InterviewPageLoadConsts.KEY_RESUME_SURVEY] = true;

            // Sent on the current messaging thread, unlike SendLoadInterviewMessage, which targets
            // the main thread.
            _msgService.Send(msg, MessagingThread.Current);
        }

        /// <summary>
        /// Builds a fresh context from the cached poll with the user, the user-poll and the state
        /// taken from the source context. data must not be null because its number and extra data
        /// are read directly.
        /// </summary>
        private async Task<QuavivioSurveyContext> CopyExistingContextAsync(QuavivioSurveyContext sourceContext, Poll poll, IntervieweeData data, ReConnectRecord reConnectRecord)
        {
            var mobileNumber = data.PhoneNumberWithCountryCode;
            var userId = sourceContext?.User?.UserId ?? 0;
            var userGuid = sourceContext?.User?.UserGuid ?? StringExtensions.GenerateTempUserId(data.PhoneNumberWithCountryCode);

            var userData = new Dictionary<string, string>();
            if (data.ExtraData != null)
            {
                foreach (var key in data.ExtraData.Keys)
                {
                    userData.Add(key, data.ExtraData[key]);
                }
            }

            var newContext = await _surveyCacher.LoadPollContextAsync(poll.PollId, poll.PollVersion);
            newContext.User = _surveyProcessor.CreateGenericContextUser(userId, userGuid, data.PhoneNumberWithCountryCode);
            var pollUserPoll = _surveyProcessor.CreateGenericPollUserPoll(poll, userGuid, sourceContext?.Poll?.DefaultLanguage);
            newContext.UserPollState = _surveyProcessor.CreateGenericUserPollState(mobileNumber, pollUserPoll, sourceContext, userData);
            return newContext;
        }

        /// <summary>
        /// A poll expires only when the metadata key "EnableOfflineTracking" parses as true and the
        /// key "EnumeratorWarningIntrval" (spelled as stored) is present. The interval is read in
        /// minutes and falls back to 60 when it cannot be parsed. Example: interval "30", last
        /// verified 10:00 UTC, now 10:45 UTC gives 45 &gt; 30, so it has expired; at exactly 10:30
        /// it has not, because the comparison is strict.
        /// </summary>
        public bool PollHasExpired(GpPoll gpPoll, Poll poll)
        {
            bool hasExpired = false;
            bool enableOfflineTracking = false;

            if(gpPoll?.PollMetadata?.ContainsKey("EnableOfflineTracking") == true)
            {
                var enableOfflineTrackingString = gpPoll.PollMetadata["EnableOfflineTracking"];
                // bool.TryParse ignores case, so "True" and "true" both enable tracking. Any other
                // text logs an error and tracking stays off.
                if (!bool.TryParse(enableOfflineTrackingString, out enableOfflineTracking))
                {
                    Log.Error("Unable to parse the PollMetadata[\"EnableOfflineTracking\"] variable " + enableOfflineTrackingString + ". Assuming false.");
                    enableOfflineTracking = false;
                }
            }
            

            if(enableOfflineTracking && gpPoll.PollMetadata.ContainsKey("EnumeratorWarningIntrval"))
            {
                int enumeratorWarningInterval = 60;
                var enumeratorWarningIntervalString = gpPoll.PollMetadata["EnumeratorWarningIntrval"];
                if (!Int32.TryParse(enumeratorWarningIntervalString, out enumeratorWarningInterval))
                {
                    Log.Error("Unable to parse the PollMetadata[\"EnumeratorWarningIntrval\"] variable " + enumeratorWarningIntervalString + ". Assuming false.");
                    enumeratorWarningInterval = 60;
                }

                // A negative number such as "-5" parses and gives a negative interval, so any poll
                // verified before now counts as expired.
                TimeSpan warningInterval = new TimeSpan(0, enumeratorWarningInterval, 0);
                DateTime currentTime = DateTime.UtcNow;
                DateTime lastVerifiedTime = poll.LastVerifiedTime;
                hasExpired = currentTime - lastVerifiedTime > warningInterval;
            }
            
            return hasExpired;
        }

        /// <summary>
        /// True for block, false for warning only
        /// </summary>
        /// <param name="gpPoll"></param>
        /// <returns></returns>
        public bool BlockIfExpired(GpPoll gpPoll)
        {
            bool warnOnly = false;

            if (gpPoll?.PollMetadata?.ContainsKey("EnableOfflineWarningsOnly") == true)
            {
                var warnOnlyString = gpPoll.PollMetadata["EnableOfflineWarningsOnly"];
                if (!bool.TryParse(warnOnlyString, out warnOnly))
                {
                    Log.Error("Unable to parse the PollMetadata[\"EnableOfflineWarningsOnly\"] variable " + warnOnlyString + ". Assuming false.");
                    warnOnly = false;
                }
            }

            return !warnOnly;
        }

        /// <summary>
        /// Gates the page load on poll expiry. When blocking, the error dialog's OK refreshes and
        /// retries and cancel does nothing. In warning mode, Yes refreshes, No starts the interview
        /// anyway and dismissing does nothing. A poll that has not expired is sent straight to the
        /// page, and IsBusy is left as it is on that path.
        /// </summary>
        public void LoadInterviewPage(ViewModelBase viewModelBase, QuavivioSurveyContext surveyContext, Poll poll, string phoneNumber)
        {
            if(PollHasExpired(surveyContext?.Poll, poll))
            {
                if(BlockIfExpired(surveyContext?.Poll))
                {
                    ThreadHelper.RunOnUiThread(() =>
                    {
                        viewModelBase.IsBusy = false;
                        Alerts.ShowConfirmErrorDialog(
                        viewModelBase.Page,
                        QuickTranslate.DialogError,
                        "The poll you have selected must be refreshed periodically and has expired. Select OK to verify that the poll is current.",
                        QuickTranslate.DialogOk,
                        () =>
                        {
                            RefreshListForSinglePoll(viewModelBase, surveyContext, poll, phoneNumber);
                        },
                        () => { return; } // do nothing really
                        );
                    });

                    return;
                }

                ThreadHelper.RunOnUiThread(() =>
                {
                    viewModelBase.IsBusy = false;
                    Alerts.ShowAcceptDenyWarnDialog(viewModelBase.Page,
                        QuickTranslate.DialogWarning,
                        "The poll you have selected should be refreshed periodically and has expired. If you do not refresh the survey you may not get credit for it if it is out of date. Would you like to refresh the survey now?",
                        QuickTranslate.DialogYes,
                        QuickTranslate.DialogNo,
                        () => // "Start"
                        {
                            // Start refreshing
                            RefreshListForSinglePoll(viewModelBase, surveyContext, poll, phoneNumber);
                        },
                        () => // "No"
                        {
                            SendLoadInterviewMessage(surveyContext, poll, phoneNumber);
                        }, // Start a new survey
                        () => { return; } // do nothing really
                        );
                });

                return;
            }

            SendLoadInterviewMessage(surveyContext, poll, phoneNumber);
        }

        /// <summary>
        /// Sets IsBusy directly when already on the UI thread, otherwise posts it there, and then
        /// starts the refresh on a background thread without awaiting it, so this method returns
        /// before the refresh ends.
        /// </summary>
        private void RefreshListForSinglePoll(ViewModelBase viewModelBase, QuavivioSurveyContext surveyContext, Poll poll, string phoneNumber)
        {
            // If they say yes, then we will show a loading dialog, then refresh the poll list, then check the list to see if the poll still exists
            if (ThreadHelper.OnUiThread)
            {
                viewModelBase.IsBusy = true;
            }
            else
            {
                ThreadHelper.RunOnUiThread(() => { viewModelBase.IsBusy = true; }); // show the page loading screen
            }

            ThreadHelper.RunOffUiThread(async () => { await RefreshListForSinglePollAsync(viewModelBase, surveyContext, poll, phoneNumber); });
        }

        /// <summary>
        /// On success the whole load runs again. It rereads the cached context and passes through
        /// LoadInterviewPage, so the expiry check is repeated on the same poll object. Failed
        /// responses and exceptions clear IsBusy and show a network or unexpected-error dialog.
        /// </summary>
        private async Task RefreshListForSinglePollAsync(ViewModelBase viewModelBase, QuavivioSurveyContext surveyContext, Poll poll, string phoneNumber)
        {
            try
            {
                var resp = await _interviewerPollManager.RefreshPollListAsync();

                if (resp.IsSuccess())
                {
                    await LoadAndStartSurvey(viewModelBase, poll, phoneNumber);
                    // We don't set IsBusy to false here becasue we handle it inside LoadAndStartSurvey via LoadInterviewPage.
                }
                else
                {
                    ThreadHelper.RunOnUiThread(() =>
                    {
                        viewModelBase.IsBusy = false;
                        Alerts.ShowNetworkError(viewModelBase.Page, resp);
                    });
                }
            }
            catch(Exception e)
            {
                Log.Error("Exception in RefreshListForSinglePoll", e);
                ThreadHelper.RunOnUiThread(() =>
                {
                    viewModelBase.IsBusy = false;
                    Alerts.ShowUnexpectedError(viewModelBase.Page);
                });
            }
        }

        /// <summary>
        /// Sent on the main messaging thread and without the resume flag, so the page treats it as
        /// a new interview.
        /// </summary>
        public void SendLoadInterviewMessage(QuavivioSurveyContext surveyContext
            , Poll poll, string phoneNumber)
        {
            var pollLoadMessage = InterviewPageLoadConsts.CreatePageLoadMessage(surveyContext, poll, phoneNumber);

            _msgService.Send(pollLoadMessage, MessagingThread.MainThread);
        }

        /// <summary>
        /// attempt is only written to the developer log. A downloaded context goes through the
        /// expiry gate in LoadInterviewPage. If the context fails to load even though it is marked
        /// as downloaded, the user is offered a re-download, and if it was never downloaded the
        /// download dialog opens straight away.
        /// </summary>
        private async Task LoadAndStartSurvey(ViewModelBase viewModelBase, Poll poll, string phoneNumber, int attempt = 0)
        {
            Log.Developer($"{nameof(LoadAndStartSurvey)} attempt {attempt + 1}...");
            if (ThreadHelper.OnUiThread)
            {
                Log.Critical($"{nameof(LoadAndStartSurvey)} is running on the UI thread and should not", new Exception("Should not be on UI Thread"));
            }

            if (_surveyCacher.IsPollContextDownloaded(poll.PollId, poll.PollVersion))
            {
                var surveyContext = await _surveyCacher.LoadPollContextAsync(poll.PollId, poll.PollVersion);

                if (surveyContext == null)
                {
                    Log.Error($"Unable to load survey for {poll.PollId}-{poll.PollVersion}");
                    ThreadHelper.RunOnUiThread(() =>
                    {
                        Alerts.ShowAcceptDenyErrorDialog(viewModelBase.Page,
                          QuickTranslate.DialogError,
                          "Could not load the selected poll, please try to re-download the survey",
                          QuickTranslate.DialogOk,
                          QuickTranslate.DialogCancel,
                          () =>
                          {
                              // need to download the survey
                              ThreadHelper.RunOnUiThread(async () => await OpenDownloadSurveyDialog(viewModelBase, poll, phoneNumber));
                          });
                    });
                }
                else
                {
                    LoadInterviewPage(viewModelBase, surveyContext, poll, phoneNumber);
                }
            }
            else
            {
                await OpenDownloadSurveyDialog(viewModelBase, poll, phoneNumber);
            }
        }

        /// <summary>
        /// Note: This is still in use only on InterviewerPollListViewModel. It should be removed as soon as the design
        /// for that view 
        /// </summary>
        /// <param name="viewModelBase"></param>
        /// <param name="poll"></param>
        /// <param name="phoneNumber"></param>
        [Obsolete("Use DownloadSurvey(PageBase pageBase, long pollId, long pollVersion, Action<QuavivioSurveyContext> success)")]
        private async Task OpenDownloadSurveyDialog(ViewModelBase viewModelBase, Poll poll, string phoneNumber)
        {
            viewModelBase.IsBusy = true; // show the page loading screen
            try
            {
                QuavivioSurveyContext surveyContext = null;

                // Show downloading survey dialog
                var (progressDialog, views) = CreatePollLoadingDialog(viewModelBase.Page, () => viewModelBase.IsBusy = false);

                // Show download progress dialog 
                try
                {
                    ThreadHelper.RunOnUiThread(() =>
                    {
                        viewModelBase.Page.ShowCustomAlert(views);
                    });

                    // The true flag and the progress adapter are passed to the cache exactly as
                    // LoadInterviewAsync's lookup passes true; progress updates reach the dialog
                    // through the adapter.
                    surveyContext = await _surveyCacher.DownloadAndSaveSurveyContextAsync(poll.PollId, poll.PollVersion, true, new ProgressDisplaySync(progressDialog));
                }
                catch (Exception e)
                {
                    Log.Error("Issue with displaying the progress bar", e);
                }

                if (surveyContext == null)
                {
                    ThreadHelper.RunOnUiThread(() =>
                    {
                        // this sucks, it sets it up twice to the correct settings. Why mess with it. This can all be consolidated
                        ((Button)progressDialog.Nav).BackgroundColor = AppResourceConstants.ButtonProceedColor;
                        ((Button)progressDialog.Nav).Command = new Command(() => { viewModelBase.Page.HideAlert(); });
                        progressDialog.ShowNetworkError = true;
                    });
                }
                else
                {
                    ThreadHelper.RunOnUiThread(() =>
                    {
                        // this sucks, it sets it up twice to the correct settings. Why mess with it. This can all be consolidated
                        if (progressDialog.Nav is Button NavButton)
                        {
                            NavButton.BackgroundColor = AppResourceConstants.ButtonProceedColor;
                            NavButton.Command = new Command(() =>
                            {
                                LoadInterviewPage(viewModelBase, surveyContext, poll, phoneNumber);

                            });
                        }
                        else
                        {
                            // bad news, overrite buttons exists somewhere, forcing it
                            Log.Error("Unable to locate OK button, going into the surveyContext page as a fallback");
                            LoadInterviewPage(viewModelBase, surveyContext, poll, phoneNumber);
                        }

                    });
                }
            }
            finally
            {
                // Runs on success as well as failure, so the page's loading screen is removed
                // while the progress dialog stays up waiting for OK.
                if (viewModelBase.IsBusy)
                {
                    ThreadHelper.RunOnUiThread(() => viewModelBase.IsBusy = false); // hide the page loading screen
                }
            }
        }

        /// <summary>
        /// Note: This is still in use only on InterviewerPollListViewModel. It should be removed as soon as the design
        /// for that view 
        /// </summary>
        /// <param name="viewModelBase"></param>
        /// <param name="pollDisplay"></param>
        private async Task LoadSampleAndStartSurvey(ViewModelBase viewModelBase, Poll poll, PollDisplay pollDisplay = null, int attempt = 0)
        {
            Log.Developer($"{nameof(LoadSampleAndStartSurvey)} attempt {attempt + 1}...");
            if (ThreadHelper.OnUiThread)
            {
                Log.Critical($"{nameof(LoadSampleAndStartSurvey)} is running on the UI thread and should not", new Exception("Should not be on UI Thread"));
            }

            // Shows the loading screen first; the finally block below clears it again on every
            // path, including the early returns.
            ThreadHelper.RunOnUiThread(() => { viewModelBase.IsBusy = true; }); // show the page loading screen

            // Both conditions must hold. A depleted sample with internet still goes on to peek,
            // and an offline device with sample left goes on as well.
            if ((_sampleService.IsLocalSampleDepleted(poll.PollId) == true) && _networkService.HasInternet == false)
            {
                // if the local sample is depleted and we HAVE NO internet then we need to let the user go online to 
                //   call into thes API to refresh the sample
                if (pollDisplay != null)
                {
                    pollDisplay.SampleState = SampleState.Depleted;
                }

                var title = Translate.GetTranslation("survey.sample_depleted_title", "Sample depleted");
                var refreshNow = Translate.GetTranslation("survey.sample_refresh_now", "Refresh Now");
                var message = Translate.GetTranslation("survey.sample_depleted_offline_message", "Please go online so that the app fetches more sample for you to make more calls.");
                // Example: the first call has attempt 0 and shows the plain message. After
                // pressing Refresh Now the call runs with attempt 1, so if the device is still
                // offline the message gains a bordered no-network note.
                if (attempt > 0)
                {
                    message += "\n<br/><div style='border-radius:20px; border: 1px solid gray; font-color:red'>"
                        + QuickTranslate.DialogNetworkErrorNoNetwork
                        + "</div>";
                }
                ThreadHelper.RunOnUiThread(() =>
                {
                    viewModelBase.IsBusy = false;
                    Alerts.ShowAcceptDenyWarnDialog(viewModelBase.Page, title,
                        message,
                        refreshNow, QuickTranslate.DialogCancel,
                        () => { ThreadHelper.RunOffUiThread(async () => await LoadSampleAndStartSurvey(viewModelBase, poll, pollDisplay, ++attempt)); }
                    );
                });
                return;
            }

            try
            {
                // A null result is split by the service's last network exception: with a message
                // it is treated as a network failure that can be retried, and without one as a
                // genuinely empty sample.
                var sampleAccount = await _sampleService.PeekAtGeoPollSampleAsync(poll.PollId);

                if (sampleAccount == null)
                {
                    if (_sampleService.LastNetworkEx?.Message != null)
                    {
                        ThreadHelper.RunOnUiThread(() =>
                        {
                            Alerts.ShowAcceptDenyErrorDialog(viewModelBase.Page,
                            _sampleService.LastNetworkEx.Message + "\r\n\r\n" + QuickTranslate.CommonNetworkError,
                              QuickTranslate.DialogNetworkErrorGeneric,
                              QuickTranslate.DialogRetry, QuickTranslate.DialogCancel,
                              () => { ThreadHelper.RunOffUiThread(async () => await LoadSampleAndStartSurvey(viewModelBase, poll, pollDisplay, ++attempt)); });
                        });
                        return;
                    }

                    if (pollDisplay != null)
                    {
                        pollDisplay.SampleState = SampleState.Depleted;
                        pollDisplay.IsSampleAvailable = false;
                    }

                    var title = Translate.GetTranslation("survey.sample_no_sample_title", "No sample available");
                    var message = Translate.GetTranslation("survey.sample_depleted_message", "Please contact your Manager or Supervisor to let them know that there is no sample available.");
                    ThreadHelper.RunOnUiThread(() =>
                    {
                        viewModelBase.IsBusy = false;
                        Alerts.ShowConfirmWarnDialog(viewModelBase.Page,
                            title,
                            message,
                            QuickTranslate.DialogOk);
                    });

                    return;
                }

                // Marks the display as having sample before loading. No phone number is passed, so
                // LoadAndStartSurvey starts the interview without one.
                if (pollDisplay != null)
                {
                    pollDisplay.SampleState = SampleState.Available;
                    pollDisplay.IsSampleAvailable = true;
                }

                await LoadAndStartSurvey(viewModelBase, poll, null);
            }
            catch (Exception e)
            {
                // The same network-exception check as for a null sample, so a throw caused by the
                // network also offers a retry.
                if (_sampleService.LastNetworkEx?.Message != null)
                {
                    ThreadHelper.RunOnUiThread(() =>
                    {
                        Alerts.ShowAcceptDenyErrorDialog(viewModelBase.Page,
                            _sampleService.LastNetworkEx.Message + "\r\n\r\n" + QuickTranslate.CommonNetworkError,
                            QuickTranslate.DialogNetworkErrorGeneric,
                            QuickTranslate.DialogRetry, QuickTranslate.DialogCancel,
                            () => { ThreadHelper.RunOffUiThread(async () => await LoadSampleAndStartSurvey(viewModelBase, poll, pollDisplay, ++attempt)); });
                    });

                    return;
                }

                // A display already marked as having no sample, for example from an earlier null
                // peek, turns the exception into the no-sample dialog instead of a retry.
                if (pollDisplay?.IsSampleAvailable == false)
                {
                    var title = Translate.GetTranslation("survey.sample_no_sample_title", "No sample available");
                    var message = Translate.GetTranslation("survey.sample_depleted_message", "Please contact your Manager or Supervisor to let them know that there is no sample available.");

                    ThreadHelper.RunOnUiThread(() =>
                    {
                        viewModelBase.IsBusy = false;
                        Alerts.ShowConfirmWarnDialog(viewModelBase.Page,
                            title,
                            message,
                            QuickTranslate.DialogOk);
                    });
                    return;
                }

                Log.Error($"SampleService: Exeption why trying to load and start a new sample", e);
                ThreadHelper.RunOnUiThread(() =>
                {
                    Alerts.ShowAcceptDenyErrorDialog(viewModelBase.Page,
                        QuickTranslate.CommonNetworkError, QuickTranslate.DialogNetworkErrorGeneric,
                        QuickTranslate.DialogRetry, QuickTranslate.DialogCancel,
                        () => { ThreadHelper.RunOffUiThread(async () => await LoadSampleAndStartSurvey(viewModelBase, poll, pollDisplay, ++attempt)); });
                });
            }
            finally
            {
                // Posted after any dialog queued above, so IsBusy ends false even when the method
                // returned early or went into LoadAndStartSurvey.
                ThreadHelper.RunOnUiThread(() => viewModelBase.IsBusy = false); // hide the page loading screen
            }
        }

        /// <summary>
        /// This method is being hijacked by PollResumeService.DownloadSurvey(). That class should be removed once the design team has
        /// been able to provide the needed layout
        /// </summary>
        /// <param name="pageBase"></param>
        /// <param name="pollId"></param>
        /// <param name="pollVersion"></param>
        /// <param name="success"></param>
        public void DownloadSurvey(PageBase pageBase, long pollId, long pollVersion, Action<QuavivioSurveyContext> success = null)
        {
            try
            {
                ThreadHelper.RunOnUiThread(() =>
                {
                    // Show downloading survey dialog
                    var pbc = pageBase.BindingContext as PageBaseController;
                    var (progressDialog, views) = CreatePollLoadingDialog(pageBase, () => { if (pbc != null) pbc.IsBusy = false; });

                    // Show download progress dialog 
                    try
                    {
                        pageBase.ShowCustomAlert(views);
                        ThreadHelper.RunOffUiThread(async () =>
                        {
                            // The download reports progress into the dialog created above through
                            // the adapter, while the UI thread stays free to draw it.
                            var surveyContext = await _surveyCacher.DownloadAndSaveSurveyContextAsync(pollId, (int)pollVersion, true, new ProgressDisplaySync(progressDialog));

                            if (surveyContext != null)
                            {
                                ThreadHelper.RunOnUiThread(() =>
                                {
                                    // this sucks, it sets it up twice to the correct settings. Why mess with it. This can all be consolidated
                                    if (progressDialog.Nav is Button NavButton)
                                    {
                                        NavButton.BackgroundColor = AppResourceConstants.ButtonProceedColor;
                                        NavButton.Command = new Command(() =>
                                        {
                                            pageBase.HideAlert();

                                            if (success != null)
                                            {
                                                success(surveyContext);
                                            }
                                        });
                                    }
                                });
                            }
                            else
                            {
                                ThreadHelper.RunOnUiThread(() =>
                                {
                                    Alerts.ShowConfirmErrorDialog(
                                        pageBase,
                                        QuickTranslate.DialogError,
                                        Translate.GetTranslation("survey.survey_not_downloaded", "Survey not fully downloaded"),
                                        QuickTranslate.DialogOk);
                                });
                            }
                        });
                    }
                    catch (Exception e)
                    {
                        // Logs exceptions thrown while showing the dialog or scheduling the
                        // download.
                        Log.Error("Issue with displaying the progress bar", e);
                    }
                });
            }
            catch (Exception e)
            {
                Log.Error("Issue with displaying the progress bar", e);
            }
        }
    }
}
