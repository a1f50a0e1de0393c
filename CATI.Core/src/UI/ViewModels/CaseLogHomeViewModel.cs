/*
 * Drives a case log screen that pages case log records from the poll manager into an
 * infinite-scroll list, filtered by a project chosen in a searchable picker dialog. On show, the
 * project list is loaded. When RefreshDataOnShow is set, pending survey transfers are uploaded
 * first if the device is online, then the cached case log data is cleared and the list reloads
 * from the first page. Refreshes also come from the sync command and from AppActionMessage refresh
 * messages, which are only handled between OnAppearing and OnDisappearing. IsBusy, Reloading and
 * IsWorking keep work from overlapping and mark busy states, and tapping an item opens a details
 * view with audio players.
 */
using CATI.Core.Messages;
using CATI.Core.Network;
using CATI.Core.Services;
using CATI.Core.Storage;
using CATI.Core.UI.Components;
using CATI.Core.UI.Dialog;
using CATI.Core.UI.Pages;
using GarmeRia.AudioRecording.Services;
using GarmeRia.Core;
using GarmeRia.Device.Extensions;
using GarmeRia.Device.Services;
using GarmeRia.InversionOfControl.Common;
using GarmeRia.Messaging.Common;
using GarmeRia.Messaging.Common.Model;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Network.Common.Models;
using GarmeRia.Network.Common.Services;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Translator;
using GarmeRia.UI.Common;
using GarmeRia.UI.Common.Components;
using GarmeRia.UI.Common.Extensions;
using GarmeRia.UI.PagesWithSubviews.Pages;
using GarmeRia.UI.PagesWithSubviews.Services;
using Xamarin.Forms;
using Xamarin.Forms.Extended;
using Xamarin.Forms.Internals;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace CATI.Core.UI.ViewModels
{
    /// <summary>
    /// Passes the messaging, enumerator, network and sync services to its base view model. IsBusy,
    /// Page and PageController are not declared here and come from the base class chain.
    /// </summary>
    public class CaseLogHomeViewModel : CatiBodyViewModelBase
    {
        private readonly IViewFactory _viewFactory;
        private readonly IInversionOfControl _ioc;
        private readonly IMessagingService _msgService;
        private readonly IDeviceService _deviceService;
        private readonly IAccessibilityServicePermissions _audioRecordingPermissions;
        private readonly NetworkService _networkService;
        /// <summary>
        /// Source of both the project list and the paged case logs. It also holds a case log cache
        /// that UpdateFilterCaseLogListAsync clears before each full reload.
        /// </summary>
        private readonly InterviewerPollManager _catiPollManager;
        private readonly EnumeratorService _enumeratorService;
        private readonly SurveyCacher _surveyCacher;
        private readonly SurveyProcessor _surveyProcessor;
        private readonly IRestService _restService;
        private readonly INetworkSettings _networkSettings;
        /// <summary>
        /// Lists the pending transfers and uploads each one during SyncUnsyncedRecords.
        /// </summary>
        private readonly SurveySyncController _surveySyncController;

        /// <summary>
        /// Used in home view model and caselog view model to make sure we dont do duplicated downloads
        /// </summary>
        public bool RefreshDataOnShow { get; set; }

        /// <summary>
        /// Each command forwards to a private action method, wired up in the constructor.
        /// </summary>
        public ICommand SyncDataCommand { get; }
        public ICommand OfflineCommand { get; }
        public ICommand SearchCommand { get; }
        public ICommand CaseLogTappedCommand { get; }

        /// <summary>
        /// Number of items requested per page. It is also compared with the response's TotalItems
        /// to decide when paging stops.
        /// </summary>
        private int _pageSize;

        public int PageSize
        {
            get
            {
                return _pageSize;
            }
            set
            {
                SetProperty(ref _pageSize, value);
            }
        }

        private PastPollRecord _selectedProject;

        public PastPollRecord SelectedProject
        {
            get
            {
                return _selectedProject;
            }
            set
            {
                // SetProperty returns true only when the value changes, so picking the same
                // project again does not reload. The list is cleared and paging is re-enabled,
                // because an earlier page may have switched OnCanLoadMore off. After that, the
                // first page for the new filter is loaded.
                if (SetProperty(ref _selectedProject, value))
                {
                    FilteredCaseLogList.Clear();
                    FilteredCaseLogList.OnCanLoadMore = () => true;
                    // The load runs on a worker task so the setter returns at once. IsBusy blocks
                    // refreshes and the picker while the page loads, and it is released even if
                    // loading throws.
                    Task.Run(async () =>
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
        /// Stays -1 until the first page request completes, then the finally block in
        /// GetCaseLogList overwrites it after every attempt.
        /// </summary>
        private int _caseLogCount = -1;

        /// <summary>
        /// Set by RefreshActionAsync for non-blocking refreshes. While it is true, further refresh
        /// requests are ignored.
        /// </summary>
        private bool _reloading;
        public bool Reloading
        {
            get
            {
                return _reloading;
            }
            set
            {
                SetProperty(ref _reloading, value);
            }
        }
        /// <summary>
        /// Number of case logs listed so far, updated on the UI thread after each page request.
        /// </summary>
        public int CaseLogCount
        {
            get
            {
                return _caseLogCount;
            }
            set
            {
                SetProperty(ref _caseLogCount, value);
            }
        }

        /// <summary>
        /// True while a page request is in flight. Both the OnLoadMore callback and GetCaseLogList
        /// itself set and clear it.
        /// </summary>
        private bool _isWorking;
        public bool IsWorking
        {
            get
            {
                return _isWorking;
            }
            set
            {
                SetProperty(ref _isWorking, value);
            }
        }

        /// <summary>
        /// Projects offered by the picker dialog. LoadProjectList refills this collection in place
        /// on the UI thread, and creates a new one only when it is null.
        /// </summary>
        private ObservableCollection<PastPollRecord> _projectSource = new ObservableCollection<PastPollRecord>();
        public ObservableCollection<PastPollRecord> ProjectsSource
        {
            get
            {
                return _projectSource;
            }
            set
            {
                SetProperty(ref _projectSource, value);
            }
        }


        /// <summary>
        /// The instance created here has no OnLoadMore callback. OnLoad replaces it through
        /// SetFilteredCaseLogList.
        /// </summary>
        private InfiniteScrollCollection<CaseLogDisplay> _filteredCaseLogList = new InfiniteScrollCollection<CaseLogDisplay>();

        public InfiniteScrollCollection<CaseLogDisplay> FilteredCaseLogList
        {
            get
            {
                return _filteredCaseLogList;
            }
            private set
            {
                SetProperty(ref _filteredCaseLogList, value);
            }
        }

        /// <summary>
        /// Every dependency is required, and a null argument throws before any command is created.
        /// </summary>
        public CaseLogHomeViewModel(
            IInversionOfControl ioc,
            IViewFactory viewFactory,
            IMessagingService msgService,
            IDeviceService deviceService,
            IAccessibilityServicePermissions audioRecordingPermissions,
            NetworkService networkService,
            InterviewerPollManager catiPollManager,
            EnumeratorService enumeratorService,
            SurveyCacher surveyCacher,
            SurveyProcessor surveyProcessor,
            IRestService restService,
            INetworkSettings networkSettings,
            SurveySyncController surveySyncController
            ) : base(msgService, enumeratorService, networkService, surveySyncController)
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

            // The sync command runs a non-blocking refresh, so its progress shows through
            // Reloading rather than IsBusy.
            SyncDataCommand = new Command(async () =>
            {
                await RefreshActionAsync();
            });

            OfflineCommand = new Command(() =>
            {
                OfflineAction();
            });

            SearchCommand = new Command(() =>
            {
                SearchAction();
            });

            // The command parameter is the tapped item, and anything that is not a CaseLogDisplay
            // is ignored.
            CaseLogTappedCommand = new Command((obj) =>
            {
                CaseLogTappedAction(obj);
            });

            // This is the number of case logs requested per page.
            PageSize = 10;
        }

        /// <summary>
        /// Builds a fresh collection whose OnLoadMore callback fetches the next page through
        /// GetCaseLogList. The infinite-scroll collection adds the returned items itself, so
        /// GetCaseLogList only returns them.
        /// </summary>
        private void SetFilteredCaseLogList()
        {
            FilteredCaseLogList = new InfiniteScrollCollection<CaseLogDisplay>
            {
                OnLoadMore = async () =>
                {
                    IsWorking = true;
                    var result = await GetCaseLogList();
                    IsWorking = false;
                    return result;
                }
            };
        }

        /// <summary>
        /// Only AppAction.Refresh is handled. The refresh runs on a worker task, and
        /// RefreshActionAsync drops it if a refresh is already under way.
        /// </summary>
        private void AppActionHandler(IMessagingService msgService, AppActionMessage msg)
        {
            switch(msg.AppAction)
            {
                case AppAction.Refresh:
                    Task.Run(async () =>
                    {
                        await RefreshActionAsync();
                    });
                    break;
            }
        }

        /// <summary>
        /// Does nothing while IsBusy or Reloading is set, so overlapping refreshes are skipped
        /// rather than queued. blockScreen chooses which flag marks the work: IsBusy for a blocking
        /// refresh, Reloading otherwise. The same flag is cleared in the finally block even when
        /// the update throws.
        /// </summary>
        private async Task RefreshActionAsync(bool blockScreen = false)
        {
            if (!IsBusy && !Reloading)
            {
                if (blockScreen)
                {
                    ThreadHelper.RunOnUiThread(() =>
                    {
                        IsBusy = true;
                    });
                }
                else
                {
                    ThreadHelper.RunOnUiThread(() =>
                    {
                        Reloading = true;
                    });
                }
                try
                {
                    await UpdateFilterCaseLogListAsync();
                }
                finally
                {
                    if (blockScreen)
                    {
                        ThreadHelper.RunOnUiThread(() =>
                        {
                            IsBusy = false;
                        });
                    }
                    else
                    {
                        ThreadHelper.RunOnUiThread(() =>
                        {
                            Reloading = false;
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Uploads pending records when online, then reloads the list from the first page. A failed
        /// upload is only logged, so the list still refreshes after sync errors or when offline.
        /// </summary>
        private async Task UpdateFilterCaseLogListAsync()
        {
            if (_networkService.HasInternet)
            {
                try
                {
                    await SyncUnsyncedRecords();
                }
                catch (Exception e)
                {
                    Log.Error("Failed to sync data", e);
                }
            }
            // The cached case log data is dropped so the reload reads fresh data rather than pages
            // cached before the upload.
            _catiPollManager.ClearCachedCaseLogData();
            // Emptying the list makes the next request start at offset 0, because GetCaseLogList
            // uses the current item count as the offset.
            FilteredCaseLogList.Clear();
            FilteredCaseLogList.OnCanLoadMore = () => true;
            await ApplyAndMergeFilterAsync();
        }

        /// <summary>
        /// Uploads each pending transfer one at a time, in the order GetPendingTransfersAsync
        /// returns them, and counts successes and failures. It then reports the outcome in a
        /// dialog. Nothing happens while IsBusy is true.
        /// </summary>
        private async Task SyncUnsyncedRecords()
        {
            if (!IsBusy)
            {
                // One token source covers the whole batch. Once it is cancelled, the loop stops
                // before the next record, and the token is also handed to the transfer in
                // progress.
                var cancellationSource = new CancellationTokenSource();
                var cancellationToken = cancellationSource.Token;

                int success = 0;
                int failure = 0;
                try
                {
                    var transferRecords = await _surveySyncController.GetPendingTransfersAsync();
                    int count = transferRecords.Count;
                    // Cancellation is checked only in the loop condition, so a record already
                    // started runs until TransferDataAsync returns. Only that method can react to
                    // the token mid-transfer.
                    for (int i = 0; i < count && !cancellationToken.IsCancellationRequested; i++)
                    {
                        var transferRecord = transferRecords[i];
                        // Example: the third of 10 records with one earlier failure shows "3 / 10"
                        // and then "1 Failed" on the next line.
                        string displayDetail = string.Format($"{i + 1} / {count}");
                        if (failure > 0)
                        {
                            displayDetail += $"\n{failure} Failed";
                        }
                        Log.Info("Transfering " + displayDetail + " " + $"of {count} with {failure} failed");
                        // Translation keys with English fallbacks. The record counter is appended
                        // to the translated message.
                        var progressTitle = Translate.GetTranslation("dialog.syncing_progress_title", "Syncing Entries");
                        var progressMsg = Translate.GetTranslation("dialog.uploading", "Uploading");
                        progressMsg = progressMsg + " " + displayDetail;
                        // A new progress dialog is opened for each record. Both dialog callbacks
                        // cancel the shared token, so either one ends the remaining uploads.
                        var progressDisplay = new ProgressDisplaySync(
                            Alerts.ShowLoadingDialogInfo(Page,
                                progressTitle,
                                progressMsg,
                                _networkService.HasInternet, QuickTranslate.DialogCancel,
                                () => { cancellationSource.Cancel(false); },
                                () => { cancellationSource.Cancel(false); }
                            ));
                        // A failed transfer is counted rather than thrown, so the loop moves on to
                        // the remaining records. An exception from the controller instead jumps to
                        // the catch below and ends the batch.
                        var transferStatus = await _surveySyncController.TransferDataAsync(
                            transferRecord,
                            progressDisplay,
                            cancellationToken);
                        if (transferStatus.IsSuccess())
                        {
                            success++;
                        }
                        else
                        {
                            failure++;
                            // The null-conditional operators keep this log line working when a
                            // failure carries no network exception.
                            Log.Info($"HttpCode {transferStatus.HttpCode}, Exception: {transferStatus.NetworkEx?.GetType()} {transferStatus.NetworkEx?.Message}");
                        }
                    }

                    // When the user cancelled or nothing was pending, no result dialog is shown.
                    if (cancellationToken.IsCancellationRequested || count == 0)
                    {
                        ThreadHelper.RunOnUiThread(() =>
                        {
                            IsBusy = false;
                        });
                        return;
                    }

                    // On full success this returns before the IsBusy reset below runs.
                    if (success == count)
                    {
                        var message = "Success";
                        Alerts.ShowConfirmInfoDialog(Page,
                            "",
                            message,
                            buttonText: QuickTranslate.DialogOk);
                        return;
                    }
                    else
                    {
                        // Example: with 2 of 10 records failed, the dialog reads "2 / 10 failed.
                        // Please try again".
                        var message = $"{failure} / {count} failed. Please try again";
                        Alerts.ShowConfirmErrorDialog(Page, "",
                            message,
                            QuickTranslate.DialogOk);
                    }
                    ThreadHelper.RunOnUiThread(() =>
                    {
                        IsBusy = false;
                    });
                }
                catch (Exception e)
                {
                    // Any exception, from listing or from a transfer, ends the batch with a log
                    // entry and an unexpected-error alert. Records after the failing one are not
                    // tried.
                    Log.Error("Failed to sync data", e);
                    Alerts.ShowUnexpectedError(Page);
                }
            }
        }
        /// <summary>
        /// Sends a PageLoadMessage for the CaseLog page with no parameter. The page switch is left
        /// to whatever handles that message.
        /// </summary>
        private void OfflineAction()
        {
            var msg = new PageLoadMessage(PageLoad.CaseLog, null);
            _msgService.Send(msg);
        }

        /// <summary>
        /// Opens a searchable project picker as an alert subview. Nothing opens while IsBusy holds
        /// or an alert is already showing, so only one dialog appears at a time.
        /// </summary>
        private void SearchAction()
        {
            if (!IsBusy && !Page.HasAlert())
            {
                if(ProjectsSource == null)
                {
                    Log.Error("Can not do filter action because there's nothing to filter by");
                }
                // Each row shows a project's PublicName in a cell at least 30 units tall.
                var itemTemplate = new DataTemplate(() =>
                {
                    var label = new Label()
                    {
                        HorizontalOptions = LayoutOptions.Fill,
                        VerticalOptions = LayoutOptions.Center,
                        FontSize = 14,
                        TextColor = Color.Black,
                        Margin = new Thickness(3,0)
                    };
                    label.SetBinding(Label.TextProperty, nameof(PastPollRecord.PublicName));
                    var body = new AtLeastHeightView()
                    {
                        HorizontalOptions = LayoutOptions.Fill,
                        VerticalOptions = LayoutOptions.Start,
                        AtLeast = 30,
                        Body = label,
                    };
                    var viewCell = new ViewCell()
                    {
                        View = body,
                    };
                    return viewCell;
                });

                var picker = new DialogCatiPicker()
                {
                    Style = Application.Current.GetResourceStyle("DialogPicker"),
                    CloseCommand = new Command(() =>
                    {
                        Page.HideAlert();
                    }),
                    CancelCommand = new Command(() =>
                    {
                        SelectedProject = null;
                        Page.HideAlert();
                    }),
                    ItemTemplate = itemTemplate
                };
                picker.SetSearchSet(ProjectsSource);
                // Matching is a case-insensitive substring test on PublicName. For example, a
                // search of "sur" matches a project named "Survey A". Items that are not a
                // PastPollRecord, or that have no PublicName, never match.
                picker.IncludeInSearchFunc = (obj, search) =>
                {
                    var searchTest = search?.ToLower();
                    if (obj is PastPollRecord project)
                    {
                        return project?.PublicName?.ToLower()?.Contains(searchTest) ?? false;
                    }
                    return false;
                };

                // Tapping a project both applies it as the filter and closes the dialog. A tap on
                // any other object is only logged.
                picker.ItemTappedAction = (obj) =>
                {
                    if(obj is PastPollRecord project)
                    {
                        Log.Info($"{project.PublicName} is selected");
                        // The selection is made on the UI thread because the setter clears the
                        // bound list.
                        ThreadHelper.RunOnUiThread(() =>
                        {
                            SelectedProject = project;
                            Page.HideAlert();
                        });
                    }
                    else
                    {
                        Log.Error("obj is not a type PastPollRecord");
                    }
                };

                // The picker is wrapped in a dialog background and shown in the page's Alert
                // window slot.
                var background = Alerts.CreateDialogBackground();
                background.Content = picker;
                PageController.LoadSubview(PageBase.WindowType.Alert, background);
            }
        }

        private void CaseLogTappedAction(object obj)
        {
            if (obj is CaseLogDisplay caselog)
            {
                LoadDetailsView(caselog);
            }
        }

        /// <summary>
        /// Opens the details body for one case log. Audio players are built only the first time an
        /// item is opened and are then stored on it, so reopening the same item reuses them. Items
        /// with no audio sources keep AudioPlayers null.
        /// </summary>
        private void LoadDetailsView(CaseLogDisplay cl)
        {
            var caseLogDetailsView = _viewFactory.GetView<CaseLogDetailsViewModel>(vm =>
            {
                if (cl.AudioPlayers == null)
                {
                    if (cl.AudioSources != null && cl.AudioSources.Any())
                    {
                        var players = new ObservableCollection<CaseLogAudioPlayer>();
                        foreach (var audioSource in cl.AudioSources)
                        {
                            // The container is asked for an IMediaService once per audio source,
                            // and each player is given the one it got.
                            var mediaService = _ioc.Get<IMediaService>();
                            players.Add(
                                new CaseLogAudioPlayer(mediaService, _deviceService, audioSource)
                                {
                                    IsApearing = true
                                }
                            );
                        }
                        cl.AudioPlayers = players;
                    }
                }
  
                vm.CaseLogDetails = cl;
                // The current body is kept so the details view can return to this list.
                vm.Back = PageController.GetBody();
            });
            // Loading the details body swaps it in for this list. The details view model's Back
            // holds the list so it can return.
            PageController.LoadBody(caseLogDetailsView);
        }

        /// <summary>
        /// Replaces the list with one wired to GetCaseLogList. Without this, the LoadMoreAsync
        /// calls made by refreshes would have no page-fetching callback.
        /// </summary>
        public override void OnLoad(PageBase page)
        {
            base.OnLoad(page);
            SetFilteredCaseLogList();
        }

        /// <summary>
        /// Subscribes to refresh messages while the view is shown, and marks the data for a full
        /// reload on the next OnShow. OnDisappearing removes the subscription.
        /// </summary>
        public override void OnAppearing()
        {
            base.OnAppearing();
            _msgService.Subscribe<AppActionMessage>(this, AppActionHandler);
            RefreshDataOnShow = true;
        }

        public override void OnShow()
        {
            base.OnShow();
            Log.Info($"{nameof(OnShow)}, Refresh = {RefreshDataOnShow}");
            // The flag is cleared before loading, so a second OnShow does not start a duplicate
            // download. Projects load before the case logs, and IsBusy is released even if loading
            // throws. Without the flag, only the project list is refreshed.
            if (RefreshDataOnShow)
            {
                RefreshDataOnShow = false;
                IsBusy = true;
                Task.Run(async () =>
                {
                    try
                    {
                        await LoadProjectList();
                        await UpdateFilterCaseLogListAsync();
                    }
                    finally
                    {
                        ThreadHelper.RunOnUiThread(() =>
                        {
                            IsBusy = false;
                        });
                    }
                });
            }
            else
            {
                Task.Run(async () =>
                {
                    await LoadProjectList();
                });
            }
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();
            _msgService.Unsubscribe<AppActionMessage>(this);
        }

        /// <summary>
        /// Fetches past polls off the UI thread, then rebuilds ProjectsSource on the UI thread. If
        /// the fetch fails, the failure is logged as a warning and the previous projects stay in
        /// the picker.
        /// </summary>
        private async Task LoadProjectList()
        {
            try
            {
                var projects = await _catiPollManager.GetPastPollsAsync();
                
                ThreadHelper.RunOnUiThread(() =>
                {
                    if (ProjectsSource == null)
                    {
                        ProjectsSource = new ObservableCollection<PastPollRecord>();
                    }
                    else
                    {
                        ProjectsSource.Clear();
                    }
                    foreach (var project in projects)
                    {
                        ProjectsSource.Add(project);
                    }
                });
            }
            catch (Exception e)
            {
                Log.Warning("Failed to load projects", e);
            }
        }

        /// <summary>
        /// Requests one page through the collection's LoadMoreAsync, which runs the OnLoadMore
        /// callback set in SetFilteredCaseLogList.
        /// </summary>
        private async Task ApplyAndMergeFilterAsync()
        {
            await FilteredCaseLogList.LoadMoreAsync();
        }

        /// <summary>
        /// Fetches the page that follows the items already in FilteredCaseLogList and returns it as
        /// display items without adding them to the list itself. Errors do not propagate: they are
        /// logged, shown in an alert and end paging, and whatever was gathered, possibly nothing,
        /// is returned.
        /// </summary>
        public async Task<IEnumerable<CaseLogDisplay>> GetCaseLogList()
        {
            IsWorking = true;
            var displayItems = new List<CaseLogDisplay>();
            int selectedPollId = -1;
            try
            {
                // A missing, empty or "-1" PollId means no project filter, and every poll is
                // requested. A PollId that is not numeric makes int.Parse throw, which the catch
                // below turns into an error alert and stops further paging.
                if(SelectedProject != null && !string.IsNullOrEmpty(SelectedProject.PollId) && SelectedProject.PollId != "-1")
                {
                    selectedPollId = int.Parse(SelectedProject.PollId);
                }
                // Only a positive id is sent to the manager. A parsed id of 0 or below therefore
                // also requests case logs for all polls, just like the default of -1.
                Log.Developer($"Selected Project(PollId) is {selectedPollId}");
                // Example: with 20 items shown and PageSize 10, this asks for items from offset
                // 20, up to 10 of them.
                var caselogResult = (selectedPollId > 0) ? 
                    await _catiPollManager.RequestCaseLogsAsync((int)FilteredCaseLogList.Count, PageSize, int.Parse(SelectedProject.PollId)) : 
                    await _catiPollManager.RequestCaseLogsAsync((int)FilteredCaseLogList.Count, PageSize);

                // Item1 carries the response status and TotalItems, and Item2 holds this page's
                // records, which may be null.
                var homeResponse = caselogResult.Item1;
                var responseItems = caselogResult.Item2;
                if (responseItems != null)
                {
                    foreach (var item in responseItems)
                    {
                        displayItems.Add(new CaseLogDisplay(item));
                    }
                }

                // Once OnCanLoadMore returns false, the list stops asking for pages. Only a
                // refresh or a project change sets it back to true. The network alert appears only
                // when earlier pages are already on screen.
                if (homeResponse?.IsSuccess() == false)
                {
                    if (FilteredCaseLogList.Count > 0)
                    {
                        ThreadHelper.RunOnUiThread(()=> Alerts.ShowNetworkError(Page, homeResponse));
                    }
                    FilteredCaseLogList.OnCanLoadMore = () => false;
                }
                else if ((responseItems?.Count() ?? 0) <= 0)
                {
                    FilteredCaseLogList.OnCanLoadMore = () => false;
                }
                else if (homeResponse.TotalItems < PageSize)
                {
                    // Example: with PageSize 10, a response reporting TotalItems 7 ends paging
                    // after this page, while TotalItems 25 leaves paging on.
                    FilteredCaseLogList.OnCanLoadMore = () => false;
                }
            }
            catch (Exception e)
            {
                Log.Warning("Failed to load caselog items", e);
                ThreadHelper.RunOnUiThread(() => Alerts.ShowUnexpectedError(Page));
                FilteredCaseLogList.OnCanLoadMore = () => false;
            }
            finally
            {
                // The count shown is the items already listed plus this page's items. Example: 20
                // shown and 7 returned gives 27. This runs even on failure, so the count never
                // stays at its initial -1 after a load.
                var caselogCount = FilteredCaseLogList.Count() + displayItems.Count;
                ThreadHelper.RunOnUiThread(() => CaseLogCount = caselogCount);
                IsWorking = false;
            }
            return displayItems;
        }
    }
}
