/*
 * Holds the state shared by the callback interview pages and the steps that end a callback. That
 * state is the survey context, the current callback record, the interviewee data and the list of
 * pending callback records. The opening page supplies each value through the view factory's setup
 * callback, and each setter goes through SetProperty. RemoveCurrentRecordAsync deletes the record
 * from the callback service and from the in-memory list, then refreshes the stored count.
 * ResumeNewRespondent runs that removal before handing the same record to the interview process.
 * Record and CallbackRecords must be set before either method runs.
 */
using System;
using CATI.Core.Services;
using GarmeRia.Quavivio.GpProcessor.Common.Client;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Device.Services;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Core;
using CATI.Core.Storage;
using CATI.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;
using GarmeRia.UI.PagesWithSubviews.Services;
using Xamarin.CommunityToolkit.ObjectModel;

namespace CATI.Core.UI.ViewModels
{
    public class CallBackInterviewBaseViewModel : CatiBodyViewModelBase
    {
        private readonly InterviewProcess _interviewProcess;
        private readonly CallBackService _callBackService;
        private readonly InterviewerAppService _interviewerAppService;

        /// <summary>
        /// These backing fields start null and are only filled by the page that creates this view
        /// model.
        /// </summary>
        private QuavivioSurveyContext _quavivioSurveyContext;
        private CallBackRecord _record;
        private IntervieweeData _intervieweeData;
        private IList<CallBackRecord> _callbackRecords;

        public CallBackInterviewBaseViewModel(IMessagingService msgService, EnumeratorService enumeratorService,
            NetworkService networkService, SurveySyncController surveySyncController, InterviewProcess interviewProcess,
            CallBackService callBackService, InterviewerAppService interviewerAppService) : base(msgService, enumeratorService, networkService, surveySyncController)
        {
            // Each service is checked when the object is built, so a missing service fails here
            // rather than on the first button press.
            _interviewProcess = interviewProcess ?? throw new ArgumentNullException(nameof(interviewProcess));
            _callBackService = callBackService ?? throw new ArgumentNullException(nameof(callBackService));
            _interviewerAppService = interviewerAppService ?? throw new ArgumentNullException(nameof(interviewerAppService));
        }

        #region Binding Properties
        /// <summary>
        /// Survey Context
        /// </summary>
        public QuavivioSurveyContext SurveyContext
        {
            get { return _quavivioSurveyContext; }
            set { SetProperty(ref _quavivioSurveyContext, value); }
        }
        /// <summary>
        /// Record to use for this interview Page
        /// </summary>
        public CallBackRecord Record
        {
            get { return _record;}
            set { SetProperty(ref _record, value); }
        }
        /// <summary>
        /// Data obtained for the interviewee
        /// </summary>
        public IntervieweeData IntervieweeData
        {
            get { return _intervieweeData; }
            set { SetProperty(ref _intervieweeData, value); }
        }
        /// <summary>
        /// Callback records to display in Next pages
        /// </summary>
        public IList<CallBackRecord> CallbackRecords
        {
            get { return _callbackRecords; }
            set { SetProperty(ref _callbackRecords, value); }
        }
        #endregion

        #region Methods
        /// <summary>
        /// The IsBusy guard makes a repeated tap a no-op while a run is in progress, so the record
        /// is not deleted twice. The record is removed first and then passed to
        /// ResumeInterviewAsync with a final argument of true. The verify page's resume path passes
        /// false instead.
        /// </summary>
        public async Task ResumeNewRespondent()
        {
            if (!IsBusy)
            {
                try
                {
                    IsBusy = true;
                    // Remove Current Record
                    await RemoveCurrentRecordAsync(false);
                    // Attempt to resume Callback with specified App Loacle
                    await _interviewProcess.ResumeInterviewAsync(this, SurveyContext, IntervieweeData, Record, true);
                }
                finally
                {
                    // Clearing IsBusy in finally means a failed delete or resume still leaves the
                    // page usable. The exception itself still propagates.
                    IsBusy = false;
                }
            }
        }
        /// <summary>
        /// Order matters here. The storage delete comes first, then the removal from the list the
        /// navigation code counts, then the count refresh. continuingSurvey only decides whether
        /// the info line is logged.
        /// </summary>
        public async Task RemoveCurrentRecordAsync(bool continuingSurvey)
        {
            // Remove Current Record
            _callBackService.Delete(Record);
            // The same list object is handed between pages by assignment, so this removal is also
            // seen by any other view model holding that reference.
            CallbackRecords.Remove(Record);

            // Update Record Count
            await _interviewerAppService.UpdateCallBackCountAsync();

            // Are we Resuming the current Callback
            if (!continuingSurvey)
            {
                Log.Info("We probably need something to log that a survey is not being continued");
            }
        }
        #endregion
    }
}
