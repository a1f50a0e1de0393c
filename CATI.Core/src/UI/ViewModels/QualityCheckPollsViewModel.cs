/*
 * Lists the polls available for quality checking and lets the user pick one. Polls arrive through
 * navigation and can be refreshed by ReloadSurveysCommand, which fetches a new list with a REST
 * request and replaces Polls on success. PollCount follows Polls through NotifyWatchers. Tapping a
 * poll opens the performed-interviews screen for it, and the back button returns to the calls
 * manager home. Both hand on CallBackPolls and Polls so those lists survive navigation.
 */
using System;
using System.Windows.Input;
using GarmeRia.UI.PagesWithSubviews.ViewModels;
using System.Collections.Generic;
using GarmeRia.Messaging.Common.Services;
using CATI.Core.Models;
using CATI.Core.Services;
using GarmeRia.Device.Services;
using GarmeRia.Network.Common.Models;
using GarmeRia.Network.Common.Services;
using GarmeRia.Package.Survey.Models;
using GarmeRia.Package.Survey.Services;
using CATI.Core.Network;
using CATI.Core.UI.Dialog;
using CATI.Core.UI.Components;
using System.Threading.Tasks;
using GarmeRia.Device.Extensions;
using GarmeRia.UI.PagesWithSubviews.Services;
using Xamarin.Forms;

namespace CATI.Core.UI.ViewModels
{
	public class QualityCheckPollsViewModel:CatiBodyViewModelBase
	{

		#region Data
		private readonly IViewFactory _viewFactory;
		private readonly IRestService _restService;
		private readonly INetworkSettings _networkSettings;

		private IList<QualityCheckPollInfo> _polls;
		private bool _reloading;
        #endregion

        #region Commands

        public ICommand PollTappedCommand { get; private set; }
		public ICommand ReloadSurveysCommand { get; private set; }

        #endregion
        #region Constructors

        public QualityCheckPollsViewModel(IMessagingService msgService, 
			EnumeratorService enumeratorService, 
			NetworkService networkService,
			SurveySyncController surveySyncController,
			IRestService restService,
			INetworkSettings networkSettings,
			IViewFactory viewFactory)
			: base(msgService, enumeratorService, networkService,surveySyncController)
		{

			_viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
			_restService = restService ?? throw new ArgumentNullException(nameof(restService));
			_networkSettings = networkSettings ?? throw new ArgumentNullException(nameof(networkSettings));

			PollTappedCommand = new Command(
				execute: (obj) =>
				{
					PollTappedAction(obj);
				});

			ReloadSurveysCommand = new Command(
				execute: async () =>
				{
					await ReloadSurveys();
				});
		}
		#endregion




        #region Properties
        /// <summary>
        /// This list is not used here except to be passed between screens.
        /// </summary>
        public IList<PollViewModel> CallBackPolls { get; set; }
        public IList<QualityCheckPollInfo> Polls
		{
			get => _polls;
			set
			{
				var isUpdated = SetProperty(ref _polls, value);
				if (isUpdated)
				{
					NotifyWatchers(nameof(this.PollCount));
				}
			}
		}

		/// <summary>
		/// The value is -1 when Polls is null, so a list that was never loaded can be told apart
		/// from an empty one, which gives 0.
		/// </summary>
		public int PollCount => Polls?.Count??-1;

		public bool Reloading
		{
			get => _reloading;
			set => SetProperty(ref _reloading, value);
		}
		#endregion




		#region Lifecycle
		public override bool OnBackButton()
		{
			var view = _viewFactory.GetView<CallsManagerHomeViewModel>(
				   vm =>
				   {
					   vm.CallBackPolls = CallBackPolls;
					   vm.QualityCheckPolls = Polls;
				   });
			PageController.LoadBody(view);
			return true;
		}
        #endregion

        #region Actions
        /// <summary>
        /// Only one reload runs at a time: nothing happens while IsBusy or Reloading is set. The
        /// command calls this with no argument, so blockScreen is false and the Reloading flag, set
        /// on the UI thread, is used instead of IsBusy.
        /// </summary>
        private async Task ReloadSurveys(bool blockScreen = false)
        {
            if (!IsBusy && !Reloading)
            {
                if (blockScreen)
                {
                    IsBusy = true;
                }
                else
                {
                    ThreadHelper.RunOnUiThread(
                        () => { Reloading = true; });
                }


                try
                {
                    var responce = await GetQualityCheckPollsAsync();
                    // On failure Polls is left unchanged, and the whole response is handed to the
                    // network error alert.
                    if (responce.IsSuccess())
                    {
                        Polls = responce.Polls;
                    }
                    else
                    {
                        Alerts.ShowNetworkError(Page, responce);
                    }
                }
                finally
                {
                    // The flag cleared here is the same one set above, because both are chosen by
                    // the same blockScreen value.
                    if (blockScreen)
                    {
                        IsBusy = false;
                    }
                    else
                    {
                        ThreadHelper.RunOnUiThread(
                            () => { Reloading = false; });

                    }

                }
            }
        }
        private void PollTappedAction(object obj)
        {
	        // The command parameter must be a QualityCheckPollInfo. Anything else, including null,
	        // shows an unexpected-error alert and the screen does not change.
	        var qc = obj as QualityCheckPollInfo;
	        if (qc != null)
	        {
		        var view = _viewFactory.GetView<QualityCheckInterviewsPerformedViewModel>(
			        vm =>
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
			// A new request object is built on each call, using the endpoint and token the network
			// settings hold at that moment.
			return await new RequestQualityCheckAvailablePolls()
				.DoRequestAsync(_restService,
					_networkSettings.ApiEndpoint,
					_networkSettings.Token);
		}
		#endregion
	}
}
