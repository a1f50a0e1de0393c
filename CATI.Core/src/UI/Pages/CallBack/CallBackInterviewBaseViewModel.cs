/*
 * Resumes an interview from a selected call-back record, and holds that record, its survey
 * context, the interviewee data and the list of pending records as bindable properties.
 * ResumeNewRespondent first makes sure the record's poll is cached, downloading it and retrying if
 * needed, then hands the properties to the interview process. After a successful resume the record
 * is deleted from storage and from the list, the call-back count is refreshed and the poll state
 * is queued for sync, all off the UI thread. Record, SurveyContext and IntervieweeData must be set
 * before resuming, because the resume path reads them directly.
 */
using CATI.Core.Models;
using CATI.Core.Services;
using CATI.Core.Storage;
using CATI.Core.UI.Components;
using CATI.Core.UI.Pages.Shared;
using GarmeRia.Core;
using GarmeRia.Core.Extensions;
using GarmeRia.Device.Extensions;
using GarmeRia.Device.Services;
using GarmeRia.Quavivio.GpProcessor.Common.Client;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Translator;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CATI.Core.UI.Pages.CallBack
{
    public class CallBackInterviewBaseViewModel : CatiBodyViewModelBase
    {

        private readonly SurveySyncController _surveySyncController;
        private readonly SurveyCacher _surveyCacher;
        private readonly InterviewProcess _interviewProcess;
        /// <summary>
        /// Holds the service passed in as callBackService; RemoveCurrentRecordAsync uses it to
        /// delete records from storage.
        /// </summary>
        private readonly ReConnectService _reConnectRecord;
        private readonly InterviewerAppService _interviewerAppService;

        private QuavivioSurveyContext _surveyContext;

        private ReConnectRecord _record;

        private IntervieweeData _intervieweeData;

        private IList<ReConnectRecord> _reConnectRecords;

        public CallBackInterviewBaseViewModel(Info info, IMessagingService msgService, EnumeratorService enumeratorService, NetworkService networkService, SurveySyncController surveySyncController, SurveyCacher surveyCacher, InterviewProcess interviewProcess, ReConnectService callBackService, InterviewerAppService interviewerAppService) : base(info, msgService, enumeratorService, networkService, surveySyncController)
        {
            // Each service kept here is null-checked, so a missing one fails at construction
            // rather than partway through a resume.
            _surveySyncController = surveySyncController ?? throw new ArgumentNullException(nameof(surveySyncController));
            _surveyCacher = surveyCacher ?? throw new ArgumentNullException(nameof(surveyCacher));
            _interviewProcess = interviewProcess ?? throw new ArgumentNullException(nameof(interviewProcess));
            _reConnectRecord = callBackService ?? throw new ArgumentNullException(nameof(callBackService));
            _interviewerAppService = interviewerAppService ?? throw new ArgumentNullException(nameof(interviewerAppService));
        }

        public QuavivioSurveyContext SurveyContext
        {
            get => _surveyContext;
            set => SetProperty(ref _surveyContext, value);
        }

        public ReConnectRecord Record
        {
            get => _record;
            set => SetProperty(ref _record, value);
        }

        public IntervieweeData IntervieweeData
        {
            get => _intervieweeData;
            set => SetProperty(ref _intervieweeData, value);
        }

        public IList<ReConnectRecord> ReConnectRecords
        {
            get => _reConnectRecords;
            set => SetProperty(ref _reConnectRecords, value);
        }

        public ReContact ReContactRecord { get; set; }

        public void ResumeNewRespondent()
        {
            long pollId = Record.PollId;
            long pollVersion = Record.PollVersion;
            // The cache lookup takes the version as int, so the long version is cast. If this poll
            // version is not cached, it is downloaded, and on success the callback calls this
            // method again, which then takes the cached branch.
            if (!_surveyCacher.IsPollContextDownloaded(Record.PollId, (int)Record.PollVersion))
            {
                _interviewProcess.DownloadSurvey(Page, pollId, pollVersion,
                (context) =>
                {
                    // The downloaded context is only tested for null; the retry still resumes with
                    // the SurveyContext property.
                    if (context != null)
                    {
                        ResumeNewRespondent();
                    }
                    else
                    {
                        // The error dialog is shown through the UI thread helper because the
                        // download callback is not known to run on it.
                        ThreadHelper.RunOnUiThread(() =>
                        {
                            Alerts.ShowConfirmErrorDialog(Page, QuickTranslate.DialogError, Translate.GetTranslation("survey.survey_not_downloaded", "Survey not fully downloaded"), QuickTranslate.DialogOk);
                        });
                    }
                });
            }
            else
            {
                // When a resume is already busy, the call does nothing, which stops repeated taps
                // from starting parallel resumes.
                if (!IsBusy)
                {
                    ThreadHelper.RunOnUiThread(async () =>
                    {
                        IsBusy = true;

                        try
                        {
                            // Only a successful resume removes the record; on false the record
                            // stays in storage and in the list, so it can be tried again.
                            if (await _interviewProcess.ResumeInterviewAsync(this, SurveyContext, IntervieweeData, Record, false))
                            {
                                // Cleanup and sync run off the UI thread so storage and count
                                // updates don't block the interview screen.
                                ThreadHelper.RunOffUiThread(async () =>
                                {
                                    await RemoveCurrentRecordAsync(false);
                                    _surveySyncController.QueueUpdate(SurveyContext.UserPollState);
                                });
                                return;
                            }
                        }
                        finally
                        {
                            // IsBusy is reset whether the resume succeeds, returns false or
                            // throws; the early return above also passes through here.
                            IsBusy = false;
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Deletes Record from storage, then removes it from ReConnectRecords if that list is set,
        /// then awaits a refresh of the call-back count. continuingSurvey only decides whether an
        /// extra log line is written.
        /// </summary>
        public async Task RemoveCurrentRecordAsync(bool continuingSurvey)
        {
            _reConnectRecord.Delete(Record);
            ReConnectRecords?.Remove(Record);
            await _interviewerAppService.UpdateCallBackCountAsync();

            if (continuingSurvey == false)
            {
                Log.Info("We probably need something to log that a survey is not being continued");
            }
        }
    }
}
