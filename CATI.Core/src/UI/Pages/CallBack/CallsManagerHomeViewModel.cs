/*
 * Loads pending callback polls and available quality-check polls in parallel off the UI thread
 * whenever either list is still null at appearance, then publishes the lists and their counts on
 * the UI thread. Later appearances only recompute counts from the cached lists. AllCallCount is -1
 * until a list exists and is the sum of the list sizes afterwards; the count setters, not the list
 * setters, raise its change notice. The two commands open a callbacks subview or a quality-check
 * subview through the page controller, and each subview gets both lists.
 */
using CATI.Core.UI.Components;
using CATI.Core.UI.Pages.Shared;
using GarmeRia.Device.Extensions;
using GarmeRia.Device.Services;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Network.Common.Models;
using GarmeRia.Network.Common.Services;
using GarmeRia.Package.Survey.Services;
using GarmeRia.UI.PagesWithSubviews.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using CATI.Core.Network;
using CATI.Core.Resources.Fonts;
using CATI.Core.Services;
using GarmeRia.Core;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.CallBack
{
    public class CallsManagerHomeViewModel : CatiBodyViewModelBase
    {
        private readonly EnumeratorService _enumeratorService;
        private readonly IRestService _restService;
        private readonly IViewFactory _viewFactory;
        private readonly INetworkSettings _networkSettings;
        private readonly ReConnectService _callBackService;
        private readonly SurveyCacher _surveyCacher;
        public ICommand InterviewsCommand { get; }
        public ICommand QualityChecksCommand { get; }
        
        public CallsManagerHomeViewModel(Info info, IMessagingService msgService, EnumeratorService enumeratorService, NetworkService networkService, SurveySyncController surveySyncController, IViewFactory viewFactory, IRestService restService, INetworkSettings networkSettings, ReConnectService callBackService, SurveyCacher surveyCacher) : base(info, msgService, enumeratorService, networkService, surveySyncController)
        {
            _enumeratorService = enumeratorService ?? throw new ArgumentNullException(nameof(enumeratorService));
            _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
            _restService = restService ?? throw new ArgumentNullException(nameof(restService));
            _networkSettings = networkSettings ?? throw new ArgumentNullException(nameof(networkSettings));
            _surveyCacher = surveyCacher ?? throw new ArgumentNullException(nameof(surveyCacher));
            _callBackService = callBackService ?? throw new ArgumentNullException(nameof(callBackService));
            InterviewsCommand = new Command(() => InterviewsAction());
            QualityChecksCommand = new Command(() => QualityChecksAction());
        }

        /// <summary>
        /// Null counts as unloaded only when both lists are null; with 3 callbacks and null quality
        /// checks this gives 3, not -1.
        /// </summary>
        public int AllCallCount => (_callBackPolls == null && _qualityChecks == null) ? -1 : (_callBackPolls?.Count ?? 0) + (_qualityChecks?.Count ?? 0);

        private IList<PollViewModel> _callBackPolls;
        public IList<PollViewModel> CallBackPolls
        {
            get => _callBackPolls;
            set => SetProperty(ref _callBackPolls, value);
        }
        
        private int _callBackCount;
        /// <summary>
        /// Set only by UpdateUiVariables from the list size; AllCallCount is re-announced only when
        /// the value actually changes.
        /// </summary>
        public int CallBackCount
        {
            get => _callBackCount;
            set
            {
                if (SetProperty(ref _callBackCount, value))
                {
                    NotifyWatchers(nameof(AllCallCount));
                }
            }
        }
        private IList<Models.QualityCheckPollInfo> _qualityChecks;
        public IList<Models.QualityCheckPollInfo> QualityCheckPolls
        {
            get => _qualityChecks;
            set => SetProperty(ref _qualityChecks, value);
        }
        private int _qualityCheckCount;
        /// <summary>
        /// Same pattern as CallBackCount, for the quality-check list.
        /// </summary>
        public int QualityCheckCount
        {
            get => _qualityCheckCount;
            set
            {
                if (SetProperty(ref _qualityCheckCount, value))
                {
                    NotifyWatchers(nameof(AllCallCount));
                }
            }
        }
        
        public override void OnAppearing()
        {
            base.OnAppearing();
            // A failed quality-check request leaves its list null on first load, so the next
            // appearance fetches both lists again.
            if (_qualityChecks == null || _callBackPolls == null)
            {
                // Cleared in the finally or outer catch of UpdateAllCallDataAsync, on the UI
                // thread.
                IsBusy = true;

                // request initial call data
                ThreadHelper.RunOffUiThread(async () => await UpdateAllCallDataAsync());
            }
            else
            {
                UpdateUiVariables();
            }
        }
        /// <summary>
        /// Both requests start before the await so they run concurrently; WhenAll throws if either
        /// faults, and the outer catch then shows a generic error. Reading .Result afterwards does
        /// not block because both tasks have completed.
        /// </summary>
        private async Task UpdateAllCallDataAsync()
        {
            try
            {
                Task<IList<PollViewModel>> callBackPolls = GetCallBackPollsAsync();
                Task<ResponseQualityCheckAvailablePolls> qualityCheckPolls = GetQualityCheckPollsAsync();
                await Task.WhenAll(callBackPolls, qualityCheckPolls);

                ThreadHelper.RunOnUiThread(() =>
                {
                    try
                    {
                        // Callbacks are published even when the quality-check response fails.
                        CallBackPolls = callBackPolls.Result;
                        
                        // A null or unsuccessful response shows the network error dialog and
                        // leaves QualityCheckPolls as it was.
                        if (qualityCheckPolls.Result?.IsSuccess() ?? false)
                        {
                            QualityCheckPolls = qualityCheckPolls.Result.Polls;
                            // A successful response can still carry a null list; it is only
                            // logged, and AllCallCount then counts callbacks alone.
                            if (_qualityChecks == null)
                            {
                                Log.Warning($"Null quality checks list for manager {_enumeratorService?.EnumeratorInfo?.Email} ({_enumeratorService?.EnumeratorInfo?.UserId}");
                            }
                            else if (_qualityChecks.Count <= 0)
                            {
                                Log.Warning($"No quality checks available for manager {_enumeratorService?.EnumeratorInfo?.Email} ({_enumeratorService?.EnumeratorInfo?.UserId}");
                            }
                        }
                        else
                        {
                            Shared.Alerts.ShowConfirmErrorDialog(
                                Page,
                                QuickTranslate.DialogError,
                                QuickTranslate.DialogNetworkErrorGeneric,
                                QuickTranslate.DialogOk,
                                null,
                                null,
                                true
                            );
                        }

                        // Runs even after the error dialog, so counts reflect whatever lists are
                        // present.
                        UpdateUiVariables();
                    }
                    catch (Exception e)
                    {
                        Log.Error("Exception happened while trying to build up qualitiy checks list.", e);
                        Shared.Alerts.ShowUnexpectedError(Page);
                    }
                    finally
                    {
                        IsBusy = false;
                    }
                }); // ThreadHelper.RunOnUiThread
            }
            catch (Exception e)
            {
                Log.Error("Error loading CallsManagerHomeViewModel", e);
                ThreadHelper.RunOnUiThread(() =>
                {
                    Shared.Alerts.ShowUnexpectedError(Page);
                    IsBusy = false;
                });
            }
        }
        /// <summary>
        /// Fetches the pending callbacks, then turns them into view models using the survey cacher.
        /// </summary>
        private async Task<IList<PollViewModel>> GetCallBackPollsAsync()
        {
            return await (await _callBackService.GetPendingCallbackPollsAsync()).CreatePollViewModelListAsync(_surveyCacher);
        }

        private async Task<ResponseQualityCheckAvailablePolls> GetQualityCheckPollsAsync()
        {
            // The caller treats a null result the same as an unsuccessful one.
            return await new RequestQualityCheckAvailablePolls(1, 100, 60000).DoRequestAsync(_restService, _networkSettings.ApiEndpoint, _networkSettings.AuthProvider);
        }

        /// <summary>
        /// Must run on the UI thread, since the count setters raise binding notifications.
        /// </summary>
        private void UpdateUiVariables()
        {
            CallBackCount = CallBackPolls?.Count ?? 0;
            QualityCheckCount = QualityCheckPolls?.Count ?? 0;

            // On a first load where both lists are empty, both counts stay at their initial 0, so
            // neither setter reports a change and AllCallCount would keep showing -1; this
            // explicit notice moves it to 0.
            if (CallBackCount == 0 && QualityCheckCount == 0)
            {
                NotifyWatchers(nameof(AllCallCount));
            }
        }

        private void InterviewsAction()
        {
            // The lists are handed over as they are now, which may be null while the first load is
            // still running.
            var subViewToLoad = _viewFactory.GetView<CallBacksPollsViewModel>(vm =>
            {
                vm.Polls = CallBackPolls;
                vm.QualityCheckPolls = QualityCheckPolls;
            });
            PageController.LoadBody(subViewToLoad);
        }
        private void QualityChecksAction()
        {
            var subViewToLoad = _viewFactory.GetView<QualityCheckPollsViewModel>(vm =>
            {
                vm.Polls = QualityCheckPolls;
                vm.CallBackPolls = CallBackPolls;
            });
            PageController.LoadBody(subViewToLoad);
        }
    }
}
