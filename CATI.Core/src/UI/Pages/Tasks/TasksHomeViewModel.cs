/*
 * Shows the interviewer's poll list and keeps it current, and handles the upgrade and sync prompts
 * for that screen. Each refresh or cached update reads polls from InterviewerPollManager and
 * merges them in place into FilteredPollList, narrowed by SearchText. OnAppearing subscribes to
 * app messages and OnDisappearing unsubscribes, while OnShow picks between a full server refresh
 * and a local merge. IsBusy and Reloading act as shared guards so refreshes, taps and merges do
 * not overlap. Work moves between threads with ThreadHelper: network calls run off the UI thread
 * and every change to bound properties goes back onto it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using CATI.Core.Messages;
using CATI.Core.Services;
using CATI.Core.UI.Components;
using CATI.Core.UI.Pages.Shared;
using GarmeRia.AudioRecording.Services;
using GarmeRia.Core;
using GarmeRia.Core.Extensions;
using GarmeRia.Device;
using GarmeRia.Device.Extensions;
using GarmeRia.Device.Services;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Network.Common.Models;
using GarmeRia.Network.Common.Services;
using GarmeRia.Package.Authentication;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Translator;
using GarmeRia.UI.Common.Components;
using GarmeRia.UI.PagesWithSubviews.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Pages.Tasks
{
    /// <summary>
    /// View model for the task list; its collection and count properties are only changed on the UI
    /// thread.
    /// </summary>
    public class TasksHomeViewModel : CatiBodyViewModelBase
    {
        private readonly IPackageInfo _packInfo;
        private readonly IMessagingService _msgService;
        private readonly IDeviceService _deviceService;
        private readonly IDeviceInfo _deviceInfo;
        private readonly IAccessibilityServicePermissions _audioRecordingPermissions;
        private readonly NetworkService _networkService;
        private readonly InterviewerAppService _interviewerAppService;

        private readonly InterviewProcess _interviewProcess;
        private readonly InterviewerPollManager _interviewerPollManager;
        private readonly SurveySyncController _surveySyncController;
        private readonly SurveyCacher _surveyCacher;
        private readonly AppPeriodicCheckService _appPeriodicService;
        /// <summary>
        /// Checked by the UpdateSurveyList retry path, which only schedules a retry while this is
        /// null.
        /// </summary>
        private CancellationTokenSource _cancelSurveyListUIUpdate;
        /// <summary>
        /// True until the first merge finishes, which then runs the one-time permission request.
        /// </summary>
        private bool _firstLoad = true;

        private bool _reloading;
        /// <summary>
        /// Starts at -1 so that no poll count is reported until the first successful merge sets the
        /// real count.
        /// </summary>
        private int _activePollCount = -1;
        private int _filteredCount;
        private ICommand _appVersionTappedCommand;
        /// <summary>
        /// Edited in place by ApplyAndMergeFilter rather than replaced, so bound list views get
        /// individual insert and remove notifications.
        /// </summary>
        private ObservableCollection<PollDisplay> _filteredPollList = new ObservableCollection<PollDisplay>();
        private string _searchText;

        /// <summary>
        /// Marked volatile because each merge pass writes a fresh token here and reads it back on
        /// every loop step; when a newer pass has replaced the token, the older loop stops.
        /// </summary>
        private volatile string _filterGuid = "";
        /// <summary>
        /// When set, the next OnShow runs a blocking server refresh instead of a local merge, then
        /// clears the flag.
        /// </summary>
        public bool RefreshDataOnShow { get; set; }

        public ICommand RefreshCommand { get; }

        public ICommand OfflineCommand { get; }

        public ICommand PollTappedCommand { get; }

        /// <summary>
        /// Exposed as a delegate rather than a command so the view can attach it to a text-changed
        /// event.
        /// </summary>
        public Action<object, TextChangedEventArgs> OnSearchTextChanged { get; }


        public bool Reloading
        {
            get => _reloading;
            set => SetProperty(ref _reloading, value);
        }

        public int ActivePollCount
        {
            get => _activePollCount;
            set => SetProperty(ref _activePollCount, value);
        }

        public ObservableCollection<PollDisplay> FilteredPollList
        {
            get => _filteredPollList;
            private set => SetProperty(ref _filteredPollList, value);
        }

        public int FilteredCount
        {
            get => _filteredCount;
            set => SetProperty(ref _filteredCount, value);
        }

        public ICommand AppVersionTappedCommand
        {
            get => _appVersionTappedCommand;
            set => SetProperty(ref _appVersionTappedCommand, value);
        }

        public string SearchText
        {
            get => _searchText;
            set => SetProperty(ref _searchText, value);
        }

        /// <summary>
        /// Every dependency kept in a field is null-checked here, so a missing registration fails
        /// when the view model is built rather than later in a handler.
        /// </summary>
        public TasksHomeViewModel(
            Info info,
            IMessagingService msgService,
            EnumeratorService enumeratorService,
            NetworkService networkService,
            IPackageInfo packInfo,
            IDeviceService deviceService,
            IDeviceInfo deviceInfo,
            IAccessibilityServicePermissions audioRecordingPermissions,
            InterviewerAppService interviewerAppService,
            InterviewProcess loadPageController,
            InterviewerPollManager interviewerPollManager,
            SurveyCacher surveyCacher,
            SurveySyncController surveySyncController,
            AppPeriodicCheckService appPeriodicService
        ) : base(info, msgService, enumeratorService, networkService, surveySyncController)

        {
            _firstLoad = true;

            _packInfo = packInfo ?? throw new ArgumentNullException(nameof(packInfo));
            _msgService = msgService ?? throw new ArgumentNullException(nameof(msgService));
            _deviceService = deviceService ?? throw new ArgumentNullException(nameof(deviceService));
            _deviceInfo = deviceInfo ?? throw new ArgumentNullException(nameof(deviceInfo));
            _audioRecordingPermissions = audioRecordingPermissions ??
                                         throw new ArgumentNullException(nameof(audioRecordingPermissions));
            _networkService = networkService ?? throw new ArgumentNullException(nameof(networkService));
            _interviewerAppService =
                interviewerAppService ?? throw new ArgumentNullException(nameof(interviewerAppService));
            _interviewerPollManager =
                interviewerPollManager ?? throw new ArgumentNullException(nameof(interviewerPollManager));
            _interviewProcess = loadPageController ?? throw new ArgumentNullException(nameof(loadPageController));
            _surveyCacher = surveyCacher ?? throw new ArgumentNullException(nameof(surveyCacher));
            _surveySyncController =
                surveySyncController ?? throw new ArgumentNullException(nameof(surveySyncController));
            _appPeriodicService = appPeriodicService ?? throw new ArgumentNullException(nameof(appPeriodicService));
            // Commands are built once in the constructor, so their bindings stay stable for the
            // life of the view model.
            RefreshCommand = new Command(() => RefreshAction());
            OfflineCommand = new Command(() => OfflineAction());
            PollTappedCommand = new Command(obj => PollTappedAction(obj));
            // The search handler is passed through the Debounce extension with 800 before being
            // exposed, so typing does not start a merge on every single keystroke.
            OnSearchTextChanged =
                ((Action<object, TextChangedEventArgs>) ((obj, args) => SearchTextChangedAction(obj, args)))
                .Debounce(800);
        }

        /// <summary>
        /// Subscriptions made here must stay paired with the Unsubscribe calls in OnDisappearing,
        /// or handlers would stay attached to this instance after the page is gone.
        /// </summary>
        public override void OnAppearing()
        {
            base.OnAppearing();
            _msgService.Subscribe<AppActionMessage>(this, AppActionHandler);
            _msgService.Subscribe<AppPollRefreshNeeded>(this, AppPollUpdateNeededHandler);
            _msgService.Subscribe<AppUpgradeNeeded>(this, AppUpgradeNeededHandler);
            // Run on every appearance so the version link tracks the latest upgrade state from the
            // periodic check service.
            UpdateVersionLink();
        }

        /// <summary>
        /// The first show per app run checks for debug flags; every path out of that check then
        /// calls OnShow again, and because the flag is already set the second call takes the normal
        /// refresh branch.
        /// </summary>
        public override void OnShow()
        {
            base.OnShow();
            // The app-wide flag is set before any dialog appears, so the recursive OnShow calls
            // cannot show the debug warning a second time.
            if (CatiApp.DebugWarningChecked == false)
            {
                CatiApp.DebugWarningChecked = true;
                var showedAlert = false;
                if (CatiApp.Config.AreDebugFlagsSet())
                {
                    var currentDebugFlags = CatiApp.Config.GetDebugFlagsString();
                    var message =
                        "Debug flags are set and this application was built in release mode. This can hurt the speed and reliability of the application.\n\n<b>Set Debug Flags:</b>\n" +
                        currentDebugFlags + "\n\nWould you like to reset the debug flags?";
                    // All three callbacks end in OnShow, so the list still loads whether the user
                    // resets the flags, declines, or closes the dialog.
                    Alerts.ShowAcceptDenyErrorDialog(Page, QuickTranslate.DialogError, message,
                        QuickTranslate.DialogYes, QuickTranslate.DialogNo,
                        () =>
                        {
                            CatiApp.Config.ResetDebugFlags();
                            // The reset flags are saved so the warning does not come back on the
                            // next launch.
                            _interviewerAppService.SaveCatiDebugSettings(CatiApp.Config);
                            OnShow();
                        }, () => OnShow(), () => OnShow(), true);
                    showedAlert = true;
                }

                if (!showedAlert)
                {
                    OnShow();
                }
            }
            else
            {
                // A pending RefreshDataOnShow triggers a blocking refresh from the server;
                // otherwise only the cached list is merged and the upgrade timer is checked.
                if (RefreshDataOnShow)
                {
                    RefreshDataOnShow = false;

                    RefreshAction(true);
                }
                else
                {
                    // retry is true, so a merge asked for while the page is busy is tried again a
                    // second later rather than dropped.
                    UpdateSurveyList(true);
                    ShowUpgradeDialogIfNeeded();
                }
            }
        }

        public override void OnHide()
        {
            base.OnHide();
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();
            _msgService.Unsubscribe<AppActionMessage>(this);
            _msgService.Unsubscribe<AppPollRefreshNeeded>(this);
            _msgService.Unsubscribe<AppUpgradeNeeded>(this);
        }

        /// <summary>
        /// Only Refresh does anything; the listed actions and any values not listed fall through
        /// without effect.
        /// </summary>
        private void AppActionHandler(IMessagingService msgService, AppActionMessage msg)
        {
            switch (msg.AppAction)
            {
                case AppAction.Enter:
                case AppAction.UpdateInfoFlow:
                case AppAction.UpdateCallbackCount:
                case AppAction.BackButton:
                case AppAction.LogOut:
                    break;
                case AppAction.Refresh:
                    // Sent to a background thread, but RefreshAction moves itself back onto the UI
                    // thread before it touches any state.
                    ThreadHelper.RunOffUiThread(() => RefreshAction());
                    break;
            }
        }

        private void AppPollUpdateNeededHandler(IMessagingService msgService, AppPollRefreshNeeded msg)
        {
            // The merge is queued on the UI thread, and the acknowledgement below runs straight
            // away, without waiting for that merge to finish.
            ThreadHelper.RunOnUiThread(() => UpdateSurveyList(true));
            _appPeriodicService.AcknowledgePollsUpdate();
        }

        /// <summary>
        /// Shows the upgrade dialog, records the notice as acknowledged and refreshes the version
        /// link to match.
        /// </summary>
        private void AppUpgradeNeededHandler(IMessagingService msgService, AppUpgradeNeeded msg)
        {
            ThreadHelper.RunOnUiThread((async () => await AppVersionTappedAsync()));
            _appPeriodicService.AcknowledgeUpgradeNeeded();
            UpdateVersionLink();
        }

        /// <summary>
        /// Taps are ignored while busy, so a second tap cannot start another load while one is in
        /// progress.
        /// </summary>
        private void PollTappedAction(object obj)
        {
            if (IsBusy)
            {
                return;
            }

            if (obj is PollDisplay pd)
            {
                // A poll whose context is not cached for this id and version is downloaded first,
                // and the interview only starts in the download callback.
                if (!_surveyCacher.IsPollContextDownloaded(pd.PollId, pd.PollVersion))
                {
                    _interviewProcess.DownloadSurvey(Page, pd.PollId, pd.PollVersion,
                        (context) =>
                        {
                            // The callback may arrive on any thread, so IsBusy is set on the UI
                            // thread and the load is then pushed back off it.
                            ThreadHelper.RunOnUiThread(() =>
                            {
                                IsBusy = true;
                                ThreadHelper.RunOffUiThread(async () =>
                                    await _interviewProcess.LoadInterviewAsync(this, pd.Poll, pd));
                            });
                        });
                    return;
                }

                // The context is already cached, so the screen is marked busy and the interview
                // load starts at once off the UI thread.
                IsBusy = true;
                ThreadHelper.RunOffUiThread(async () =>
                    await _interviewProcess.LoadInterviewAsync(this, pd.Poll, pd));
            }
        }

        private void SearchTextChangedAction(object obj, TextChangedEventArgs args)
        {
            ThreadHelper.RunOnUiThread(() => { ApplyAndMergeFilter(); });
        }

        /// <summary>
        /// Builds the upgrade dialog and returns both the dialog and the background wrapper that
        /// holds it; the caller shows the wrapper. Calling it also acknowledges the upgrade notice.
        /// </summary>
        private async Task<Tuple<DialogCatiBase, View>> CreateUpdateDialogAsync()
        {
            _appPeriodicService.AcknowledgeUpgradeNeeded();
            // If local entries have not been transferred yet, the dialog offers Close and Sync
            // instead of Update, so the user syncs before installing a new version.
            bool hasPendingTransfers = await _surveySyncController.HasPendingTransfersAsync();

            string message;
            View buttonsView;
            if (hasPendingTransfers)
            {
                message = Translate.GetTranslation("dialog.app_version_warning_msg",
                    "You are not on the latest version of the application. Please <strong>make sure your entries are all synced</strong> and then download the latest version of the application.<br /><br />Please remember that any un-synced entries will be lost if you do not sync first before updating/logging out of the app.");
                // A two-column grid gives Close and Sync equal width, with Close in column 0 and
                // Sync in column 1.
                var buttons = new Grid
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Start,
                    ColumnDefinitions =
                    {
                        new ColumnDefinition {Width = GridLength.Star},
                        new ColumnDefinition {Width = GridLength.Star},
                    },
                    RowDefinitions =
                    {
                        new RowDefinition {Height = GridLength.Auto},
                    },
                    Children =
                    {
                        {
                            new Button
                            {
                                HorizontalOptions = LayoutOptions.Center,
                                VerticalOptions = LayoutOptions.Center,
                                Margin = DialogCatiLoadingProgress.DefaultButtonMarginValue,
                                BackgroundColor = AppResourceConstants.ButtonNotPreferredColor,
                                TextColor = AppResourceConstants.PrimaryWhite,
                                Text = QuickTranslate.DialogClose,
                                Command = new Command(Alerts.CreateDialogCloseAction(Page, null))
                            },
                            0, 0
                        },
                        {
                            new Button
                            {
                                HorizontalOptions = LayoutOptions.Center,
                                VerticalOptions = LayoutOptions.Center,
                                Margin = DialogCatiLoadingProgress.DefaultButtonMarginValue,
                                BackgroundColor = AppResourceConstants.ButtonProceedColor,
                                TextColor = AppResourceConstants.PrimaryWhite,
                                Text = Translate.GetTranslation("dialog.sync", "Sync"),
                                Command = new Command(Alerts.CreateDialogCloseAction(Page, async () => await SyncActionAsync()))
                            },
                            1, 0
                        },
                    }
                };
                buttonsView = buttons;
            }
            else
            {
                message = Translate.GetTranslation("dialog.update_message",
                    "You are not on the latest version of the application.");
                var updateButton = new Button
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = DialogCatiLoadingProgress.DefaultButtonMarginValue,
                    BackgroundColor = AppResourceConstants.ButtonProceedColor,
                    TextColor = AppResourceConstants.PrimaryWhite,
                    Text = Translate.GetTranslation("dialog.update_now",
                        "Update Now"),
                    Command = new Command(
                        Alerts.CreateDialogCloseAction(Page, async () => await UpdateActionAsync())),
                };

                buttonsView = updateButton;
            }

            // Both branches share this message body, which is rendered as HTML inside a scroll
            // view so long translated text stays readable.
            var labelHtml = new LabelHtmlSimple
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Start,
                Html = message,
                LineBreakMode = LineBreakMode.WordWrap,
                Margin = new Thickness(0, 5, 0, 5)
            };
            var scrollViewSyncMessage = new ScrollView
            {
                Margin = new Thickness(10, 0, 10, 0),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                VerticalScrollBarVisibility = ScrollBarVisibility.Always,

                // Fix for overlapping on the xamarin custom renders 
                Padding = new Thickness(0, 0, 10, 0),
            };
            scrollViewSyncMessage.Content = labelHtml;
            DialogCatiBase updateDialog = Alerts.CreateDialogCatiBase(
                Page,
                Translate.GetTranslation("dialog.app_version_warning_title",
                    "Old version of the application"),
                "DialogConfirmWarn",
                body: scrollViewSyncMessage,
                nav: buttonsView, onCloseAction: () => Log.Info("Close Update Action"),
                // Hide Cancel button as cancel is making task list open and causes user issues
                showCloseButton: false
            );

            // The dialog is placed in a background view, and that wrapper is the view the caller
            // passes to ShowCustomAlert.
            ContentView _wrapper = Alerts.CreateDialogBackground(null);
            _wrapper.Content = updateDialog;

            return new Tuple<DialogCatiBase, View>(updateDialog, _wrapper);
        }

        /// <summary>
        /// Returns true and does nothing else, so the base back-button behaviour is not run on this
        /// page.
        /// </summary>
        public override bool OnBackButton()
        {

            return true;
        }

        /// <summary>
        /// Does nothing until the periodic service's upgrade timer has expired; after that it
        /// either shows the dialog or just acknowledges when no notice is pending, which restarts
        /// the cycle.
        /// </summary>
        private void ShowUpgradeDialogIfNeeded()
        {
            if (!_appPeriodicService.HasUpgradeTimerExpired())
            {
                return;
            }

            if (_appPeriodicService.IsUpgradeNotificationAvailable)
            {
                ThreadHelper.RunOnUiThread((async () => await AppVersionTappedAsync()));
            }
            else
            {
                _appPeriodicService.AcknowledgeUpgradeNeeded();
            }
        }

        /// <summary>
        /// Sets the version-link command to null when there is neither a pending upgrade notice nor
        /// the config link; otherwise it creates the command once and keeps reusing it.
        /// </summary>
        private void UpdateVersionLink()
        {
            if (!_appPeriodicService.IsUpgradeNotificationAvailable && !CatiApp.Config.ShowUpgradeLink)
            {
                AppVersionTappedCommand = null;
                return;
            }

            if (AppVersionTappedCommand != null)
            {
                return;
            }

            AppVersionTappedCommand = new Command((async () => await AppVersionTappedAsync()));
        }

        /// <summary>
        /// The same check runs again at tap time, because the upgrade state may have changed after
        /// the command was created.
        /// </summary>
        private async Task AppVersionTappedAsync()
        {
            if (_appPeriodicService.IsUpgradeNotificationAvailable || CatiApp.Config.ShowUpgradeLink)
            {
                var updateDialog = await CreateUpdateDialogAsync();
                Page.ShowCustomAlert(updateDialog.Item2);
            }
        }

        /// <summary>
        /// Fetches the poll list from the server, then merges it on the UI thread; blockScreen
        /// picks whether IsBusy or Reloading marks the work, and the same flag is cleared at the
        /// end.
        /// </summary>
        public void RefreshAction(bool blockScreen = false)
        {
            // Calls from other threads are sent back to the UI thread, so the IsBusy and Reloading
            // checks and updates always happen there.
            if (!ThreadHelper.OnUiThread)
            {
                ThreadHelper.RunOnUiThread(() => RefreshAction(blockScreen));
                return;
            }

            // Any refresh already in progress, blocking or not, makes this call return without
            // doing anything.
            if (IsBusy || Reloading)
            {
                return;
            }

            if (blockScreen)
            {
                IsBusy = true;
            }
            else
            {
                Reloading = true;
            }

            ThreadHelper.RunOffUiThread(async () =>
            {
                try
                {
                    Response resp = await _interviewerPollManager.RefreshPollListAsync();

                    ThreadHelper.RunOnUiThread(() =>
                    {
                        try
                        {
                            // The merge runs even when the request fails, so any poll list the
                            // manager holds is still shown.
                            ApplyMergeFilterAndCheckPermissionsOnUiThread();

                            // A failure shows a network error dialog only for blocking refreshes;
                            // a background reload just logs a warning.
                            if (resp.IsSuccess() == false)
                            {
                                if (blockScreen)
                                {
                                    Alerts.ShowNetworkError(Page, resp);
                                }
                                else if (Reloading)
                                {
                                    Log.Warning("Error updating the list");
                                }
                            }
                        }
                        finally
                        {
                            // Clears only the flag that this call set, so a blocking and a
                            // non-blocking refresh never clear each other's state.
                            if (blockScreen)
                            {
                                IsBusy = false;
                            }
                            else
                            {
                                Reloading = false;
                            }
                        }
                    });
                }
                catch (Exception e)
                {
                    // An exception from the fetch skips the UI callback, so the flag is cleared
                    // here instead, or the page would stay marked busy or reloading.
                    Log.Error("Error while refreshing the poll list", e);
                    ThreadHelper.RunOnUiThread(()  =>
                    {
                        if (blockScreen)
                        {
                            IsBusy = false;
                        }
                        else
                        {
                            Reloading = false;
                        }
                    });
                }
            });
        }

        /// <summary>
        /// Shows a loading dialog that the progress tracker updates, transfers all unsynced
        /// entries, then shows a Finished popup and closes the dialog.
        /// </summary>
        private async Task SyncActionAsync()
        {
            IProgressUpdate progress = new ProgressDisplaySync(
                    Alerts.ShowLoadingDialogWarn(Page,
                        Translate.GetTranslation("dialog.syncing_progress_title",
                            "Syncing Entries"),
                        Translate.GetTranslation("dialog.syncing_progress_msg_html",
                            "Your entries are being synced. Please wait until the progress bar shows this is completed and then press \"Update Now\" to update the app."),
                        _networkService.HasInternet)
                );

            await _surveySyncController.TransferAllUnsyncedDataAsync(progress);

            _deviceService.DevicePopup(Translate.GetTranslation("common.finished",
                "Finished"), PopUpTime.Long);
            Page.HideAlert();
        }

        private Task UpdateActionAsync()
        {
            return LaunchWebLinkDownload();
        }

        private async Task LaunchGalaxyStore()
        {
            await _deviceService.LaunchUriAsync("https://apps.samsung.com/appquery/appDetail.as?appId=com.garmeria.quaviviointerviewer");
        }

        private async Task LaunchGooglePlayStore()
        {
            await _deviceService.LaunchStoreAsync(_packInfo.StoreId);
        }

        private async Task LaunchWebLinkDownload()
        {
            await _deviceService.LaunchUriAsync("https://www.interviewer-downloads.example/interviewer-application");
        }

        /// <summary>
        /// Opens the case log page through the messaging service, delivered on the calling thread.
        /// </summary>
        public void OfflineAction()
        {
            var m = new PageLoadMessage(PageLoad.CaseLog, null);
            _msgService.Send(m, GarmeRia.Messaging.Common.Model.MessagingThread.SAME);
        }

        /// <summary>
        /// Merges the cached poll list on the UI thread when the page is idle; while busy it can
        /// retry once a second until the page is free.
        /// </summary>
        public void UpdateSurveyList(bool retry = false)
        {
            if (!IsBusy)
            {
                ThreadHelper.RunOnUiThread(() =>
                {
                    IsBusy = true;
                    ApplyMergeFilterAndCheckPermissionsOnUiThread();
                    // A merge here counts as the periodic poll update, so an expired polls timer
                    // is acknowledged rather than causing another refresh.
                    if (_appPeriodicService.HasUpdatePollsTimerExpired())
                    {
                        _appPeriodicService.AcknowledgePollsUpdate();
                    }

                    // IsBusy is cleared as soon as the merge is queued, even though the merge
                    // itself runs in another UI-thread callback.
                    IsBusy = false;
                });

                return;
            }

            if (IsBusy && retry && _cancelSurveyListUIUpdate == null)
            {
                ThreadHelper.RunOffUiThread(async () =>
                {
                    await Task.Delay(1000);
                    ThreadHelper.RunOnUiThread(() => UpdateSurveyList(retry));
                });
            }
        }

        /// <summary>
        /// The permission check runs only once, after the first merge, and its completion callback
        /// then checks for an upgrade prompt.
        /// </summary>
        private void ApplyMergeFilterAndCheckPermissionsOnUiThread()
        {
            ThreadHelper.RunOnUiThread(async () =>
            {
                ApplyAndMergeFilter();
                if (_firstLoad)
                {
                    _firstLoad = false;
                    await Alerts.CheckAndRequestPermissionsAsync(Page, _deviceService, _audioRecordingPermissions,
                        ShowUpgradeDialogIfNeeded);
                }
            });
        }

        /// <summary>
        /// Brings FilteredPollList in line with the manager's list by editing it in place, which
        /// needs both lists in ascending PollId order. For example, current [1,3,5] and new
        /// [3,4,5,7]: 1 is removed, 3 matches, 4 is inserted before 5, 5 matches, 7 is appended,
        /// giving [3,4,5,7].
        /// </summary>
        private void ApplyAndMergeFilter()
        {
            IList<PollDisplay> polls = _interviewerPollManager.GetPollDisplayList();
            if (polls == null)
            {
                return;
            }

            // ActivePollCount is the total before any search filter, while FilteredCount below
            // holds what is left after it.
            ActivePollCount = polls.Count;
            if (!string.IsNullOrEmpty(SearchText))
            {
                // The search ignores case for names and matches any part of the poll id written as
                // text, so "12" matches poll 112.
                var search = SearchText.ToLowerInvariant();
                polls = _interviewerPollManager.GetPollDisplayList()
                    .Where(ap => ap.Name.ToLowerInvariant().Contains(search) ||
                                 ap.PollId.ToString().Contains(search))
                    .ToList();
            }

            var i = 0;
            var j = 0;

            string guid = Guid.NewGuid().ToString();
            // Stores this pass's token; an overlapping later call replaces it, and this loop then
            // stops so the two passes do not edit the list at the same time.
            _filterGuid = guid;

            // i walks the displayed list and j walks the new list; each step either matches,
            // removes, inserts or appends, and the loop ends once both reach their end.
            while (i <= FilteredPollList.Count && j <= polls.Count)
            {
                if (_filterGuid != guid)
                {
                    break;
                }

                if (i == FilteredPollList.Count && j == polls.Count)
                {
                    break;
                }

                if (i < FilteredPollList.Count && j < polls.Count)
                {
                    if (FilteredPollList[i].PollId == polls[j].PollId)
                    {
                        // Entries with the same id are replaced only when the version differs, so
                        // other changes to a poll with the same version are not shown until its
                        // version changes.
                        if (FilteredPollList[i].PollVersion != polls[j].PollVersion)
                        {
                            FilteredPollList[i] = polls[j];
                        }

                        i++;
                        j++;
                    }
                    else if (FilteredPollList[i].PollId < polls[j].PollId)
                    {
                        // The displayed id is lower than the next new id, so that poll is no
                        // longer in the list; i stays where it is because the next item moves down
                        // into position i.
                        FilteredPollList.RemoveAt(i);
                    }
                    else if (FilteredPollList[i].PollId > polls[j].PollId)
                    {
                        // The new id comes before the displayed one, so it is inserted at i, and
                        // both indexes move past it.
                        FilteredPollList.Insert(i, polls[j]);
                        i++;
                        j++;
                    }
                }
                else if (i == FilteredPollList.Count && j < polls.Count)
                {
                    FilteredPollList.Add(polls[j]);
                    i++;
                    j++;
                }
                else if (i < FilteredPollList.Count && j == polls.Count)
                {
                    // New polls are used up, so any displayed entries left over are removed one by
                    // one from position i.
                    FilteredPollList.RemoveAt(i);
                }
            }
            FilteredCount = FilteredPollList.Count;
        }
    }
}
