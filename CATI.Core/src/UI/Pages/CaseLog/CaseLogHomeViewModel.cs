/*
 * Drives a paged list of case logs that can be filtered by project, and the upload of pending
 * transfers. OnLoad installs an infinite-scroll collection whose OnLoadMore calls GetCaseLogList.
 * GetCaseLogList requests the next PageSize items at an offset equal to the number already shown,
 * and decides when paging stops. OnAppearing marks a full refresh and sets IsBusy. OnShow then
 * reloads the projects and, when a refresh is marked, tries the upload if online, clears cached
 * data and the list, and loads the first page. Picking a project in the search dialog, or a manual
 * refresh, clears the list and reloads it the same way.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using CATI.Core.Messages;
using CATI.Core.Network;
using CATI.Core.Services;
using CATI.Core.Storage;
using CATI.Core.UI.Components;
using CATI.Core.UI.Pages.Shared;
using GarmeRia.AudioRecording.Services;
using GarmeRia.Core;
using GarmeRia.Device.Extensions;
using GarmeRia.Device.Services;
using GarmeRia.InversionOfControl.Common;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Network.Common.Models;
using GarmeRia.Network.Common.Services;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Survey.Storage;
using GarmeRia.Package.Translator;
using GarmeRia.UI.Common.Extensions;
using GarmeRia.UI.PagesWithSubviews.Pages;
using GarmeRia.UI.PagesWithSubviews.Services;
using Xamarin.CommunityToolkit.Core;
using Xamarin.Forms;
using Xamarin.Forms.Extended;

namespace CATI.Core.UI.Pages.CaseLog
{
    public class CaseLogHomeViewModel : CatiBodyViewModelBase
    {
        private readonly IViewFactory _viewFactory;
        private readonly IInversionOfControl _ioc;
        private readonly IMessagingService _msgService;
        private readonly IDeviceService _deviceService;
        private readonly IAccessibilityServicePermissions _audioRecordingPermissions;
        private readonly NetworkService _networkService;
        private readonly INetworkSettings _networkSettings;
        private readonly IRestService _restService;
        private readonly EnumeratorService _enumeratorService;
        private readonly SurveyCacher _surveyCacher;
        private readonly SurveyProcessor _surveyProcessor;
        private readonly InterviewerPollManager _catiPollManager;
        private readonly SurveySyncController _surveySyncController;
        /// <summary>
        /// Set true by OnAppearing and reset by OnShow, which uses it to choose between a full
        /// reload and reloading only the project list.
        /// </summary>
        public bool RefreshDataOnShow { get; set; }

        /// <summary>
        /// Stays -1 until the first page request finishes; GetCaseLogList then sets it to the items
        /// already listed plus the new page.
        /// </summary>
        private int _caseLogCount = -1;

        public ICommand SyncDataCommand { get; }
        public ICommand OfflineCommand { get; }
        public ICommand SearchCommand { get; }
        public ICommand CaseLogTappedCommand { get; }
        /// <summary>
        /// Number of case logs requested per page, 10 from the constructor; GetCaseLogList also
        /// stops paging when the response's TotalItems is below it.
        /// </summary>
        private int _pageSize;
        public int PageSize { get => _pageSize; set => this.SetProperty(ref _pageSize, value); }

        private PastPollRecord _selectedProject;
        public PastPollRecord SelectedProject
        {
            get => _selectedProject;
            set
            {
                // SetProperty returns true only on a change, so picking the same project again
                // does not reload. The list is cleared and OnCanLoadMore re-enabled because an
                // earlier page may have disabled it; the reload then starts at offset 0 because
                // Count is 0.
                if (this.SetProperty(ref _selectedProject, value))
                {
                    FilteredCaseLogList.Clear();
                    FilteredCaseLogList.OnCanLoadMore = () => true;
                    ThreadHelper.ForceOnUiThread(async () =>
                    {
                        IsBusy = true;
                        try
                        {
                            await ApplyAndMergeFilterAsync();
                        }
                        finally
                        {
                            IsBusy = false;
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Indicator used by a non-blocking refresh; while it or IsBusy is set, RefreshActionAsync
        /// does nothing.
        /// </summary>
        private bool _reloading;

        public bool Reloading
        {
            get => _reloading;
            set => this.SetProperty(ref _reloading, value);
        }

        public int CaseLogCount
        {
            get => _caseLogCount;
            set => this.SetProperty(ref _caseLogCount, value);
        }

        /// <summary>
        /// True while a page request is running; set both by OnLoadMore and inside GetCaseLogList.
        /// </summary>
        private bool _isWorking;

        public bool IsWorking
        {
            get => _isWorking; set => SetProperty(ref _isWorking, value);
        }

        /// <summary>
        /// Filled in place by LoadProjectList and handed to the search picker as its searchable
        /// set.
        /// </summary>
        private ObservableCollection<PastPollRecord> _projectSource = new ObservableCollection<PastPollRecord>();
        public ObservableCollection<PastPollRecord> ProjectsSource { get => _projectSource; set => SetProperty(ref _projectSource, value); }


        private InfiniteScrollCollection<CaseLogDisplay> _filteredCaseLogList = new InfiniteScrollCollection<CaseLogDisplay>();
        public InfiniteScrollCollection<CaseLogDisplay> FilteredCaseLogList { get => _filteredCaseLogList; private set => SetProperty(ref _filteredCaseLogList, value); }

        public CaseLogHomeViewModel(Info info, IInversionOfControl ioc, IViewFactory viewFactory, IMessagingService msgService, IDeviceService deviceService,
            IAccessibilityServicePermissions audioRecordingPermissions, NetworkService networkService, InterviewerPollManager catiPollManager, EnumeratorService enumeratorService,
            SurveyCacher surveyCacher, SurveyProcessor surveyProcessor, IRestService restService, INetworkSettings networkSettings, SurveySyncController surveySyncController)
            : base(info, msgService, enumeratorService, networkService, surveySyncController)
        {
            _ioc = ioc ?? throw new ArgumentNullException(nameof(ioc));
            _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
            _msgService = msgService ?? throw new ArgumentNullException(nameof(msgService));
            _deviceService = deviceService ?? throw new ArgumentNullException(nameof(deviceService));
            _audioRecordingPermissions = audioRecordingPermissions ?? throw new ArgumentNullException(nameof(audioRecordingPermissions));
            _networkService = networkService ?? throw new ArgumentNullException(nameof(networkService));
            _catiPollManager = catiPollManager ?? throw new ArgumentNullException(nameof(catiPollManager));
            _enumeratorService = enumeratorService ?? throw new ArgumentNullException(nameof(enumeratorService));
            _surveyCacher = surveyCacher ?? throw new ArgumentNullException(nameof(surveyCacher));
            _surveyProcessor = surveyProcessor ?? throw new ArgumentNullException(nameof(surveyProcessor));
            _restService = restService ?? throw new ArgumentException(nameof(restService));
            _networkSettings = networkSettings ?? throw new ArgumentNullException(nameof(networkSettings));
            _surveySyncController = surveySyncController ?? throw new ArgumentNullException(nameof(surveySyncController));
            // The sync command refreshes without blocking the screen, so it shows Reloading rather
            // than IsBusy.
            SyncDataCommand = new Command(async () => await RefreshActionAsync());
            OfflineCommand = new Command(OfflineAction);
            SearchCommand = new Command(SearchAction);
            CaseLogTappedCommand = new Command((obj) => CaseLogTappedAction(obj));
            PageSize = 10;
        }

        /// <summary>
        /// Replaces the collection with one that has a load handler; the collection built by the
        /// field initializer has none. Clearing IsBusy after each page is what ends the busy state
        /// set by OnAppearing or the SelectedProject setter.
        /// </summary>
        void SetFilteredCaseLogList()
        {
            FilteredCaseLogList = new InfiniteScrollCollection<CaseLogDisplay>()
            {
                OnLoadMore = async () =>
                {
                    IsWorking = true;
                    IEnumerable < CaseLogDisplay> ret = await GetCaseLogList();
                    IsWorking = false;
                    IsBusy = false;
                    return ret;
                }
            };
        }

        /// <summary>
        /// Returns without work while IsBusy or Reloading is set. blockScreen chooses which of the
        /// two flags is raised, and the finally block lowers the same flag even when the update
        /// throws.
        /// </summary>
        async Task RefreshActionAsync(bool blockScreen = false)
        {
            if (!IsBusy && !Reloading)
            {
                if (blockScreen)
                {
                    ThreadHelper.RunOnUiThread(() => IsBusy = true);
                }
                else
                {
                    ThreadHelper.RunOnUiThread(() => Reloading = true);
                }
                try
                {
                    await UpdateFilterCaseLogListAsync();
                }
                finally
                {
                    if (blockScreen)
                    {
                        ThreadHelper.RunOnUiThread(() => IsBusy = false);
                    }
                    else
                    {
                        ThreadHelper.RunOnUiThread(() => Reloading = false);
                    }
                }
            }
        }

        /// <summary>
        /// Pending transfers are uploaded only when online, and an upload failure is logged without
        /// stopping the reload. The poll manager's cache is cleared before the list, so the first
        /// page is fetched again rather than served from cached data.
        /// </summary>
        async Task UpdateFilterCaseLogListAsync()
        {
            if (_networkService.HasInternet)
            {
                try
                {
                    await SyncUnsyncedRecords();
                }
                catch (Exception ex)
                {
                    Log.Error("Failed to sync data", ex);
                }
            }

            _catiPollManager.ClearCachedCaseLogData();
            FilteredCaseLogList.Clear();
            FilteredCaseLogList.OnCanLoadMore = () => true;
            await ApplyAndMergeFilterAsync();
        }

        /// <summary>
        /// Does nothing while IsBusy is true. Otherwise it uploads each pending transfer in turn,
        /// counts successes and failures, and shows one result dialog at the end.
        /// </summary>
        async Task SyncUnsyncedRecords()
        {
            if (IsBusy)
            {
                return;
            }

            // Either dialog callback cancels this source; the token is checked before each record
            // and is also passed to the transfer itself.
            CancellationTokenSource cancellationSource = new CancellationTokenSource();
            CancellationToken cancellationToken = cancellationSource.Token;

            int success = 0;
            int failure = 0;
            try
            {
                IList<TransferRecord> transferRecords = await _surveySyncController.GetPendingTransfersAsync();
                int count = transferRecords.Count;
                for (int i = 0; i < count && !cancellationToken.IsCancellationRequested; ++i)
                {
                    TransferRecord tr = transferRecords[i];

                    // For the third of five records after one failure, the progress text reads "3
                    // / 5", a line break, then "1 Failed".
                    string progressText = $"{i + 1} / {count}";
                    if (failure > 0)
                    {
                        progressText += $"\n{failure} Failed";
                    }

                    Log.Info($"Transfering {progressText} of {count} with {failure} failed");
                    string interviewTitle = Translate.GetTranslation("dialog.syncing_progress_title", "Syncing Entries");
                    string progressInfo = Translate.GetTranslation("dialog.uploading", "Uploading");
                    progressInfo += $" {progressText}";
                    // A new loading dialog is shown for each record; its cancel and dismiss
                    // callbacks both request cancellation.
                    var progressUpdateCb = new ProgressDisplaySync(Alerts.ShowLoadingDialogInfo(Page, interviewTitle, progressInfo, _networkService.HasInternet, QuickTranslate.DialogCancel,
                        () => cancellationSource.Cancel(false), () => cancellationSource.Cancel(false)));
                    
                    ResponseString response = await _surveySyncController.TransferDataAsync(tr, progressUpdateCb, cancellationToken);
                    if (response.IsSuccess())
                    {
                        success++;
                    }
                    else
                    {
                        failure++;
                        Log.Info($"HttpCode {response.HttpCode}, Exception: {response.NetworkEx?.GetType().ToString()} {response.NetworkEx?.Message}");
                    }
                }

                // After a cancel, or when nothing was pending, no result dialog is shown and only
                // IsBusy is cleared.
                if (cancellationToken.IsCancellationRequested || count == 0)
                {
                    ThreadHelper.RunOnUiThread(() => IsBusy = false);
                    return;
                }

                // Success is reported only when every record succeeded. Otherwise, for example
                // with two failures out of five, the message is the "Failed" text followed by "2 /
                // 5".
                if (success == count)
                {
                    string strSuccess = Translate.GetTranslation("common.success", "Success");
                    Alerts.ShowConfirmInfoDialog(Page, "", strSuccess, QuickTranslate.DialogOk);
                }
                else
                {
                    string strFailed = Translate.GetTranslation("common.failed", "Failed");
                    var message = $"{strFailed}\n{failure} / {count}";
                    Alerts.ShowConfirmErrorDialog(Page, "", message, QuickTranslate.DialogOk);

                    ThreadHelper.RunOnUiThread(() => IsBusy = false);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to sync data", ex);
                Alerts.ShowUnexpectedError(Page);
            }
        }

        void OfflineAction()
        {
            // Asks for the case log page to be loaded, with no extra parameter.
            _msgService.Send(new PageLoadMessage(PageLoad.CaseLog, null));
        }

        void SearchAction()
        {
            // Runs only when not busy and no alert is already shown. A null project source is
            // logged, but the dialog is still built.
            if (!IsBusy && !Page.HasAlert())
            {
                if (ProjectsSource is null)
                {
                    Log.Error("Can not do filter action because there's nothing to filter by");
                }

                // Each picker row shows the bound item's PublicName.
                var listItemTemplate = new DataTemplate(() =>
                {
                    var label = new Label
                    {
                        HorizontalOptions = LayoutOptions.Fill,
                        VerticalOptions = LayoutOptions.Center,
                        FontSize = 20,
                        TextColor = Color.Black,
                        Padding = new Thickness(5, 10)
                    };

                    label.SetBinding(Label.TextProperty, "PublicName");

                    return new ViewCell { View = label };
                });

                // Cancel clears the filter; setting SelectedProject to null goes through the
                // setter and reloads the unfiltered list if a project was selected.
                var picker = new DialogCatiPicker()
                {
                    Style = Application.Current.GetResourceStyle("DialogPicker"),
                    CloseCommand = new Command(() => Page.HideAlert()),
                    CancelCommand = new Command(() => { SelectedProject = null; Page.HideAlert(); }),
                    ItemTemplate = listItemTemplate
                };

                picker.SetSearchSet(ProjectsSource);
                // Matches by case-insensitive substring on PublicName; items with no name never
                // match.
                picker.IncludeInSearchFunc = (obj, search) =>
                {
                    string lSearch = search?.ToLower();
                    return (obj as PastPollRecord)?.PublicName?.ToLower()?.Contains(lSearch) == true;
                };

                // Selecting a project goes through the SelectedProject setter on the UI thread,
                // which starts the filtered reload, then closes the dialog.
                picker.ItemTappedAction = (obj) =>
                {
                    if (obj is PastPollRecord filter)
                    {
                        Log.Info($"{filter.PublicName} is selected");
                        ThreadHelper.RunOnUiThread(() =>
                        {
                            SelectedProject = filter;
                            Page.HideAlert();
                        });
                    }
                    else
                    {
                        Log.Error("obj is not a type PastPollRecord");
                    }
                };

                ContentView bgdView = Alerts.CreateDialogBackground();
                bgdView.Content = picker;

                // The picker is shown on the alert layer over a dialog background.
                PageController.LoadSubview((int)PageViewType.Alert, bgdView);
            }
        }

        void CaseLogTappedAction(object obj)
        {
            if (obj is CaseLogDisplay cl)
            {
                LoadDetailsView(cl);
            }
        }

        /// <summary>
        /// IsBusy guards against opening two detail views from quick taps and is cleared in finally
        /// once LoadBody returns. Audio players are built only when the item has none yet and has
        /// at least one source, so reopening the same item reuses them. Each source gets its own
        /// media service from the container. Back stores the current body so the details view can
        /// return to it.
        /// </summary>
        void LoadDetailsView(CaseLogDisplay cl)
        {
            if (!IsBusy)
            {
                ThreadHelper.RunOnUiThread(() =>
                {
                    IsBusy = true;
                    try
                    {
                        View view = _viewFactory.GetView<CaseLogDetailsViewModel>((vm) =>
                        {
                            if (cl.AudioPlayers is null && cl.AudioSources != null && cl.AudioSources.Any())
                            {
                                ObservableCollection<CaseLogAudioPlayer> ap = new ObservableCollection<CaseLogAudioPlayer>();
                                foreach (string uri in cl.AudioSources)
                                {
                                    IMediaService ms = _ioc.Get<IMediaService>();
                                    ap.Add(new CaseLogAudioPlayer(ms, _deviceService, uri) { IsApearing = true });
                                }
                                cl.AudioPlayers = ap;
                            }

                            vm.CaseLogDetails = cl;
                            vm.Back = PageController.GetBody();
                        });

                        PageController.LoadBody(view);
                    }
                    finally
                    {
                        IsBusy = false;
                    }
                });
            }
        }

        

        /// <summary>
        /// The base handler runs first, then the list collection is replaced so paging has a load
        /// handler before any page is requested.
        /// </summary>
        public override void OnLoad(PageBase page)
        {
            base.OnLoad(page);


            SetFilteredCaseLogList();
        }

        /// <summary>
        /// Marks a full refresh for the next OnShow. IsBusy stays set until the first page arrives
        /// and OnLoadMore clears it. If it is already set, the change notification is raised again
        /// so the view shows the indicator again.
        /// </summary>
        public override void OnAppearing()
        {
            base.OnAppearing();
            RefreshDataOnShow = true;
            if (IsBusy)
            {
                NotifyWatchers("IsBusy");//Set busy indicator back 
            }
            else
            {
                IsBusy = true;
            }
        }

        /// <summary>
        /// A full refresh loads projects and then the list. A failure there clears IsBusy so the
        /// screen does not stay locked. Otherwise only the project list is reloaded, on the UI
        /// thread.
        /// </summary>
        public override void OnShow()
        {
            base.OnShow();
            Log.Info($"OnShow, Refresh = {RefreshDataOnShow}");
            if (RefreshDataOnShow)
            {
                // Reset before the async work starts, so a repeated OnShow reloads only the
                // projects instead of starting a second full refresh.
                RefreshDataOnShow = false;
                ThreadHelper.RunOnUiThread(async () =>
                {
                    try
                    {
                        await LoadProjectList();
                        await UpdateFilterCaseLogListAsync();
                    }
                    catch
                    {
                        IsBusy = false;
                    }
                });
            }
            else
            {
                ThreadHelper.RunOnUiThread(async () =>
                {
                    await LoadProjectList();
                });
            }
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// The polls are fetched before the collection is touched, so a failed fetch leaves the
        /// existing projects in place. The collection is cleared and refilled in place instead of
        /// replaced, unless it is null.
        /// </summary>
        async Task LoadProjectList()
        {
            try
            {
                IList<PastPollRecord> items = await _catiPollManager.GetPastPollsAsync();

                if (ProjectsSource == null)
                {
                    ProjectsSource = new ObservableCollection<PastPollRecord>();
                }
                else
                {
                    ProjectsSource.Clear();
                }

                foreach (PastPollRecord i in items)
                {
                    ProjectsSource.Add(i);
                }
            }
            catch (Exception ex)
            {
                Log.Warning($"Failed to load projects", ex);
            }
        }

        /// <summary>
        /// Requests the next page through the collection, which calls OnLoadMore and appends the
        /// returned items.
        /// </summary>
        async Task ApplyAndMergeFilterAsync()
        {
            await FilteredCaseLogList.LoadMoreAsync();
        }

        /// <summary>
        /// The offset is the current list count; with 20 items shown and PageSize 10, it requests
        /// 10 items starting at 20. After the list is cleared, the offset is 0.
        /// </summary>
        public async Task<IEnumerable<CaseLogDisplay>> GetCaseLogList()
        {
            ThreadHelper.RunOnUiThread(() => IsWorking = true);
            List<CaseLogDisplay> displayItems = new List<CaseLogDisplay>();
            // -1 means no project filter. It stays -1 when no project is selected or PollId is
            // empty or "-1", and a parsed id of 0 or below is also requested unfiltered. A
            // non-numeric PollId throws from int.Parse and is handled by the catch below.
            int selectedPollId = -1;
            try
            {
                if (SelectedProject != null && !string.IsNullOrEmpty(SelectedProject.PollId) && SelectedProject.PollId != "-1")
                {
                    selectedPollId = int.Parse(SelectedProject.PollId);
                }
                Log.Developer($"Selected Project(PollId) is {selectedPollId}");

                Tuple<ResponseCaseLogList, IEnumerable<Network.CaseLog>> caselogResult;

                if (selectedPollId > 0)
                {
                    caselogResult = await _catiPollManager.RequestCaseLogsAsync(FilteredCaseLogList.Count, PageSize, int.Parse(SelectedProject.PollId));
                }
                else
                {
                    caselogResult = await _catiPollManager.RequestCaseLogsAsync(FilteredCaseLogList.Count, PageSize);
                }
                // Case logs whose UserPollStateId is still waiting to upload are marked
                // "NeedsSync" before being wrapped for display.
                IList<string> unsyncedRecords = await _surveySyncController.GetUnsyncedUserPollStateIdsAsync();
                if (caselogResult.Item2 != null)
                {
                    foreach (Network.CaseLog caseLog in caselogResult.Item2)
                    {
                        if (unsyncedRecords.Contains(caseLog.UserPollStateId))
                        {
                            caseLog.SyncStatus = "NeedsSync";
                        }
                        displayItems.Add(new CaseLogDisplay(caseLog));
                    }
                }
                // Paging stops on a failed response, on an empty page, or when TotalItems is below
                // PageSize (for example 7 against 10). A network error alert appears only if the
                // list already has items, so a failed first page shows no alert.
                if (caselogResult.Item1?.IsSuccess() == false)
                {
                    Log.Info($"{nameof(caselogResult)} request was not successful. Http Code {caselogResult.Item1?.HttpCode ?? 0}", caselogResult.Item1?.NetworkEx);
                    if (FilteredCaseLogList.Count > 0)
                    {
                        ThreadHelper.RunOnUiThread(() => Alerts.ShowNetworkError(Page, caselogResult.Item1));
                    }

                    FilteredCaseLogList.OnCanLoadMore = () => false;
                }
                else if ((caselogResult.Item2?.Count() ?? 0) <= 0)
                {
                    Log.Info($"{nameof(caselogResult)} Item2 count is 0 or less {caselogResult.Item2?.Count() ?? 0}");
                    FilteredCaseLogList.OnCanLoadMore = () => false;
                }
                else if (caselogResult.Item1.TotalItems < PageSize)
                {
                    Log.Info($"This is not a failure. {nameof(caselogResult)} Item1 Total Items less than the {nameof(PageSize)}. Total Items {caselogResult.Item1.TotalItems}. PageSize {PageSize}.");
                    FilteredCaseLogList.OnCanLoadMore = () => false;
                }
            }
            catch (Exception ex)
            {
                // Any exception shows an unexpected-error alert, stops further paging and returns
                // whatever items were built so far.
                Log.Error("Failed to load caselog items", ex);
                ThreadHelper.RunOnUiThread(() => Alerts.ShowUnexpectedError(Page));
                FilteredCaseLogList.OnCanLoadMore = () => false;
            }
            finally
            {
                // The count is taken before the collection appends this page, so it adds the two;
                // with 10 shown and 10 returned, CaseLogCount becomes 20.
                int caselogCount = FilteredCaseLogList.Count() + displayItems.Count;
                ThreadHelper.RunOnUiThread(() =>
                {
                    CaseLogCount = caselogCount;
                    IsWorking = false;
                });
            }

            return displayItems;
        }
    }
}
