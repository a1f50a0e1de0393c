/*
 * Drives the detail screen for one case log record. It exposes the fields of the current
 * CaseLogDisplay for binding, plus commands to upload that record's unfinished transfers, resume
 * its in-progress survey, copy its ID, send comments, or go back. Replacing CaseLogDetails
 * re-announces every derived property, so a refresh after sync only has to swap the object. Sync
 * and resume check the base IsBusy flag before starting, and state the UI binds to is changed
 * through ThreadHelper.RunOnUiThread. Back holds the view to return to; when it is null, back
 * navigation falls through to the case log home view.
 */
using CATI.Core.Network;
using CATI.Core.Services;
using System;
using System.Threading.Tasks;
using GarmeRia.Core;
using System.Threading;
using GarmeRia.Device.Extensions;
using CATI.Core.UI.Components;
using CATI.Core.UI.Pages.Shared;
using GarmeRia.UI.PagesWithSubviews.Services;
using GarmeRia.UI.PagesWithSubviews.Controllers;
using GarmeRia.UI.PagesWithSubviews.Pages;
using CATI.Core;
using CATI.Core.Messages;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Messaging.Common.Model;
using GarmeRia.Device.Services;
using System.Collections.Generic;
using GarmeRia.Package.Survey.Models;
using GarmeRia.Package.Survey.Storage;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Network.Common.Models;
using GarmeRia.Network.Common.Services;
using GarmeRia.Package.Translator;
using Xamarin.Forms;
using GarmeRia.Quavivio.GpProcessor.Common.Client;
using System.Windows.Input;

namespace CATI.Core.UI.Pages.CaseLog
{
    public class CaseLogDetailsViewModel : CatiBodyViewModelBase
    {
        readonly IMessagingService _msgService;
        readonly IDeviceService _deviceService;
        readonly NetworkService _networkService;
        readonly InterviewerPollManager _catiPollManager;
        readonly SurveyCacher _surveyCacher;
        readonly SurveyProcessor _surveyProcessor;
        readonly INetworkSettings _networkSettings;
        readonly IRestService _restService;
        readonly IViewFactory _viewFactory;
        readonly SurveySyncController _surveySyncController;

        /// <summary>
        /// Looked up on every access rather than stored, so it follows whatever BindingContext the
        /// page has at that moment; it yields null when Page is null or when the context is not a
        /// CaseLogPageController.
        /// </summary>
        CaseLogPageController caseLogController => Page?.BindingContext as CaseLogPageController;
        /// <summary>
        /// The view OnBackButton loads when it is set. After a successful sync refresh it is set to
        /// null, so back then goes to the case log home view.
        /// </summary>
        public View Back { get; set; }
        public bool RefreshDataOnShow { get; set; }
        public ICommand SyncDataCommand { get; }
        public ICommand OfflineCommand { get; }
        public ICommand CaseLogTappedCommand { get; }
        public ICommand CopySurveyIdCommand { get; }
        public ICommand ResumeSurveyCommand { get; }
        bool _reloading;
        public bool Reloading
        {
            get => _reloading;
            set => SetProperty(ref _reloading, value);
        }
        CaseLogDisplay _caseLogDetails;
        public CaseLogDisplay CaseLogDetails
        {
            get => _caseLogDetails;
            set
            {
                // SetProperty returns true only when the value actually changes. The properties
                // below read straight through CaseLogDetails and have no notifications of their
                // own, so they must be re-announced here or bindings would keep showing the old
                // record after a sync swaps in a new display.
                if (SetProperty(ref _caseLogDetails, value))
                {
                    NotifyWatchers(nameof(OnlineText));
                    NotifyWatchers(nameof(SurveyStateDisplay));
                    NotifyWatchers(nameof(HasLostData));
                    NotifyWatchers(nameof(IsSynced));
                    NotifyWatchers(nameof(SyncString));
                    NotifyWatchers(nameof(SyncStatusColor));
                    NotifyWatchers(nameof(LocalCallDate));
                }
            }
        }

        public string OnlineText
        {
            get
            {
                // IsOffline is a nullable bool, and the pattern only matches a real value. A null
                // IsOffline, or a null CaseLogDetails, returns null so no label is shown. For
                // example, IsOffline == true gives the "common.offline" translation, and false
                // gives "common.online".
                if (CaseLogDetails?.IsOffline is bool isOffline)
                {
                    if (CaseLogDetails.IsOffline.Value)
                        return Translate.GetTranslation("common.offline", "Offline", true);
                    return Translate.GetTranslation("common.online", "Online", true);
                }
                return null;
            }
        }
        /// <summary>
        /// Each pass-through reads the current CaseLogDetails directly; the CaseLogDetails setter
        /// raises their change events.
        /// </summary>
        public string SurveyStateDisplay => CaseLogDetails.SurveyStateDisplay;
        public bool HasLostData => CaseLogDetails.LostData;
        public bool IsSynced => CaseLogDetails.IsSynced;
        public string SyncString => CaseLogDetails.SyncStatusText;
        public Color SyncStatusColor => CaseLogDetails.SyncStatusColor;
        public DateTime LocalCallDate => CaseLogDetails.LocalCallDate;

        ICommand _openSendCommentsDialogCommand;
        public ICommand OpenSendCommentsDialogCommand
        {
            get => _openSendCommentsDialogCommand;
            set => SetProperty(ref _openSendCommentsDialogCommand, value);
        }
        public CaseLogDetailsViewModel(Info info,                                        
                               IMessagingService msgService,
                               EnumeratorService enumeratorService,
                               NetworkService networkService,
                               SurveySyncController surveySyncController,
                                IViewFactory viewFactory,
                               IDeviceService deviceService,
                               InterviewerPollManager catiPollManager,
                               SurveyCacher surveyCacher,
                               SurveyProcessor surveyProcessor,
                               IRestService restService,
                               INetworkSettings networkSettings) : base(info, msgService, enumeratorService, networkService, surveySyncController)
        {
            // Every dependency is required and stored; the shared ones are also handed to the base
            // class.
            _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
            _msgService = msgService ?? throw new ArgumentNullException(nameof(msgService));
            _deviceService = deviceService ?? throw new ArgumentNullException(nameof(deviceService));
            _networkService = networkService ?? throw new ArgumentNullException(nameof(networkService));
            _catiPollManager = catiPollManager ?? throw new ArgumentNullException(nameof(catiPollManager));
            _surveyCacher = surveyCacher ?? throw new ArgumentNullException(nameof(surveyCacher));
            _surveyProcessor = surveyProcessor ?? throw new ArgumentNullException(nameof(surveyProcessor));
            _restService = restService ?? throw new ArgumentException(nameof(restService));
            _networkSettings = networkSettings ?? throw new ArgumentNullException(nameof(networkSettings));
            _surveySyncController = surveySyncController ?? throw new ArgumentNullException(nameof(surveySyncController));
            // The async lambdas make SyncDataCommand and CopySurveyIdCommand fire-and-forget, so
            // the methods they call do their own error handling.
            OfflineCommand = new Command(() => OfflineAction());
            OpenSendCommentsDialogCommand = new Command(() => OpenSendCommentsDialog());
            SyncDataCommand = new Command(async () => await SyncDataCommandActionAsync());
            CopySurveyIdCommand = new Command(async () => await CopySurveyIdAction());
            ResumeSurveyCommand = new Command(() => ResumeSurveyAction());
        }

        /// <summary>
        /// Uploads every unfinished transfer for this record one at a time, showing a progress
        /// dialog for each. It then reports the outcome and, unless cancelled, reloads the record
        /// from the server and swaps in a refreshed display.
        /// </summary>
        async Task SyncDataCommandActionAsync()
        {
            // The re-entry guard: a second tap while busy does nothing. The outer finally clears
            // IsBusy on every exit path, including the early return when there is no internet.
            if (!IsBusy)
            {
                ThreadHelper.RunOnUiThread(() => IsBusy = true);
                try
                {
                    if (!_networkService.HasInternet)
                    {
                        Alerts.ShowConfirmErrorDialog(Page,
                            QuickTranslate.DialogError,
                            QuickTranslate.DialogNetworkErrorGeneric,
                            QuickTranslate.DialogOk);
                        return;
                    }
                    // One token source is shared by all records. Cancelling from any progress
                    // dialog stops the loop before the next record and also skips the server
                    // refresh below.
                    CancellationTokenSource cancellationSource = new CancellationTokenSource();
                    CancellationToken cancellationToken = cancellationSource.Token;
                    int success = 0;
                    int failure = 0;
                    try
                    {
                        // Only records belonging to this case's UserPollStateId are fetched.
                        IList<TransferRecord> transferRecords = await _surveySyncController.GetUnfinishedTransferRecords(CaseLogDetails.UserPollStateId);
                        int count = transferRecords.Count;
                        for (int i = 0; i < count && !cancellationToken.IsCancellationRequested; i++)
                        {
                            TransferRecord record = transferRecords[i];
                            // Example: the third of five records, after one failure, shows "3 / 5"
                            // followed by a line "1 Failed".
                            string progress = $"{i + 1} / {count}";
                            if (failure > 0)
                                progress += $"\n{failure} Failed";
                            Log.Info($"Transfering {progress} of {count} with {failure} failed");


                            string title = Translate.GetTranslation("dialog.syncing_progress_title", "Syncing Entries", true);
                            string actionText = Translate.GetTranslation("dialog.uploading", "Uploading", true);
                            actionText += $" {progress}";
                            // A fresh loading dialog is opened for each record. Both callbacks
                            // passed to it cancel the shared source.
                            IProgressUpdate progressUpdate = new ProgressDisplaySync(
                                    Alerts.ShowLoadingDialogInfo(Page,
                                              title,
                                              actionText,
                                              _networkService.HasInternet,
                                              QuickTranslate.DialogCancel,
                                              () => cancellationSource.Cancel(),
                                              () => cancellationSource.Cancel())
                            );
                            // The result of each transfer only feeds the success and failure
                            // counts; a failed record does not stop the loop.
                            if ((await _surveySyncController.TransferDataAsync(record, progressUpdate, cancellationToken)).IsSuccess())
                                success++;
                            else
                                failure++;
                        }

                        // Cancelled or zero records: no dialog at all. All five of five succeeded:
                        // a success dialog. Otherwise, for example 2 failures of 5: an error
                        // dialog reading "Failed", then "2 / 5".
                        if (cancellationToken.IsCancellationRequested || count == 0)
                        {
                            ThreadHelper.RunOnUiThread(() => IsBusy = false);
                        }
                        else if (success == count)
                        {
                            string text = Translate.GetTranslation("common.success", "Success", true);
                            Alerts.ShowConfirmInfoDialog(Page, "", $"{text}", QuickTranslate.DialogOk);
                        }
                        else
                        {
                            string text = Translate.GetTranslation("common.failed", "Failed", true);
                            string total = $"{text}\n{failure} / {count}";
                            Alerts.ShowConfirmErrorDialog(Page, "", total, QuickTranslate.DialogOk);
                            ThreadHelper.RunOnUiThread(() => IsBusy = false);
                        }


                        // The refresh still runs after partial failure or when there were no
                        // records; only cancellation skips it.
                        if (!cancellationToken.IsCancellationRequested)
                        {
                            // The same token is passed here, so a late cancel can abort this
                            // request; the resulting exception lands in the catch below.
                            Network.CaseLog syncedCaseLog = await _catiPollManager.RequestCaseLogAsync(CaseLogDetails.UserPollStateId,
                             cancelToken: cancellationToken);
                            if (syncedCaseLog != null)
                            {
                                // This means that this record has been good and we should update with the poll state.
                                PollProgress latestProgress = await _surveyCacher.GetPollProgressAsync(CaseLogDetails.UserPollStateId);
                                /*First check that the poll state is in a state other than Running..
                                 */
                                if(!"Running".Equals(latestProgress.SurveyState))
                                    syncedCaseLog.PollState = latestProgress.SurveyState;


                                // The refreshed display is built from the server copy, but IsLocal
                                // is carried over from the current display, as the original
                                // comment requires.
                                CaseLogDisplay updateDisplay = new CaseLogDisplay(syncedCaseLog)
                                {
                                    // Set state - THIS MUST BE SET DUE TO THE FACT THAT ISLOCAL IS SET ON THE SERVER.
                                    // BUT IT CAN'T POSSIBLY BE SET BECAUSE THIS IS A SYNCED CASELOG.
                                    IsLocal = CaseLogDetails.IsLocal,
                                };
                                // Runs on the UI thread because the CaseLogDetails setter raises
                                // binding notifications. Back is cleared first so later back
                                // navigation goes to the home list.
                                ThreadHelper.RunOnUiThread(() =>
                                {
                                    Back = null;
                                    CaseLogDetails = updateDisplay;
                                });
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors are only logged; the user sees no dialog here, and the finally
                        // still clears IsBusy.
                        Log.Error("Failed to sync data", ex);
                    }
                }
                finally
                {
                    ThreadHelper.RunOnUiThread(() => IsBusy = false);
                }
            }
        }

        /// <summary>
        /// IsBusy is set on the calling thread before the background work starts, so a second tap
        /// is ignored. Loading runs off the UI thread, and the result is handed back to the UI
        /// thread.
        /// </summary>
        void ResumeSurveyAction()
        {
            if (!IsBusy)
            {
                IsBusy = true;
                ThreadHelper.RunOffUiThread(async () => {
                    try
                    {
                        // PollId is stored as a string and parsed as a long. A parse failure, like
                        // any load failure, goes to the catch block.
                        Poll poll = await _surveyCacher.GetPollAsync(long.Parse(CaseLogDetails.PollId));
                        PollProgress pollProgress = await _surveyCacher.GetPollProgressAsync(CaseLogDetails.CaseLogData.UserPollStateId);
                        QuavivioSurveyContext survey = await _surveyProcessor.LoadInProgressPoll(pollProgress);
                        // The phone number defaults to the state's MobileNumber. A non-null phone
                        // entry in ClientData replaces it. For example, an entry of 5551234 wins
                        // over the mobile number, while a null entry keeps the mobile number.
                        string phoneNumber = survey.UserPollState?.MobileNumber;
                        object _phoneNumber;
                        if (survey.UserPollState?.ClientData?.TryGetValue(InterviewPageLoadConsts.KEY_PHONE_NUMBER, out _phoneNumber) ?? false)
                            phoneNumber = _phoneNumber?.ToString() ?? phoneNumber;
                        PageLoadMessage message = InterviewPageLoadConsts.CreatePageLoadMessage(survey, poll, phoneNumber);

                        // The resume flag is added after the message is built, so only this path
                        // marks the page load as a resume.
                        message.ExtraData[InterviewPageLoadConsts.KEY_RESUME_SURVEY] = true;
                        // Clearing IsBusy and sending the message both happen on the UI thread,
                        // and IsBusy is cleared before the navigation message goes out.
                        ThreadHelper.RunOnUiThread(() =>
                        {
                            IsBusy = false;
                            _msgService.Send(message);
                        });
                    }
                    catch (Exception ex)
                    {
                        // On failure the user gets an unexpected-error dialog, and dismissing it
                        // navigates to the Tasks page instead of staying here.
                        Log.Error($"Issue loading the old survey of {CaseLogDetails.CaseLogData.UserPollStateId}", ex);
                        ThreadHelper.RunOnUiThread(() =>
                        {
                            IsBusy = false;
                                Alerts.ShowUnexpectedError(Page, null, () => {
                                _msgService.Send(new PageLoadMessage(PageLoad.Tasks));
                            });
                        });
                    }
                });
            }
        }

        /// <summary>
        /// Does nothing unless IsDebug is set. A null or empty UserPollStateId shows a popup
        /// instead of writing to the clipboard.
        /// </summary>
        async Task CopySurveyIdAction()
        {
            if (IsDebug)
            {
                string surveyId = CaseLogDetails?.UserPollStateId;
                if (string.IsNullOrEmpty(surveyId))
                {
                    _deviceService.DevicePopup("No ID to copy", PopUpTime.Short);
                }
                else
                {
                    await _deviceService.ClipboardSetTextAsync(surveyId);
                    _deviceService.DevicePopup($"\"{surveyId}\" coppied to the clipboard", PopUpTime.Short);
                }
            }
        }

        /// <summary>
        /// Navigates by message to the case log page rather than loading a body view directly.
        /// </summary>
        void OfflineAction()
        {
            _msgService.Send(new PageLoadMessage(PageLoad.CaseLog));
        }

        /// <summary>
        /// The lost-data warning is shown every time the page appears while the record reports
        /// LostData; nothing here suppresses repeats.
        /// </summary>
        public override void OnAppearing()
        {
            base.OnAppearing();
            if (HasLostData)
            {
                Alerts.ShowConfirmWarnDialog(Page,
                    QuickTranslate.DialogWarning,
                    Translate.GetTranslation("caselog.possible_lost_data", "It appears that this record is missing data. Either it resides on another device that has not completed syncing data or the information on this device has been removed by an uninstall or logout. If you completed the interview on a different device, please go back to that device and try to sync your data.<br/><br/>Otherwise the missing data is due to you not having synced your data before logging out/uninstalling the application. The application is unable to recover the missing data.", true),
                    QuickTranslate.DialogOk);
            }
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();
            // The disappearing event is forwarded so the display object can react too; it is
            // skipped when no record is set.
            if (CaseLogDetails != null)
                CaseLogDetails.OnDisappearing();
        }

        public override void OnShow()
        {
            base.OnShow();
            // Marks back as available on the owning controller whenever this body is shown.
            caseLogController.IsBackAvailable = true;
        }

        /// <summary>
        /// Returning true tells the caller the back press has been handled here.
        /// </summary>
        public override bool OnBackButton()
        {
            //go to case logs
            if (Back == null)
            {
                View view = _viewFactory.GetView<CaseLogHomeViewModel>();
                PageController.LoadBody(view);
            }
            else
            {
                PageController.LoadBody(Back);
            }
            return true;
        }

        void OpenSendCommentsDialog()
        {
            // The dialog's view model is set up through the factory callback. Close only hides the
            // alert, while Send hands the note over to SendComments.
            View view = _viewFactory.GetView<CaseLogCommentsDialogModel>(vm => {
                vm.CloseCommand = new Command(() => Page.HideAlert());
                vm.SendCommand = new Command(async () => await SendComments(vm.Note));
            });
            Alerts.ShowDialog(Page, view);
        }

        /// <summary>
        /// Closes the dialog first, then posts the comment. Unlike sync and resume, it does not
        /// check IsBusy before starting.
        /// </summary>
        async Task SendComments(string comment)
        {
            Page.HideAlert();
            IsBusy = true;
            try
            {
                // The poll and record IDs come from the current CaseLogDetails at the time of
                // sending.
                RequestSendCaseLogComments request = new RequestSendCaseLogComments();
                RequestSendCaseLogComments.PostData data = new RequestSendCaseLogComments.PostData()
                {
                    PollId = CaseLogDetails.PollId,
                    UserPollStateId = CaseLogDetails.UserPollStateId,
                    Comment = comment
                };
                CaseLogCommentsData commentsData = await
                    request.DoRequestAsync(data,
                    _restService, _networkSettings.ApiEndpoint,
                    _networkSettings.AuthProvider);
                
                // Only a failed response gives feedback; a success gives none, and an exception is
                // only logged.
                if(!(commentsData.IsSuccess()))
                {
                    Alerts.ShowNetworkError(
                                        Page,
                                        commentsData
                                    );
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to send comments", ex);
            }
            finally
            {
                // Cleared on every path, whether the request succeeded, failed or threw.
                IsBusy = false;
            }
        }
    }
}
