/*
 * Drives the first page of a callback. It shows introduction text in the respondent's language and
 * offers three choices. The interviewer can move on to the verification page, refuse, or restart
 * with a new respondent. OnAppearing requires four values from the opener, then loads the callback
 * settings on a worker thread and publishes the results on the UI thread. A refusal deletes the
 * record, then CalculateBackViewAfterDelete picks the list page to return to, from the narrowest
 * view that still has entries to the polls list.
 */
using GarmeRia.UI.PagesWithSubviews.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using CATI.Core.Models;
using CATI.Core.Services;
using GarmeRia.Package.Survey.Models;
using Poll = GarmeRia.Package.Survey.Models.Poll;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Translator;
using Xamarin.Forms;
using GarmeRia.Quavivio.GpProcessor.Impl;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Device.Services;
using GarmeRia.Quavivio.GpProcessor.Common.Client;
using GarmeRia.Core;
using GarmeRia.Device.Extensions;
using CATI.Core.UI.Dialog;
using Xamarin.CommunityToolkit.ObjectModel;

namespace CATI.Core.UI.ViewModels
{
    public class CallBackInterviewIntroViewModel : CallBackInterviewBaseViewModel
    {
        private readonly IViewFactory _viewFactory;
        /// <summary>
        /// The base class keeps its own copy of this service privately, so this class stores
        /// another for its navigation query.
        /// </summary>
        private readonly CallBackService _callBackService;

        private Poll _poll;
        private string _introHtml;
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
        /// <summary>
        /// Contains notes entered by the dropped respondent
        /// </summary>
        public string Notes
        {
            // This value is read straight from Record, so it is null until a record is supplied.
            // It has no backing field.
            get { return Record?.Notes; }
        }
        /// <summary>
        /// Introduction HTML set by client
        /// </summary>
        public string IntroHtml
        {
            get { return _introHtml; }
            set { SetProperty(ref _introHtml, value); }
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
        public ICommand YesCommand { get; }
        public ICommand RefusalCommand { get; }
        public ICommand NewRespondentCommand { get; }
        #endregion
        #region Constructor
        public CallBackInterviewIntroViewModel(IMessagingService msgService, EnumeratorService enumeratorService,
            NetworkService networkService, SurveySyncController surveySyncController, InterviewProcess interviewProcess,
            CallBackService callBackService, InterviewerAppService interviewerAppService, IViewFactory viewFactory) 
            : base(msgService, enumeratorService, networkService, surveySyncController, interviewProcess,
                  callBackService, interviewerAppService)
        {
            _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
            _callBackService = callBackService ?? throw new ArgumentNullException(nameof(callBackService));
            // Yes only navigates, while the other two commands run async work.
            YesCommand = new Command(() => { YesAction(); });
            RefusalCommand = new Command(async () => { await RefusalActionAsync(); });
            NewRespondentCommand = new Command(async () => { await ResumeNewRespondent(); });
        }
        #endregion

        #region Methods
        /// <summary>
        /// SurveyContext, Poll, Record and IntervieweeData must all be set before the page appears,
        /// or an exception is thrown. IsBusy is set before the background load starts, so appearing
        /// again during a load does not start a second one.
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
                // The task is not awaited. Failures are caught inside LoadUserSurveyContext and
                // reported on the UI thread.
                Task.Run(() => LoadUserSurveyContext(true));
            }
        }
        /// <summary>
        /// The language comes from Record.ClientLanguage, or from the poll's default language when
        /// that is empty. The settings' introductionText for that language is used when present,
        /// and otherwise the translated default. For example, with no client language, default
        /// language "fr" and settings holding an "fr" entry, the French text is used. If that entry
        /// is missing or its text is empty, the default translation is used.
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
                string introHtml = null;
                if (string.IsNullOrEmpty(languageIso))
                    languageIso = SurveyContext?.Poll?.DefaultLanguage;
                // If verificationResource is null, or languageIso is null, the default text below
                // is used.
                if (languageIso != null && (callBackSettings?.verificationResource?.ContainsKey(languageIso) ?? false))
                {
                    // A null entry leaves introHtml null, which the empty check below replaces
                    // with the default.
                    introHtml = callBackSettings.verificationResource[languageIso]?.introductionText;
                }
                // If we do not have a value, set it to a default value
                if (string.IsNullOrEmpty(introHtml))
                    introHtml = Translate.GetTranslation("callback.default_intro_html", "We are calling you back regarding a survey you had previously started. Are you able to take the survey now?");

                // All on UI thread (so number does not jump)
                ThreadHelper.RunOnUiThread(() =>
                {
                    // Set Properties
                    CallBackSettings = callBackSettings;
                    // Both properties and IsBusy change in one UI-thread callback, so the settings
                    // and the text appear together.
                    IntroHtml = introHtml;
                    // Clear Loading
                    if (hideLoadingWhenDone)
                        IsBusy = false;
                });
            }
            catch (Exception ex)
            {
                // The alert and the IsBusy reset happen only when this call owns the busy flag
                // (hideLoadingWhenDone is true). Otherwise the caller must clear it.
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
        /// Back loads the CallBackInterviewViewModel page with the same list, poll, record and
        /// context references, then returns true.
        /// </summary>
        public override bool OnBackButton()
        {
            var view = _viewFactory.GetView<CallBackInterviewViewModel>(vm =>
            {
                // Load with our callbacks
                vm.QualityCheckPolls = QualityCheckPolls;
                vm.CallbackRecords = CallbackRecords;
                vm.Poll = Poll;
                vm.Record = Record;
                vm.SurveyContext = SurveyContext;
            });
            PageController.LoadBody(view);
            return true;
        }
        /// <summary>
        /// Nothing is deleted here. The record travels to the verification page, which removes it
        /// only when the survey continues or is declined.
        /// </summary>
        private void YesAction()
        {
            // Open the next screen
            var view = _viewFactory.GetView<CallBackInterviewVerifyViewModel>(vm =>
            {
                vm.QualityCheckPolls = QualityCheckPolls;
                vm.CallbackRecords = CallbackRecords;
                // Load with our callbacks
                vm.SurveyContext = SurveyContext;
                vm.Poll = Poll;
                vm.Record = Record;
                vm.IntervieweeData = IntervieweeData;
            });
            PageController.LoadBody(view);
        }
        /// <summary>
        /// viewToLoad is filled inside the try and used after it, so navigation happens only after
        /// IsBusy is cleared. It is skipped if the delete or the lookup throws, in which case the
        /// exception propagates.
        /// </summary>
        private async Task RefusalActionAsync()
        {
            // Intend to load a new page unless otherwise told no
            View viewToLoad = null;
            
            if (!IsBusy)
            {
                try
                {
                    IsBusy = true;
                    // Remove Current Record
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
        /// Tries three destinations in turn and always returns one. If the in-memory list still has
        /// records, it returns the filtered list. If not, it asks the service for this poll's
        /// callbacks and returns the grouped view when there are any. Otherwise it returns the
        /// polls list. Example: after deleting the only record, Count is 0; if the service then
        /// reports 2 callbacks for the poll, the grouped view is chosen.
        /// </summary>
        private async Task<View> CalculateBackViewAfterDelete()
        {
            View view = null;
            if (view == null && CallbackRecords.Count > 0)
            {
                view = _viewFactory.GetView<CallBacksInterviewsFilteredViewModel>(vm =>
                {
                    // Load with our callbacks
                    vm.QualityCheckPolls = QualityCheckPolls;
                    vm.CallbackRecords = CallbackRecords;
                    vm.Poll = Poll;
                });
            }
            if (view == null)
            {
                // The service is queried by Poll.PollId, so Poll must be set at this point, which
                // OnAppearing guarantees.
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
