/*
 * Acts as the manager's calls hub. It gathers pending callback polls from local services and
 * available quality-check polls from a REST request, shows their counts, and opens the list view
 * for either kind. The two fetches run concurrently on a background task, and their results are
 * applied together on the UI thread. Both lists are handed to whichever list view is opened, and
 * those views can hand them back, so OnAppearing refetches only while either list is still null
 * and otherwise just recomputes the counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CATI.Core.Models;
using CATI.Core.Network;
using CATI.Core.Services;
using CATI.Core.UI.Components;
using CATI.Core.UI.Dialog;
using CATI.Core.UI.ViewModels;
using GarmeRia.Core;
using GarmeRia.Device.Extensions;
using GarmeRia.Device.Services;
using GarmeRia.InversionOfControl.Xamarin;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Network.Common.Models;
using GarmeRia.Network.Common.Services;
using GarmeRia.Package.Authentication.Services;
using GarmeRia.Package.Survey.Models;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Survey.Storage;
using GarmeRia.UI.Common.ViewModels;
using GarmeRia.UI.Common.Views;
using GarmeRia.UI.PagesWithSubviews.Pages.Dialog;
using GarmeRia.UI.PagesWithSubviews.Services;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;

namespace CATI.Core.UI.ViewModels
{
	public class CallsManagerHomeViewModel : CatiBodyViewModelBase
	{
        private readonly EnumeratorService _enumeratorService;
        private readonly IRestService _restService;
        private readonly IViewFactory _viewFactory;
		private readonly INetworkSettings _networkSettings;
		private readonly CallBackService _callBackService;
		private readonly SurveyCacher _surveyCacher;

        public ICommand InterviewsCommand { get; }
        public ICommand QualityChecksCommand { get; }

        public CallsManagerHomeViewModel(IMessagingService msgService, EnumeratorService enumeratorService, NetworkService networkService, SurveySyncController surveySyncController, IViewFactory viewFactory, IRestService restService, INetworkSettings networkSettings, CallBackService callBackService, SurveyCacher surveyCacher) : base(msgService, enumeratorService, networkService, surveySyncController)
        {
            _enumeratorService = enumeratorService ?? throw new ArgumentNullException(nameof(enumeratorService));
            _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
            _restService = restService ?? throw new ArgumentNullException(nameof(restService));
            _networkSettings = networkSettings ?? throw new ArgumentNullException(nameof(networkSettings));
            _surveyCacher = surveyCacher ?? throw new ArgumentNullException(nameof(surveyCacher)); ;
			_callBackService = callBackService ?? throw new ArgumentNullException(nameof(callBackService));

            InterviewsCommand = new Command(() => InterviewsAction());
            QualityChecksCommand = new Command(() => QualityChecksAction());
		}

		/// <summary>
		/// Combined count: -1 only while both lists are null; otherwise a null list counts as 0, so
		/// 3 callbacks with a null quality-check list gives 3.
		/// </summary>
		public int AllCallCount
        {
            get
            {
                if (CallBackPolls == null && QualityCheckPolls == null)
					return -1;

                int callBackPollsCount = CallBackPolls?.Count ?? 0;
                int qualityCheckPollsCount = QualityCheckPolls?.Count ?? 0;
                return callBackPollsCount + qualityCheckPollsCount;
            }
        }

        private IList<PollViewModel> _callBackPolls;
        public IList<PollViewModel> CallBackPolls
        {
            get => _callBackPolls;
            // Setting a list does not notify AllCallCount itself; the total refreshes through
            // CallBackCount and QualityCheckCount, which UpdateUiVariables sets after the lists
            // change.
            set => SetProperty(ref _callBackPolls, value);
        }

        private int _callBackCount;
        public int CallBackCount
        {
            get => _callBackCount;
            set
            {
                // Notifies the total only when SetProperty reports a changed value;
                // UpdateUiVariables covers the case where the count stays the same.
                if (SetProperty(ref _callBackCount, value))
                {
                    NotifyWatchers(nameof(AllCallCount));
                }
            }
        }

        private IList<QualityCheckPollInfo> _qualityChecks;
        public IList<QualityCheckPollInfo> QualityCheckPolls
        {
            get => _qualityChecks;
            // Like CallBackPolls, this is handed to and received back from the list views, which
            // is what lets OnAppearing skip the network request.
            set => SetProperty(ref _qualityChecks, value);
        }

        private int _qualityCheckCount;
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

            // Refetches if either list is missing, for example when a list view handed back only
            // callbacks; when both are present, it only refreshes the counts.
            if (QualityCheckPolls == null || CallBackPolls == null)
			{
                base.IsBusy = true;
                // UpdateAllCallDataAsync clears IsBusy on both its success and failure paths, so
                // no clearing is needed here.
                Task.Run(async () =>
                {
                    await UpdateAllCallDataAsync();
                });
			}
			else
			{
                UpdateUiVariables();
			}
		}

        private async Task UpdateAllCallDataAsync()
        {
            try
            {
                // Both tasks start before either is awaited, so the local callback lookup and the
                // network request overlap; if either throws, WhenAll rethrows and the catch below
                // shows a generic error without assigning either list.
                Task<IList<PollViewModel>> getPolls = GetCallBackPollsAsync();
                Task<ResponseQualityCheckAvailablePolls> getQualityChecks = GetQualityCheckPollsAsync();
                await Task.WhenAll(getPolls, getQualityChecks);

                ThreadHelper.RunOnUiThread(() =>
                {
                    try
                    {
                        // Reading Result does not block here, because WhenAll has already awaited
                        // both tasks.
                        CallBackPolls = getPolls.Result;

                        // A failed quality-check response still lets the callback list show; only
                        // a network error is displayed, and QualityCheckPolls keeps its previous
                        // value, which may still be null and so trigger a refetch next time.
                        if (getQualityChecks.Result.IsSuccess())
                        {
                            QualityCheckPolls = getQualityChecks.Result.Polls;
                            // Null and empty lists are only logged; both count as 0 in
                            // UpdateUiVariables.
                            if (QualityCheckPolls == null)
                            {
                                Log.Warning($"Null quality checks list for manager {_enumeratorService?.EnumeratorInfo?.Email} ({_enumeratorService?.EnumeratorInfo?.UserId}");
                            }
                            else if (QualityCheckPolls.Count <= 0)
                            {
                                Log.Warning($"No quality checks available for manager {_enumeratorService?.EnumeratorInfo?.Email} ({_enumeratorService?.EnumeratorInfo?.UserId}");
                            }
                        }
                        else
                        {
                            Alerts.ShowNetworkError(Page, getQualityChecks.Result);
                        }

                        UpdateUiVariables();
                        IsBusy = false;
                    }
                    finally
                    {
                        // Clears the busy flag even if assigning the results or showing the alert
                        // throws.
                        IsBusy = false;
                    }
                });
            }
            catch (Exception e)
            {
                Log.Error("Error loading CallsManagerHomeViewModel", e);
                ThreadHelper.RunOnUiThread(() =>
                {
                    Alerts.ShowUnexpectedError(Page);
                    IsBusy = false;
                });
            }
        }

        private async Task<IList<PollViewModel>> GetCallBackPollsAsync()
		{
            IList<UserPollState> callbacks = await _callBackService.GetPendingCallbackPollsAsync();
            // Turns the raw callback poll states into display view models, the same way
            // CallBacksPollsViewModel builds its own list.
            IList<PollViewModel> polls = await PollViewModelExtensions.CreatePollViewModelListAsync(callbacks, _surveyCacher);
            return polls;
        }

        private async Task<ResponseQualityCheckAvailablePolls> GetQualityCheckPollsAsync()
        {
            RequestQualityCheckAvailablePolls request = new RequestQualityCheckAvailablePolls(1, 100, 30000);
            // Returns the response unchecked; UpdateAllCallDataAsync decides between using its
            // Polls and showing a network error.
            var response = await request.DoRequestAsync(_restService, _networkSettings.ApiEndpoint, _networkSettings.Token, silent: false, progress: null);
            return response;
        }

        private void UpdateUiVariables()
        {
            // Derives both counts from the current lists, with a missing list counting as 0.
            CallBackCount = CallBackPolls?.Count ?? 0;
            QualityCheckCount = QualityCheckPolls?.Count ?? 0;

            // When both counts are 0, the setters may see no change and raise nothing, yet
            // AllCallCount can have moved from -1 to 0 because the lists went from null to
            // loaded-but-empty; this explicit notification covers that case.
            if (CallBackCount == 0 && QualityCheckCount == 0)
            {
                NotifyWatchers(nameof(AllCallCount));
            }
        }

        private void InterviewsAction()
        {
            // Passes the already loaded lists, so the callback view skips its own fetch and can
            // return them on back.
            View view = _viewFactory.GetView<CallBacksPollsViewModel>(vm =>
            {
                vm.Polls = CallBackPolls;
                vm.QualityCheckPolls = QualityCheckPolls;
            });
            PageController.LoadBody(view);
        }

        private void QualityChecksAction()
        {
            // Same hand-off for the quality-check view: its Polls receives the quality-check list,
            // and the callback list travels with it so it can come back unchanged.
            View view = _viewFactory.GetView<QualityCheckPollsViewModel>(vm =>
            {
                vm.Polls = QualityCheckPolls;
                vm.CallBackPolls = CallBackPolls;
            });
            PageController.LoadBody(view);
        }
	}
}
