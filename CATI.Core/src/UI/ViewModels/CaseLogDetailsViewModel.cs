/*
 * Backs the detail screen for one case-log entry, whose data arrives through CaseLogDetails. From
 * it, the user can upload the entry's unfinished transfer records one at a time behind a
 * cancellable progress dialog, or reopen its in-progress survey through a page-load message. The
 * user can also copy its ID when IsDebug is set, send a comment to the server, or load the CaseLog
 * page. IsBusy is the shared guard: sync and resume refuse to start while it is set. Back
 * navigation returns to the view stored in Back, or to a new case-log home view when none was
 * given.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using CATI.Core.Messages;
using CATI.Core.Network;
using CATI.Core.Services;
using CATI.Core.UI.Components;
using CATI.Core.UI.Dialog;
using CATI.Core.UI.DialogModels;
using CATI.Core.UI.Pages;
using GarmeRia.AudioRecording.Services;
using GarmeRia.Core;
using GarmeRia.Device.Extensions;
using GarmeRia.Device.Services;
using GarmeRia.Quavivio.GpProcessor.Common.Client;
using GarmeRia.InversionOfControl.Xamarin;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Network.Common.Models;
using GarmeRia.Network.Common.Services;
using GarmeRia.Package.Authentication.Services;
using GarmeRia.Package.Survey.Models;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Survey.Storage;
using GarmeRia.Package.Translator;
using GarmeRia.UI.Common.ViewModels;
using GarmeRia.UI.Common.Views;
using GarmeRia.UI.PagesWithSubviews.Controllers;
using GarmeRia.UI.PagesWithSubviews.Pages;
using GarmeRia.UI.PagesWithSubviews.Pages.Dialog;
using GarmeRia.UI.PagesWithSubviews.Services;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;

namespace CATI.Core.UI.ViewModels
{
    public class CaseLogDetailsViewModel : CatiBodyViewModelBase
    {
        private readonly IMessagingService _msgService;
        private readonly IDeviceService _deviceService;
        private readonly IAccessibilityServicePermissions _audioRecordingPermissions;
        private readonly NetworkService _networkService;
        private readonly InterviewerPollManager _catiPollManager;
        private readonly EnumeratorService _enumeratorService;
        private readonly SurveyCacher _surveyCacher;
        private readonly SurveyProcessor _surveyProcessor;
		private readonly INetworkSettings _networkSettings;
		private readonly IRestService _restService;
        private readonly IViewFactory _viewFactory;
        private readonly SurveySyncController _surveySyncController;
		private bool _reloading;

        /// <summary>
        /// Null when there is no page, or when the page's binding context is not a
        /// CaseLogPageController.
        /// </summary>
        private CaseLogPageController caseLogController => Page?.BindingContext as CaseLogPageController;

        /// <summary>
        /// View to return to on back; when null, back builds a new case-log home view instead.
        /// </summary>
        public View Back { get; set; }

        public bool RefreshDataOnShow { get; set; }

        public ICommand SyncDataCommand { get; }
        public ICommand OfflineCommand { get; }
        public ICommand CaseLogTappedCommand { get; }
        public ICommand CopySurveyIdCommand { get; }
        public ICommand ResumeSurveyCommand { get; }

        public bool Reloading
        {
            get => _reloading;
            set => SetProperty(ref _reloading, value);
        }

        private CaseLogDisplay _caseLogDetails;
        public CaseLogDisplay CaseLogDetails
        {
            get => _caseLogDetails;
            set
            {
                // OnlineText is derived from CaseLogDetails.IsOffline, so its bindings are
                // refreshed only when the details object itself is replaced.
                if (SetProperty(ref _caseLogDetails, value))
                {
                    NotifyWatchers(nameof(OnlineText));
                }
            }
        }

        public string OnlineText
        {
            get
            {
                // A null IsOffline gives null text rather than either label; true gives the
                // translated offline label and false the online one.
                if (CaseLogDetails?.IsOffline != null)
                {
                    if (CaseLogDetails.IsOffline.Value)
                    {
                        return Translate.GetTranslation("common.offline", "Offline");
                    }
                    else
                    {
                        return Translate.GetTranslation("common.online", "Online");
                    }
                }
                return null;
            }
        }

        private ICommand _openSendCommentsDialogCommand;
        public ICommand OpenSendCommentsDialogCommand
        {
            get => _openSendCommentsDialogCommand;
            set => SetProperty(ref _openSendCommentsDialogCommand, value);
        }


        public CaseLogDetailsViewModel(IMessagingService msgService, EnumeratorService enumeratorService, NetworkService networkService, SurveySyncController surveySyncController, IViewFactory viewFactory, IDeviceService deviceService, IAccessibilityServicePermissions audioRecordingPermissions, InterviewerPollManager catiPollManager, SurveyCacher surveyCacher, SurveyDatabase surveyDatabase, SurveyProcessor surveyProcessor, IRestService restService, INetworkSettings networkSettings) : base(msgService, enumeratorService, networkService, surveySyncController)
        {
            _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
            _enumeratorService = enumeratorService ?? throw new ArgumentNullException(nameof(enumeratorService));
            _msgService = msgService ?? throw new ArgumentNullException(nameof(msgService));
            _deviceService = deviceService ?? throw new ArgumentNullException(nameof(deviceService));
            _audioRecordingPermissions = audioRecordingPermissions ?? throw new ArgumentNullException(nameof(audioRecordingPermissions));
            _networkService = networkService ?? throw new ArgumentNullException(nameof(networkService));
            _catiPollManager = catiPollManager ?? throw new ArgumentNullException(nameof(catiPollManager));
            _surveyCacher = surveyCacher ?? throw new ArgumentNullException(nameof(surveyCacher));
            _surveyProcessor = surveyProcessor ?? throw new ArgumentNullException(nameof(surveyProcessor));
            _restService = restService ?? throw new ArgumentException(nameof(restService));
            _networkSettings = networkSettings ?? throw new ArgumentNullException(nameof(networkSettings));
            _surveySyncController = surveySyncController ?? throw new ArgumentNullException(nameof(surveySyncController));

            OfflineCommand = new Command(() => OfflineAction());

            OpenSendCommentsDialogCommand = new Command(() => OpenSendCommentsDialog());

            SyncDataCommand = new Command(async () => await SyncDataCommandActionAsync());

            CopySurveyIdCommand = new Command(async () => await CopySurveyIdAction());
            ResumeSurveyCommand = new Command(() => ResumeSurveyAction());
        }

        private async Task SyncDataCommandActionAsync()
        {
            // Ignored while another action holds IsBusy, so a second tap cannot start a parallel
            // sync.
            if (!IsBusy)
            {
                ThreadHelper.RunOnUiThread(() => IsBusy = true);
                try
                {
                    // Without internet, only an error dialog is shown, and the finally below
                    // clears IsBusy.
                    if (_networkService.HasInternet)
                    {
                        // One source per sync run. The dialog's cancel button and its offline
                        // action both cancel it. That stops the loop before the next record, and
                        // the same token is passed into each transfer.
                        CancellationTokenSource cancellationSource = new CancellationTokenSource();
                        CancellationToken cancellationToken = cancellationSource.Token;
                        int success = 0;
                        int failure = 0;

                        try
                        {
                            // Records are fetched for this entry's UserPollStateId and uploaded
                            // strictly one after another, each awaited before the next starts.
                            var transferRecords = await _surveySyncController.GetUnfinishedTransferRecords(CaseLogDetails.UserPollStateId);
                            var total = transferRecords.Count;
                            var i = 0;
                            while (i < total && !cancellationToken.IsCancellationRequested)
                            {
                                TransferRecord transferRecord = transferRecords[i];

                                // Work out current count label
                                var currentIndex = $"{i + 1} / {total}";
                                // Label example: on the third of five records after one failure
                                // this gives "3 / 5" plus "1 Failed" on a second line, and the
                                // dialog shows "Uploading 3 / 5" with that line below.
                                if (failure > 0) currentIndex += $"\n{failure} Failed";
                                Log.Info($"Transfering {currentIndex} of {total} with {failure} failed");

                                // Work out title
                                var title = Translate.GetTranslation("dialog.syncing_progress_title", "Syncing Entries");

                                var uploading = Translate.GetTranslation("dialog.uploading", "Uploading");
                                uploading = uploading + " " + currentIndex;

                                // A new loading dialog is shown for each record with the current
                                // label, and ProgressDisplaySync wraps it as the progress target
                                // for that single transfer.
                                IProgressUpdate progress = new ProgressDisplaySync(
                                        Alerts.ShowLoadingDialogInfo(Page, title, uploading, _networkService.HasInternet, cancelText: QuickTranslate.DialogCancel, cancelAction: () => cancellationSource.Cancel(throwOnFirstException: false), offlineAction: () => cancellationSource.Cancel(throwOnFirstException: false))
                                    );
                                IResponse response = await _surveySyncController.TransferDataAsync(transferRecord, progress, cancellationToken);
                                // A response that is not a success is counted as a failure, and
                                // the loop carries on to the next record rather than stopping.
                                if (response.IsSuccess())
                                {
                                    success++;
                                }
                                else
                                {
                                    failure++;
                                }

                                i++;
                            }

                            // Cancelled or empty runs end without a message, a run where every
                            // record succeeded shows a success dialog, and any other run shows the
                            // failure count, for example "2 / 5 failed. Please try again".
                            if (cancellationToken.IsCancellationRequested || total == 0)
                            {
                                ThreadHelper.RunOnUiThread(() => IsBusy = false);
                            }
                            else if (success == total)
                            {
                                string message = "Success";
                                Alerts.ShowConfirmInfoDialog(Page, "", message, QuickTranslate.DialogOk);
                            }
                            else
                            {
                                string message = $"{failure} / {total} failed. Please try again";
                                Alerts.ShowConfirmErrorDialog(Page, "", message, QuickTranslate.DialogOk);
                                ThreadHelper.RunOnUiThread(() => IsBusy = false);
                            }
                        }
                        catch (Exception e)
                        {
                            // Any exception, including one from fetching the records, ends the run
                            // with a generic error, and the counts so far are not reported.
                            Log.Error("Failed to sync data", e);
                            Alerts.ShowUnexpectedError(Page);
                        }
                    }
                    else
                    {
                        Alerts.ShowConfirmErrorDialog(Page, QuickTranslate.DialogError, QuickTranslate.DialogNetworkErrorGeneric, QuickTranslate.DialogOk);
                    }
                }
                finally
                {
                    // Runs on every exit path, so IsBusy is released however the sync ends.
                    ThreadHelper.RunOnUiThread(() => IsBusy = false);
                }
            }
        }

        private void ResumeSurveyAction()
        {
            // Same IsBusy guard as sync; the flag stays set until the background load finishes or
            // fails.
            if (!IsBusy)
            {
                IsBusy = true;

                Task.Run(async () =>
                {
                    try
                    {
                        //Load the survey
                        Poll poll = await _surveyCacher.GetPollAsync(long.Parse(CaseLogDetails.PollId));
                        // The poll is looked up by PollId parsed as a long, and its progress by
                        // the entry's UserPollStateId; a non-numeric PollId throws in long.Parse
                        // and lands in the catch below.
                        PollProgress pollProgress = await _surveyCacher.GetPollProgressAsync(CaseLogDetails.CaseLogData.UserPollStateId);
                        // Builds the survey context from the saved progress record, and the
                        // page-load message below is built from that context and the poll.
                        QuavivioSurveyContext geopollSurveyContext = await _surveyProcessor.LoadInProgressPoll(pollProgress);

                        //Send out page load
                        PageLoadMessage message = InterviewPageLoadConsts.CreatePageLoadMessage(geopollSurveyContext, poll);
                        // The resume key in ExtraData marks the page-load message as a resumed
                        // survey for whatever handles it.
                        message.ExtraData.Add(InterviewPageLoadConsts.KEY_RESUME_SURVEY, true);

                        ThreadHelper.RunOnUiThread(() =>
                        {
                            IsBusy = false;
                            // The message is sent from the UI thread, after IsBusy has been
                            // cleared.
                            _msgService.Send<PageLoadMessage>(message);
                        });
                    }
                    catch (Exception e)
                    {
                        Log.Error("Issue loading the old survey of " + CaseLogDetails.CaseLogData.UserPollStateId, e);
                        ThreadHelper.RunOnUiThread(() =>
                        {
                            IsBusy = false;
                            // The user is moved to the Tasks page only after the error dialog
                            // closes.
                            Alerts.ShowUnexpectedError(Page, onClosed: () => _msgService.Send(new PageLoadMessage(PageLoad.Tasks)));
                        });
                    }
                });
            }
        }

        private async Task CopySurveyIdAction()
        {

            // Does nothing at all unless IsDebug is set.
            if (IsDebug)
            {
                string surveyId = CaseLogDetails?.UserPollStateId;
                // A null or empty ID only shows a short popup, and nothing is written to the
                // clipboard.
                if (string.IsNullOrEmpty(surveyId))
                {
                    _deviceService.DevicePopup($"No ID to copy", PopUpTime.Short);
                }
                else
                {
                    await _deviceService.ClipboardSetTextAsync(surveyId);
                    _deviceService.DevicePopup($"\"{surveyId}\" coppied to the clipboard", PopUpTime.Short);
                }
            }
        }

        private void OfflineAction()
        {
            // Loads the CaseLog page through the messaging service, not through this view's
            // PageController.
            _msgService.Send(new PageLoadMessage(PageLoad.CaseLog));
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();

            // Passes the disappearing event on to the details object; it is skipped when no
            // details were set.
            CaseLogDetails?.OnDisappearing();
        }

        public override void OnShow()
        {
            base.OnShow();

            // Re-enables the back control on the case-log page controller every time this view is
            // shown.
            caseLogController.IsBackAvailable = true;
        }

        public override bool OnBackButton()
        {
            // Goes back to the stored Back view when one was supplied, otherwise to a new case-log
            // home view; either way the back press is reported as handled.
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

		/// <summary>
		/// Open a dialog for the user to send comments on the selected CaseLog
		/// </summary>
		private void OpenSendCommentsDialog()
		{
			// The dialog's commands are wired here, so closing and sending act on this view's page
			// and data; Send passes the dialog's Note at the moment it is tapped.
			var dialog = _viewFactory.GetView<CaseLogCommentsDialogModel>((CaseLogCommentsDialogModel vm) =>
			{
				vm.CloseCommand = new Command(() =>
				{
					this.Page.HideAlert(); // close the Dialog
				});
				vm.SendCommand = new Command(async () =>
				{
					await this.SendComments(vm.Note);
				});
			});

			Alerts.ShowDialog(Page, dialog);
		}

		/// <summary>
		/// Send the comments indicated by the interviewer for the
		/// selected CaseLog
		/// </summary>
		private async Task SendComments(string comment)
		{
			// The comment dialog is hidden before the request starts, so the request runs with
			// only IsBusy showing.
			this.Page.HideAlert(); // Close the "write comments" dialog

			this.IsBusy = true;

			try
			{
				RequestSendCaseLogComments request = new RequestSendCaseLogComments();
				// The comment is tied to this entry by its PollId and UserPollStateId, both taken
				// from CaseLogDetails.
				RequestSendCaseLogComments.PostData postData = new RequestSendCaseLogComments.PostData()
				{
					PollId = this.CaseLogDetails.PollId,
					UserPollStateId = this.CaseLogDetails.UserPollStateId,
					Comment = comment
				};

				CaseLogCommentsData response = await request.DoRequestAsync(data: postData, restService: _restService, baseUrl: _networkSettings.ApiEndpoint, token: _networkSettings.Token, silent: false, progress: null);

				// A response that is not a success shows a network error; nothing is shown on
				// success, and exceptions thrown by the request are not caught here.
				if (!response.IsSuccess())
				{
					Alerts.ShowNetworkError(Page, response);
				}
			}
			finally
			{
				// Clears IsBusy whether the request succeeded, returned a failure or threw.
				this.IsBusy = false;
			}
		}
	}
}
