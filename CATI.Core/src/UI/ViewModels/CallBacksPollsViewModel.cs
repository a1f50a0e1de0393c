/*
 * Lists the polls that have pending callbacks and routes a tapped poll to its grouped-interviews
 * view. If no list was handed in, it works on a background task: it runs the callback service's
 * clean-up, fetches the pending callback states and builds poll view models from them. It then
 * assigns the result on the UI thread. The callback list and the quality-check list pass between
 * this view, the calls-manager home view and the grouped-interviews view through view-factory
 * initialisers, so a list handed in by the caller is reused rather than fetched again.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using CATI.Core.Extensions;
using CATI.Core.Models;
using CATI.Core.Network;
using CATI.Core.Services;
using CATI.Core.UI.Components;
using CATI.Core.UI.Dialog;
using CATI.Core.UI.ViewModels;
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
using GarmeRia.UI.Common.ViewModels;
using GarmeRia.UI.Common.Views;
using GarmeRia.UI.PagesWithSubviews.Pages.Dialog;
using GarmeRia.UI.PagesWithSubviews.Services;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;

namespace CATI.Core.UI.ViewModels
{
    public class CallBacksPollsViewModel : CatiBodyViewModelBase
    {
        private readonly EnumeratorService _enumeratorService;
        private readonly IViewFactory _viewFactory;
        private readonly CallBackService _callBackService;
        private readonly SurveyCacher _surveyCacher;
        /// <summary>
        /// Bound to poll taps; the tapped item arrives as the command parameter and is type-checked
        /// in PollTappedAction before any navigation.
        /// </summary>
        public ICommand PollTappedCommand { get; }

        public CallBacksPollsViewModel(IMessagingService msgService, EnumeratorService enumeratorService, NetworkService networkService, SurveySyncController surveySyncController, IViewFactory viewFactory, CallBackService callBackService, SurveyCacher surveyCacher) : base(msgService, enumeratorService, networkService, surveySyncController)
        {
            _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
            _enumeratorService = enumeratorService ?? throw new ArgumentNullException(nameof(enumeratorService));
            _callBackService = callBackService ?? throw new ArgumentNullException(nameof(callBackService));
            _surveyCacher = surveyCacher ?? throw new ArgumentNullException(nameof(surveyCacher));

            PollTappedCommand = new Command(obj => PollTappedAction(obj));
        }

        /// <summary>
        /// Never loaded here; only the code that creates this view sets it, and it is forwarded
        /// unchanged when going back home or into a poll's interviews.
        /// </summary>
        public IList<QualityCheckPollInfo> QualityCheckPolls { get; set; }

        private IList<PollViewModel> _polls;
        public IList<PollViewModel> Polls
        {
            get => _polls;
            set
            {
                // PollCount is computed from Polls, so bindings to it are told to refresh only
                // when SetProperty reports the list reference changed.
                if (SetProperty(ref _polls, value))
                {
                    NotifyWatchers(nameof(PollCount));
                }
            }
        }

        public int PollCount
        {
            get
            {
                // -1 marks a list not yet loaded, keeping it distinct from an empty list: null
                // gives -1, an empty list gives 0.
                return Polls?.Count ?? -1;
            }
        }

        public override void OnAppearing()
        {
            base.OnAppearing();

            // Loads only when no list was passed in and no load is already running, so reappearing
            // after a load, or after the home view supplied its CallBackPolls, does not fetch
            // again.
            if (Polls == null && !IsBusy)
            {
                try
                {
                    IsBusy = true;
                    Task.Run(async () =>
                    {
                        try
                        {
                            // Awaited before the pending query, so the query runs only after the
                            // clean-up has finished.
                            await _callBackService.CleanCallBacksAsync();
                            IList<UserPollState> callbacks = await _callBackService.GetPendingCallbackPollsAsync();
                            IList<PollViewModel> polls = await PollViewModelExtensions.CreatePollViewModelListAsync(callbacks, _surveyCacher);

                            // Polls and IsBusy are bound properties, so they are assigned back on
                            // the UI thread rather than from the worker task.
                            ThreadHelper.RunOnUiThread(() => {
                                Polls = polls;
                                IsBusy = false;
                            });
                        }
                        catch (Exception e)
                        {
                            Log.Error("Issues while using CallBackService to clean and get display data on showing callback info", e);
                            ThreadHelper.RunOnUiThread(() =>
                            {
                                Alerts.ShowUnexpectedError(Page);
                                IsBusy = false;
                            });
                        }
                    });
                }
                catch (Exception e)
                {
                    // This outer handler only sees failures while starting the task; errors inside
                    // the background work go to the inner catch, which also clears IsBusy on the
                    // UI thread.
                    Log.Error("Exception while loading the CallBackInterviewVerifyViewModel", e);
                    IsBusy = false;
                }
            }
        }

		public override bool OnBackButton()
		{
            // For enumerators who do feedback calls, returns to the calls-manager home and hands
            // both lists back, so its OnAppearing finds them non-null and only recounts instead of
            // refetching.
            if (_enumeratorService.EnumeratorInfo?.DoesFeedbackCalls() ?? false)
            {
                Xamarin.Forms.View home = _viewFactory.GetView<CallsManagerHomeViewModel>(vm =>
                {
                    vm.QualityCheckPolls = QualityCheckPolls;
                    vm.CallBackPolls = Polls;
                });
                PageController.LoadBody(home);
                return true;
            }
            else
			{
                return true;
			}
		}

        private void PollTappedAction(object obj)
        {
            // Anything other than a PollViewModel is logged and shown as an unexpected error, and
            // no navigation happens.
            if (obj is PollViewModel poll)
            {
                // The grouped view receives the underlying Poll rather than the wrapper, together
                // with the current quality-check list.
                View view = _viewFactory.GetView<CallBacksInterviewsGroupedViewModel>(vm =>
                {
                    vm.QualityCheckPolls = QualityCheckPolls;
                    vm.Poll = poll.Poll;
                });
                PageController.LoadBody(view);
            }
			else
			{
                Log.Error("In PollTappedAction object passed in is not PollViewModel");
                Alerts.ShowUnexpectedError(Page);
			}
        }
    }
}
