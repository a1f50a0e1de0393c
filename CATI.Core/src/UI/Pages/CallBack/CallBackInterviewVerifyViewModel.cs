/*
 * Backs the screen where an interviewer confirms that a call-back contact is the same person as
 * before. When the screen appears it checks that its inputs were supplied, then builds an HTML
 * prompt off the UI thread from the earlier call-back demographic answers. ContinueCommand resumes
 * the existing interview. It downloads the poll first if it is not cached, adds a resume activity
 * to the last re-contact, and removes the record once the resume succeeds. NoMatchCommand asks
 * whether the person will still take part: accepting calls ResumeNewRespondent, while refusing
 * saves the refused state, queues sync and backup, and picks the next list page. IsBusy is shared
 * by these paths to keep them from overlapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using CATI.Core.Models;
using CATI.Core.Services;
using CATI.Core.UI.Components;
using CATI.Core.UI.Pages.Shared;
using GarmeRia.Core;
using GarmeRia.Device.Extensions;
using GarmeRia.Device.Services;
using GarmeRia.Quavivio.GpProcessor.Common.Client;
using GarmeRia.Quavivio.GpProcessor.Impl;
using GarmeRia.InversionOfControl.Common;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Package.Survey.Extensions;
using GarmeRia.Package.Survey.Models;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Translator;
using GarmeRia.UI.PagesWithSubviews.Services;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.CallBack
{
    /// <summary>
    /// SurveyContext, Record, IntervieweeData, ReConnectRecords, ReContactRecord, IsBusy, Page and
    /// PageController are not declared here and come from the base view model.
    /// </summary>
    public class CallBackInterviewVerifyViewModel : CallBackInterviewBaseViewModel
    {
        private readonly IViewFactory _viewFactory;
        private readonly ReConnectService _reConnectService;
        private readonly SurveySyncController _surveySyncController;
        private readonly SurveyCacher _surveyCacher;
        private readonly SurveyProcessor _surveyProcessor;
        private readonly InterviewProcess _interviewProcess;

        /// <summary>
        /// The same service instances go to the base constructor first, and each is then
        /// null-checked here. A null argument throws ArgumentNullException naming that parameter.
        /// </summary>
        public CallBackInterviewVerifyViewModel(Info info, IMessagingService msgService, EnumeratorService enumeratorService, NetworkService networkService, SurveySyncController surveySyncController, SurveyCacher surveyCacher, SurveyProcessor surveyProcessor, InterviewProcess interviewProcess, ReConnectService callBackService, InterviewerAppService interviewerAppService,
            IViewFactory viewFactory)
            : base(info, msgService, enumeratorService, networkService, surveySyncController, surveyCacher, interviewProcess, callBackService, interviewerAppService)
        {
            _surveySyncController = surveySyncController ?? throw new ArgumentNullException(nameof(surveySyncController));
            _surveyCacher = surveyCacher ?? throw new ArgumentNullException(nameof(surveyCacher));
            _surveyProcessor = surveyProcessor ?? throw new ArgumentNullException(nameof(surveyProcessor));
            _interviewProcess = interviewProcess ?? throw new ArgumentNullException(nameof(interviewProcess));
            _reConnectService = callBackService ?? throw new ArgumentNullException(nameof(callBackService));
            _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));

            // Both commands take no parameter and only forward to the private handlers below.
            ContinueCommand = new Command(() =>
            {
                ResumeExistingSurvey();
            });

            NoMatchCommand = new Command(() =>
            {
                NoMatchAction();
            });
        }

        public ICommand ContinueCommand { get; }

        public ICommand NoMatchCommand { get; }

        public IList<QualityCheckPollInfo> QualityCheckPolls { get; set; }

        /// <summary>
        /// True only when the poll's TaskType equals "CAPI" exactly, using the default
        /// case-sensitive string comparison. It is false when Poll is null.
        /// </summary>
        public bool Appointment => "CAPI".Equals(Poll?.TaskType);

        /// <summary>
        /// Starts as true and is set to false only when loading finds no call-back demographic
        /// responses.
        /// </summary>
        private bool _hasVerificationsQuestions = true;

        private Poll _poll;


        /// <summary>
        /// Appointment is computed from Poll, so its change is raised here as well, but only when
        /// SetProperty reports that the value really changed.
        /// </summary>
        public Poll Poll
        {
            get => _poll;
            set
            {
                if (SetProperty(ref _poll, value))
                {
                    NotifyWatchers(nameof(Appointment));
                }
            }
        }

        public bool HasVerificationsQuestions
        {
            get => _hasVerificationsQuestions;
            set => SetProperty(ref _hasVerificationsQuestions, value);
        }

        /// <summary>
        /// Read through Record on each access. No change notification is raised for it in this
        /// class.
        /// </summary>
        public string Notes => Record?.Notes;

        private string _promptHtml;

        public string PromptHtml
        {
            get => _promptHtml;
            set => SetProperty(ref _promptHtml, value);
        }

        private string _demographicsHtml;

        public string DemographicsHtml
        {
            get => _demographicsHtml;
            set => SetProperty(ref _demographicsHtml, value);
        }

        private CallBackSettings _callBackSettings;

        public CallBackSettings CallBackSettings
        {
            get => _callBackSettings;
            set => SetProperty(ref _callBackSettings, value);
        }

        /// <summary>
        /// All four inputs must be set before the page appears, or an exception is thrown after the
        /// base handler has run.
        /// </summary>
        public override void OnAppearing()
        {
            base.OnAppearing();

            if (SurveyContext == null)
            {
                throw new ArgumentNullException("SurveyContext must be supplied to this view");
            }

            if (Poll == null)
            {
                throw new ArgumentNullException("Poll must be supplied to this view");
            }

            if (Record == null)
            {
                throw new ArgumentNullException("Record must be supplied to this view");
            }

            if (IntervieweeData == null)
            {
                throw new ArgumentNullException("IntervieweeData must be supplied to this view");
            }

            // If a load or resume is already running, no new load starts. The load is told to
            // clear IsBusy itself when it finishes.
            if (!IsBusy)
            {
                IsBusy = true;

                ThreadHelper.RunOffUiThread(() =>
                {
                    LoadUserSurveyContext(hideLoadingWhenDone: true);
                });
            }
        }

        /// <summary>
        /// With hideLoadingWhenDone false, the caller keeps ownership of IsBusy and no error alert
        /// is shown on failure.
        /// </summary>
        private void LoadUserSurveyContext(bool hideLoadingWhenDone)
        {
            try
            {
                CallBackSettings callBackSettings = SurveyContext.GetCallBackSettings();
                string lang = Record.ClientLanguage;

                StringBuilder promptHtml = new StringBuilder();

                // Null when the poll state or its active responses are null. Otherwise it holds
                // only the call-back demographic responses, ordered oldest update first.
                IEnumerable<ContextUserResponse> verificationResponses =
                    SurveyContext.UserPollState?.ActiveResponses?.Where(r => r.IsCallBackDemographic).OrderBy(cb => cb.UpdatedDate);

                // A null sequence gives a null count, null > 0 is false, and false != true is
                // true. So both a null and an empty sequence take the "no questions" branch.
                if (verificationResponses?.Count() > 0 != true)
                {
                    HasVerificationsQuestions = false;
                    promptHtml.Append(Translate.GetTranslation("callback.call_back_no_questions", "There are no questions present to verify the current user."));
                }
                else
                {
                    HasVerificationsQuestions = true;

                    // A record with no client language falls back to the poll's default language,
                    // which may itself be null.
                    if (string.IsNullOrEmpty(lang))
                    {
                        lang = SurveyContext?.Poll?.DefaultLanguage;
                    }

                    // A configured confirmation text for the record language, or the poll default
                    // when the record has none, replaces the generic prompt. If the lang lookup
                    // gives null, or there are no resources, the generic prompt below is used.
                    if (lang != null && callBackSettings?.verificationResource?.ContainsKey(lang) == true)
                    {
                        promptHtml.Append(callBackSettings.verificationResource[lang]?.confirmationText);
                    }

                    // A confirmation text that is empty or null appends nothing, so the length
                    // stays 0 and the generic prompt is used.
                    if (promptHtml.Length == 0)
                    {
                        promptHtml.Append(Translate.GetTranslation("callback.call_back_answer_questions", showMissingHighlight: false, format: "Can you reply to the below questions so that I can confirm that I am speaking to the same person and we can continue?"));
                    }

                    // With a prompt P and two responses, the result is P<br /><br /><b>Q1</b><br
                    // />A1<br /><br /><b>Q2</b><br />A2. The double break is added only when
                    // something already precedes it.
                    foreach (ContextUserResponse verificationResponse in verificationResponses)
                    {
                        if (promptHtml.Length > 0)
                        {
                            promptHtml.Append("<br /><br />");
                        }

                        promptHtml.Append($"<b>{verificationResponse.QuestionText}</b>");
                        promptHtml.Append("<br />");
                        promptHtml.Append(verificationResponse.AnswerText);
                    }
                }

                // The bound properties and IsBusy are set on the UI thread because this method
                // runs off it.
                ThreadHelper.RunOnUiThread(() =>
                {
                    CallBackSettings = callBackSettings;
                    PromptHtml = promptHtml.ToString();

                    if (hideLoadingWhenDone)
                    {
                        IsBusy = false;
                    }
                });
            }
            catch (Exception e)
            {
                // Any failure while building the prompt is logged. The alert is shown and IsBusy
                // cleared only when this call owns the busy state.
                Log.Error("Loading getting Callback SurveyContext", e);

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
        /// Rebuilds the intro view with the same polls, records, context and interviewee data, so
        /// the earlier step opens with this state. It then loads that view into the page body and
        /// returns true.
        /// </summary>
        public override bool OnBackButton()
        {
            View view = _viewFactory.GetView<CallBackInterviewIntroViewModel>(vm =>
            {
                vm.QualityCheckPolls = QualityCheckPolls;
                vm.ReConnectRecords = ReConnectRecords;
                vm.SurveyContext = SurveyContext;
                vm.Poll = Poll;
                vm.Record = Record;
                vm.ReContactRecord = ReContactRecord;
                vm.IntervieweeData = IntervieweeData;
            });

            PageController.LoadBody(view);
            return true;
        }

        /// <summary>
        /// The poll version is cast to int for the cache check but passed as a long to the
        /// download.
        /// </summary>
        private void ResumeExistingSurvey()
        {
            long pollId = Record.PollId;
            long pollVersion = Record.PollVersion;

            // After a download that returns a survey context, the method calls itself to run the
            // cache check again. A null result shows a "not downloaded" dialog on the UI thread.
            // This check comes before the IsBusy guard, so a download can start while the page is
            // busy.
            if (!_surveyCacher.IsPollContextDownloaded(pollId, (int)pollVersion))
            {
                _interviewProcess.DownloadSurvey(Page, pollId, pollVersion, sc =>
                {
                    if (sc != null)
                    {
                        ResumeExistingSurvey();
                        return;
                    }

                    ThreadHelper.RunOnUiThread(() =>
                    {
                        Alerts.ShowConfirmErrorDialog(Page,
                            QuickTranslate.DialogError,
                            Translate.GetTranslation("survey.survey_not_downloaded", format: "Survey not fully downloaded"),
                            QuickTranslate.DialogOk);
                    });
                });

                return;
            }

            if (IsBusy)
            {
                return;
            }

            // IsBusy is set on the UI thread before the work moves to a background thread.
            ThreadHelper.RunOnUiThread(async () =>
            {
                IsBusy = true;

                ThreadHelper.RunOffUiThread(async () =>
                {
                    // Set only once the UI-thread resume has been queued, which then clears
                    // IsBusy. If an exception escapes before that point, the finally block clears
                    // IsBusy instead.
                    bool resumeQueued = false;
                    try
                    {
                        // Attempt to see if recovery service has an entry to add here.
                        if (SurveyContext.UserPollState?.ReContacts == null &&
                            CatiApp.Current is CatiApp catiApp &&
                            catiApp.Ioc?.TryGet(typeof(RecoveryService)) is RecoveryService recoveryService)
                        {
                            // Recovery runs only when the poll state has no re-contact list and a
                            // RecoveryService can be resolved from the app container. A null
                            // result leaves the list unset.
                            List<ReContact> recovered = await recoveryService.RecoverReContactEntriesAsync(SurveyContext.UserPollState?.Id);
                            if (recovered != null)
                            {
                                SurveyContext.UserPollState.ReContacts = recovered;
                            }
                        }

                        // The last entry in the list is taken as the active re-contact. A missing
                        // or empty list is only logged, and the resume still goes ahead.
                        ReContact lastActiveReContact = SurveyContext.UserPollState?.ReContacts?.LastOrDefault();
                        if (lastActiveReContact == null)
                        {
                            // This shouldnt be possible
                            Log.Error($"{SurveyContext.UserPollState.Id} does not have any ReContacts. This should not be possible for a Call Back flow");
                        }
                        else
                        {
                            // Add the last resume date
                            if (lastActiveReContact.Activities == null)
                            {
                                lastActiveReContact.Activities = new List<ReContactActivity>();
                            }

                            // The activity stores the UTC resume time with no user response linked
                            // yet.
                            lastActiveReContact.Activities.Add(new ReContactActivity
                            {
                                ResumeDateTimeUtc = DateTime.UtcNow,
                                UserResponseId = null,
                            });
                        }

                        // The interview is resumed on the UI thread as an existing respondent. The
                        // record is removed in the background only when the resume returns true.
                        // IsBusy is cleared in either case once the resume returns.
                        ThreadHelper.RunOnUiThread(async () =>
                        {
                            bool success =
                                await _interviewProcess.ResumeInterviewAsync(this, SurveyContext, IntervieweeData, Record,
                                    newRespondent: false);

                            if (success)
                            {
                                ThreadHelper.RunOffUiThread(async () =>
                                {
                                    await RemoveCurrentRecordAsync(false);
                                });
                            }

                            IsBusy = false;
                        });
                        resumeQueued = true;
                    }
                    finally
                    {
                        if (!resumeQueued)
                        {
                            ThreadHelper.RunOnUiThread(() =>
                            {
                                IsBusy = false;
                            });
                        }
                    }
                });
            });

        }

        /// <summary>
        /// Does nothing when busy. If RefuseResumeInterview returns false, nothing is removed,
        /// saved or navigated. IsBusy is cleared in the finally block before any navigation, so an
        /// exception also releases the page.
        /// </summary>
        private async Task DeclinedInterviewAsync()
        {
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;
            View view = null;

            try
            {
                if (_interviewProcess.RefuseResumeInterview(SurveyContext, Record))
                {
                    await RemoveCurrentRecordAsync(false);

                    // The context is copied to a local so that the background save and the queued
                    // sync use the instance current at this point.
                    var surveyContext = SurveyContext;

                    ThreadHelper.RunOffUiThread(async () =>
                    {
                        // The save is awaited before the update and the full backup are queued, in
                        // that order.
                        await _surveyProcessor.SaveSurveyStateAsync(surveyContext);
                        _surveySyncController.QueueUpdate(surveyContext.UserPollState);
                        _surveySyncController.QueueFullBackup(surveyContext.UserPollState);
                    });

                    view = await CalculateBackViewAfterDelete();
                }
            }
            finally
            {
                IsBusy = false;
            }

            if (view != null)
            {
                PageController.LoadBody(view);
            }
        }

        /// <summary>
        /// Accepting the dialog calls ResumeNewRespondent, and refusing runs
        /// DeclinedInterviewAsync. The last argument is passed as null.
        /// </summary>
        private void NoMatchAction()
        {
            // Need to call this from a UI thread.
            Alerts.ShowAcceptDenyWarnDialog
            (
                Page,
                Translate.GetTranslation("callback.responses_do_not_match", "Responses do not match"),
                Translate.GetTranslation("callback.responses_do_not_match_html", "The responses do not match what we have from the previous interview." +
                    "<br /><br />Ask if they would like to still take part of this survey."),
                Translate.GetTranslation("dialog.continue", format: "Continue"),
                Translate.GetTranslation("survey.call_dispo_refusal", format: "Refusal"),
                () =>
                {
                    ResumeNewRespondent();
                },
                async () =>
                {
                    await DeclinedInterviewAsync();
                },
                null
            );
        }

        /// <summary>
        /// Picks where to go after the record is removed, trying each option in order. If
        /// ReConnectRecords is not empty, a CallBack record goes to the filtered call-back list and
        /// a ReConnect record goes to the reconnect list. Otherwise a CallBack record goes to the
        /// grouped view when the service still has call-back interviews for the poll. The final
        /// fallback is the polls list.
        /// </summary>
        private async Task<View> CalculateBackViewAfterDelete()
        {
            View view = null;

            if (view == null && ReConnectRecords.Count > 0)
            {
                if (Record.ReContactType == EReContactType.CallBack)
                {
                    view = _viewFactory.GetView<CallBacksInterviewsFilteredViewModel>(vm =>
                    {
                        vm.ReConnectRecords = ReConnectRecords;
                        vm.QualityCheckPolls = QualityCheckPolls;
                        vm.Poll = Poll;
                    });
                }
                else if (Record.ReContactType == EReContactType.ReConnect)
                {
                    view = _viewFactory.GetView<ReconnectInterviewsListViewModel>(vm =>
                    {
                        vm.ReConnectRecords = ReConnectRecords;
                        vm.QualityCheckPolls = QualityCheckPolls;
                        vm.Poll = Poll;
                    });
                }
            }

            if (view == null && Record.ReContactType == EReContactType.CallBack)
            {
                // A null list from the service counts as zero. So for a CallBack record with no
                // remaining ReConnectRecords, three returned interviews give the grouped view,
                // while null or an empty list gives the polls view.
                if (((await _reConnectService.GetCallbackInterviewsAsync(Poll.PollId))?.Count ?? 0) > 0)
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
                // Other re-contact types with no ReConnectRecords left also end here, carrying
                // only the quality-check polls.
                view = _viewFactory.GetView<CallBacksPollsViewModel>(vm =>
                {
                    vm.QualityCheckPolls = QualityCheckPolls;
                });
            }

            return view;
        }
    }
}
