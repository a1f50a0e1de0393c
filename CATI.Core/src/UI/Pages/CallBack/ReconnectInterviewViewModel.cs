/*
 * View model for resuming a single reconnect interview. OnAppearing loads the survey context, poll
 * and note history off the UI thread, then publishes them on the UI thread or shows an error and
 * returns to the list. ResumeCommand runs ResumeSurveyAction, which downloads the survey if it is
 * absent and retries, recovers missing recontact entries, stamps a resume activity on the last
 * entry, then either opens the intro view or resumes the interview and removes the record.
 * OnBackButton and LoadIntroView hand the shared lists, poll and record on to the next view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CATI.Core.Models;
using CATI.Core.Services;
using CATI.Core.UI.Pages.Shared;
using GarmeRia.AudioRecording.Services;
using GarmeRia.Core;
using GarmeRia.Device.Extensions;
using GarmeRia.Device.Services;
using GarmeRia.Quavivio.GpProcessor.Common.Client;
using GarmeRia.Package.Survey.Models;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Translator;
using GarmeRia.UI.PagesWithSubviews.Services;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.CallBack
{
    public class ReconnectInterviewViewModel : CallBackInterviewBaseViewModel
    {
        private readonly IViewFactory _viewFactory;
        private readonly IDeviceService _deviceService;
        private readonly IAccessibilityServicePermissions _audioRecordingPermissions;
        /// <summary>
        /// Also handed to the base class. It is used here to fetch the survey context and to delete
        /// the finished record.
        /// </summary>
        private readonly ReConnectService _callBackService;
        private readonly InterviewerPollManager _interviewPollManager;
        private readonly InterviewerAppService _interviewerAppService;
        private readonly InterviewProcess _interviewProcess;
        private readonly SurveyCacher _surveyCacher;

        public ICommand ResumeCommand { get; }
        private IEnumerable<DateNoteViewModel> _allNotes;
        private ReContact _reContactRecord;
        private Poll _poll;
        private string _prompt;

        public ReconnectInterviewViewModel(Info info, GarmeRia.Messaging.Common.Services.IMessagingService msgService,
            EnumeratorService enumeratorService, NetworkService networkService,
             SurveySyncController surveySyncController, InterviewProcess interviewProcess,
            ReConnectService callBackService,
            InterviewerAppService interviewerAppService, IViewFactory viewFactory, IDeviceService deviceService, IAccessibilityServicePermissions audioRecordingPermissions, InterviewerPollManager interviewerPollManager,
            SurveyCacher surveyCacher)
            : base(info, msgService, enumeratorService, networkService,
                  surveySyncController, surveyCacher, interviewProcess, callBackService, interviewerAppService)
        {
            _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
            _deviceService = deviceService ?? throw new ArgumentNullException(nameof(deviceService));
            _audioRecordingPermissions = audioRecordingPermissions ?? throw new ArgumentNullException(nameof(audioRecordingPermissions));
            _callBackService = callBackService ?? throw new ArgumentNullException(nameof(callBackService));
            _interviewerAppService = interviewerAppService ?? throw new ArgumentNullException(nameof(interviewerAppService));
            _interviewPollManager = interviewerPollManager ?? throw new ArgumentNullException(nameof(interviewerPollManager));
            _interviewProcess = interviewProcess ?? throw new ArgumentNullException(nameof(interviewProcess));
            _surveyCacher = surveyCacher ?? throw new ArgumentNullException(nameof(surveyCacher));
            // Commands execute synchronously, but ResumeSurveyAction hands its real work to
            // background threads or download callbacks and returns at once.
            ResumeCommand = new Command(() => { ResumeSurveyAction(); });
        }

        public IEnumerable<DateNoteViewModel> AllNotes
        {
            get => _allNotes;
            set => SetProperty(ref _allNotes, value);
        }

        public ReContact ReContactRecord
        {
            get => _reContactRecord;
            set
            {
                // SetProperty returns true only when the value actually changed, so the two
                // derived date properties are re-announced only then.
                if (SetProperty(ref _reContactRecord, value))
                {
                    NotifyWatchers(nameof(LastContactDateTimeLocal));
                    NotifyWatchers(nameof(RecontactDateTimeLocal));
                }
            }
        }

        /// <summary>
        /// Converts the stored UTC creation time to device local time. It requires ReContactRecord
        /// to be set before it is read.
        /// </summary>
        public DateTime LastContactDateTimeLocal => ReContactRecord.CreatedDateUTC.ToLocalTime();
        /// <summary>
        /// Stays null when no recontact time is stored, because ?. skips the conversion.
        /// </summary>
        public DateTime? RecontactDateTimeLocal => ReContactRecord.ReContactDateTimeUtc?.ToLocalTime();

        public Poll Poll
        {
            get => _poll;
            set => SetProperty(ref _poll, value);
        }

        /// <summary>
        /// Not read in this class apart from being passed on to the list and intro view models, so
        /// the caller must set it to keep it across navigation.
        /// </summary>
        public IList<QualityCheckPollInfo> QualityCheckPolls { get; set; }

        public IEnumerable<ReconnectSurveyViewModel> ReconnectModels { get; set; }

        public string Prompt
        {
            get => _prompt;
            set => SetProperty(ref _prompt, value);
        }

        public override void OnAppearing()
        {
            base.OnAppearing();

            // The spinner is turned on first, on the UI thread, and is cleared on every path
            // below, whether loading succeeds, finds nothing or throws.
            ThreadHelper.RunOnUiThread(() =>
            {
                //Loading the Notes can take some noticeable time, show a spinner while it happens
                //This spins for a surprisingly long time
                IsBusy = true;
            });

            // Run on that lonnggg asynchronous thread
            ThreadHelper.RunOffUiThread(async () =>
            {
                try
                {
                    // The English text is the fallback when no translation exists for the key.
                    string prompt = Translate.GetTranslation("survey.reconnect_prompt", "Verify the address and press the \"Resume Survey\" button below.", null, true);

                    // An already set SurveyContext is reused. Only when it is null is the context
                    // fetched for the current Record.
                    var surveyContext = SurveyContext
                        ?? await _callBackService.GetSurveyContextAsync(Record);

                    var poll = Poll;
                    IEnumerable<DateNoteViewModel> allNotes = null;

                    if (surveyContext != null)
                    {
                        // Like the context, Poll is reused when set; otherwise it is read from the
                        // cache by the context's poll id.
                        poll = Poll
                            ?? await _surveyCacher.GetPollAsync(surveyContext.Poll.Id);

                        // Newest first. Any null link in the chain yields an empty list, so once a
                        // context exists the notes are empty rather than null.
                        IEnumerable<ReContact> reContacts =
                            surveyContext?.UserPollState?.ReContacts
                                ?.OrderByDescending(rc => rc.CreatedDateUTC)
                                ?.ToList()
                                ?? new List<ReContact>();

                        // Select is lazy, so each time the view enumerates AllNotes it builds
                        // fresh DateNoteViewModel instances from the already materialised list.
                        allNotes = reContacts.Select(rc => new DateNoteViewModel
                        {
                            NoteTimeLocal = rc.CreatedDateUTC.ToLocalTime(),
                            Note = rc.Notes
                        });
                    }

                    // *********** MAIN THREAD ***********
                    ThreadHelper.RunOnUiThread(() =>
                    {
                        // If either value is missing, nothing is published and the error alert's
                        // callback returns to the list. Otherwise all four values are set together
                        // on the UI thread.
                        if (surveyContext == null || poll == null)
                        {
                            Log.Error("Unable to load the SurveyContext or CurrentPoll in CallBackInterviewViewModel");
                            Alerts.ShowUnexpectedError(Page, null, () => { OnBackButton(); });
                        }
                        else
                        {
                            Prompt = prompt;
                            SurveyContext = surveyContext;
                            Poll = poll;
                            AllNotes = allNotes;
                        }
                        IsBusy = false;
                    });
                }
                catch (Exception ex)
                {
                    // Covers failures from the awaited fetches, and sends the user back to the
                    // list after the alert.
                    Log.Error("Error while trying to load the old survey context", ex);
                    ThreadHelper.RunOnUiThread(() =>
                    {
                        Alerts.ShowUnexpectedError(Page, null, () => OnBackButton());
                        IsBusy = false;
                    });
                }
            });
            }

        public override bool OnBackButton()
        {

            // Navigation is queued on the UI thread, and the method returns true at once to report
            // the back press as handled.
            ThreadHelper.RunOnUiThread(() =>
            {
                //Go back to the regular list
                var view = _viewFactory.GetView<ReconnectInterviewsListViewModel>((vm) =>
                {
                    vm.ReConnectRecords = ReConnectRecords;
                    vm.ReconnectModels = ReconnectModels;
                    vm.QualityCheckPolls = QualityCheckPolls;
                    vm.Poll = Poll;
                });
                PageController.LoadBody(view);
            });

            return true;
        }

        private void ResumeSurveyAction()
        {
            long pollId = Record.PollId;
            long pollVersion = Record.PollVersion;
            //Ensure that the survey referenced exists locally, if not download it in the background
            if (!_surveyCacher.IsPollContextDownloaded(Record.PollId, (int)Record.PollVersion))
            {
                //If the survey isn't on the device start a blocking download and retry resume
                //This should be a very rare situation.  It can occur when the survey is removed from the device 
                //after the callback was created.  In that case it should reinstall it
                _interviewProcess.DownloadSurvey(Page, pollId, pollVersion, sc =>
                {
                    ResumeSurveyAction();
                });
            }
            else
            {
                ThreadHelper.RunOffUiThread(async () =>
                {
                    //In some cases the user responses were not uploaded so the CallRecontact entries the device has are incomplete
                    //If that happens recover them from the service
                    if (SurveyContext.UserPollState?.ReContacts == null)
                    {
                        var app = Application.Current as CatiApp;
                        if (app != null)
                        {
                            // The service is looked up in the app's container, and a missing app,
                            // container or service simply skips recovery.
                            var recoveryService = (RecoveryService)app.Ioc?.TryGet(typeof(RecoveryService));
                            if (recoveryService != null)
                            {
                                var records = await recoveryService.RecoverReContactEntriesAsync(SurveyContext.UserPollState?.Id);
                                if (records != null)
                                {
                                    SurveyContext.UserPollState.ReContacts = records;
                                }
                            }
                        }
                    }

                    //Update the last CallAttempt entry to reflect resuming
                    var latest = SurveyContext?.UserPollState?.ReContacts?.LastOrDefault();
                    // With no entries the type stays CALL_ATTEMPT, so the flow takes the resume
                    // branch below.
                    var type = EReContactType.CALL_ATTEMPT;
                    if (latest != null)
                    {
                        if (latest.Activities == null)
                        {
                            latest.Activities = new List<ReContactActivity>();
                        }
                        latest.Activities.Add(new ReContactActivity
                        {
                            ResumeDateTimeUtc = DateTime.UtcNow,
                            UserResponseId = null // No longer stored
                        });
                        // The entry's own type decides the branch, so a SCREENER_END entry leads
                        // to the intro view.
                        type = latest.ReContactType;
                    }
                    else
                    {
                        Log.Error($"{SurveyContext.UserPollState.Id} does not have any ReContacts. This should not be possible for a Reconnect flow");
                    }
                    //Dose the user want to continue
                    if (type == EReContactType.SCREENER_END)
                    {
                        // Interviewee data is collected only once and reused if a previous attempt
                        // already filled it.
                        if (IntervieweeData == null)
                        {
                            IntervieweeData = await _interviewProcess.CollectDataAsync(SurveyContext, Poll, Record.CountryCode, Record.DialerInternationalValue);
                        }
                        ThreadHelper.RunOnUiThread(LoadIntroView);
                    }
                    else
                    {

                        // The record is removed only when ResumeInterviewAsync reports true. On
                        // false the record stays in the list.
                        if (await _interviewProcess.ResumeInterviewAsync(this, SurveyContext, null, Record, false))
                        {
                            ThreadHelper.RunOffUiThread(RemoveRecordThenCatiHome);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Removes the record from the shared in-memory list first, then deletes it through the
        /// service, and only then refreshes the stored callback count.
        /// </summary>
        public async Task RemoveCurrentRecordAsync()
        {
            ReConnectRecords?.Remove(Record);
            _callBackService.Delete(Record);
            await _interviewerAppService.UpdateCallBackCountAsync();
        }

        private void LoadIntroView()
        {
            // Every value the intro view needs is copied across, including IntervieweeData
            // gathered during the screener branch.
            var view = _viewFactory.GetView<CallBackInterviewIntroViewModel>((vm) =>
            {
                vm.QualityCheckPolls = QualityCheckPolls;
                vm.ReConnectRecords = ReConnectRecords;
                vm.SurveyContext = SurveyContext;
                vm.Poll = Poll;
                vm.Record = Record;
                vm.IntervieweeData = IntervieweeData;
                vm.ReContactRecord = ReContactRecord;
            });

            PageController.LoadBody(view);
        }

        /// <summary>
        /// Only awaits RemoveCurrentRecordAsync; it does no navigation itself.
        /// </summary>
        private async void RemoveRecordThenCatiHome()
        {
            await RemoveCurrentRecordAsync();
        }
    }
}
