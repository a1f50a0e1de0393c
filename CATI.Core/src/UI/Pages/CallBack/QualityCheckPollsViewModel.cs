/*
 * Lists the quality-check polls fetched from the server and handles navigation to the
 * calls-manager home and to a per-poll interviews view. Both navigation paths pass the current
 * CallBackPolls and Polls lists to the next view model, so those lists carry over between screens
 * without a new fetch. ReloadSurveysCommand fetches the polls and replaces Polls, while
 * PollTappedCommand opens the view for the tapped poll.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using CATI.Core.Models;
using CATI.Core.Network;
using CATI.Core.Services;
using CATI.Core.UI.Components;
using CATI.Core.UI.Pages.Shared;
using GarmeRia.Device.Extensions;
using GarmeRia.Device.Services;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Network.Common.Models;
using GarmeRia.Network.Common.Services;
using GarmeRia.Package.Survey.Services;
using GarmeRia.UI.PagesWithSubviews.Services;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.CallBack
{
    public class QualityCheckPollsViewModel : CatiBodyViewModelBase
    {
        private readonly IViewFactory _viewFactory;
        private readonly IRestService _restService;
        private readonly INetworkSettings _networkSettings;

        public ICommand PollTappedCommand { get; }
        public ICommand ReloadSurveysCommand { get; }

        public QualityCheckPollsViewModel(Info info, IMessagingService msgService,
            EnumeratorService enumeratorService, NetworkService networkService,
            SurveySyncController surveySyncController, IRestService restService,
            INetworkSettings networkSettings, IViewFactory viewFactory) : base(info, msgService, enumeratorService,
            networkService, surveySyncController)
        {
            _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
            _restService = restService ?? throw new ArgumentNullException(nameof(restService));
            _networkSettings = networkSettings ?? throw new ArgumentNullException(nameof(networkSettings));
            PollTappedCommand = new Command(o => { PollTappedAction(o); });
            // Called with the default blockScreen of false, so a reload from this command only
            // toggles Reloading and never sets IsBusy.
            ReloadSurveysCommand = new Command(async () => { await ReloadSurveys(); });
        }

        /// <summary>
        /// Never fetched here; it is only received from whoever set it and passed on when
        /// navigating away.
        /// </summary>
        public IList<PollViewModel> CallBackPolls { get; set; }

        private IList<QualityCheckPollInfo> _polls;

        public IList<QualityCheckPollInfo> Polls
        {
            get => _polls;
            set
            {
                // SetProperty returns true only when the list actually changes, and only then is
                // the computed PollCount re-announced.
                if (SetProperty(ref _polls, value))
                {
                    NotifyWatchers(nameof(PollCount));
                }
            }
        }


        /// <summary>
        /// A null list gives -1 and an empty list gives 0, so "not loaded" and "no polls" stay
        /// distinct.
        /// </summary>
        public int PollCount => Polls?.Count ?? -1;

        private bool _reloading;

        public bool Reloading
        {
            get => _reloading;
            set => SetProperty(ref _reloading, value);
        }

        /// <summary>
        /// Rebuilds the home view with both current lists, and returns true so the back press
        /// counts as handled.
        /// </summary>
        public override bool OnBackButton()
        {
            var view = _viewFactory.GetView<CallsManagerHomeViewModel>(vm =>
            {
                vm.CallBackPolls = CallBackPolls; 
                vm.QualityCheckPolls = Polls;
            });
            PageController.LoadBody(view);
            return true;
        }

        private async Task ReloadSurveys(bool blockScreen = false)
        {
            // Stops overlapping reloads: if either a blocking or a non-blocking reload is running,
            // the call returns without fetching.
            if (IsBusy || Reloading) return;
            if (blockScreen)
            {
                IsBusy = true;
            }
            else
            {
                // Reloading is changed through ThreadHelper.RunOnUiThread rather than set
                // directly.
                ThreadHelper.RunOnUiThread(() => { Reloading = true; });
            }

            try
            {
                var response = await GetQualityCheckPollsAsync();

                if (response.IsSuccess())
                {
                    Polls = response.Polls;
                }
                else
                {
                    // On failure Polls keeps its previous list, and only an alert is shown.
                    Alerts.ShowNetworkError(Page, response);
                }
            }
            finally
            {
                // Runs even if the request throws, and clears the same flag that was set, so the
                // guard at the start does not block later reloads.
                if (blockScreen)
                {
                    IsBusy = false;
                }
                else
                {
                    ThreadHelper.RunOnUiThread(() => { Reloading = false; });
                }
            }
        }

        private void PollTappedAction(object obj)
        {
            // A tap parameter that is not a QualityCheckPollInfo, including null, shows an error
            // and does not navigate.
            if (obj is QualityCheckPollInfo qc)
            {
                var view = _viewFactory.GetView<QualityCheckInterviewsPerformedViewModel>(vm =>
                {
                    vm.CallBackPolls = CallBackPolls;
                    vm.Polls = Polls;
                    vm.Poll = qc;
                });
                PageController.LoadBody(view);
            }
            else
            {
                Alerts.ShowUnexpectedError(Page);
            }
        }

        private async Task<ResponseQualityCheckAvailablePolls> GetQualityCheckPollsAsync()
        {
            var request = new RequestQualityCheckAvailablePolls(1, 100, 60000);
            
            // Uses the configured endpoint and auth provider; the response is returned unchecked,
            // and ReloadSurveys tests IsSuccess.
            var response =
                await request.DoRequestAsync(_restService, _networkSettings.ApiEndpoint,
                    _networkSettings.AuthProvider);

            return response;
        }
    }
}
