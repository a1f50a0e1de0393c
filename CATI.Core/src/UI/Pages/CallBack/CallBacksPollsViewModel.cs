/*
 * Loads the polls that have pending callbacks, shows them, and opens the CATI or CAPI interview
 * list for a tapped poll. On the first appearance it cleans reconnect records and fetches the
 * pending callback polls off the UI thread. It then turns them into PollViewModel items through
 * the SurveyCacher and assigns Polls back on the UI thread. The loaded list stays in _polls, so
 * returning to the page does not reload it. QualityCheckPolls is not filled here; it is only
 * handed on to each view this page opens, including the home view on back.
 */
using CATI.Core.Models;
using CATI.Core.Services;
using CATI.Core.UI.Components;
using CATI.Core.UI.Pages.Shared;
using GarmeRia.Core;
using GarmeRia.Device.Extensions;
using GarmeRia.Device.Services;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Package.Survey.Extensions;
using GarmeRia.Package.Survey.Models;
using GarmeRia.Package.Survey.Services;
using GarmeRia.UI.PagesWithSubviews.Services;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;
using CATI.Core.Extensions;

namespace CATI.Core.UI.Pages.CallBack
{
    public class CallBacksPollsViewModel : CatiBodyViewModelBase
    {
        private readonly EnumeratorService _enumeratorService;
        private readonly IViewFactory _viewFactory;
        private readonly ReConnectService _callBackService;
        private readonly SurveyCacher _surveyCacher;

        public CallBacksPollsViewModel(Info info, IMessagingService msgService, EnumeratorService enumeratorService,
            NetworkService networkService, SurveySyncController surveySyncController, IViewFactory viewFactory, ReConnectService callBackService, SurveyCacher surveyCacher)
            : base(info, msgService, enumeratorService, networkService, surveySyncController)
        {
            _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
            _enumeratorService = enumeratorService ?? throw new ArgumentNullException(nameof(enumeratorService));
            _callBackService = callBackService ?? throw new ArgumentNullException(nameof(callBackService));
            _surveyCacher = surveyCacher ?? throw new ArgumentNullException(nameof(surveyCacher));
            // The command parameter is the tapped item, forwarded unchanged to PollTappedAction.
            PollTappedCommand = new Command(obj => { PollTappedAction(obj); });
        }

        public ICommand PollTappedCommand { get; }
        public IList<QualityCheckPollInfo> QualityCheckPolls { get; set; }

        private IList<PollViewModel> _polls;

        public IList<PollViewModel> Polls
        {
            get => _polls;
            set
            {
                // SetProperty returns true only when the value actually changed, and only then are
                // PollCount watchers notified, since PollCount is derived from _polls.
                if (SetProperty(ref _polls, value))
                {
                    NotifyWatchers(nameof(PollCount));
                }
            }
        }
        /// <summary>
        /// -1 marks "not loaded yet", which is distinct from 0 for a loaded but empty list: null
        /// gives -1, while a list of three polls gives 3.
        /// </summary>
        public int PollCount =>_polls?.Count ?? -1;

        public override void OnAppearing()
        {
            base.OnAppearing();
            // Loads at most once at a time: it skips when polls are already loaded or a load is in
            // flight. A failed load leaves _polls null, so the next appearance retries.
            if(_polls == null && !IsBusy)
            {
                // This catch only covers failures while scheduling the background work. Exceptions
                // inside the async lambda are handled by the inner catch.
                try
                {
                    IsBusy = true;
                    ThreadHelper.RunOffUiThread(async () =>
                    {
                        try
                        {
                            // Cleanup is awaited before the query, so the pending list is read
                            // only after old reconnect records are removed.
                            await _callBackService.CleanReConnectRecordsAsync();
                            var callbacks = await _callBackService.GetPendingCallbackPollsAsync();
                            var polls = await callbacks.CreatePollViewModelListAsync(_surveyCacher);
                            // Polls and IsBusy are bound properties, so they are changed on the UI
                            // thread rather than on the background thread.
                            ThreadHelper.RunOnUiThread(() =>
                            {
                                Polls = polls;
                                IsBusy = false;
                            });
                        }
                        catch (Exception e)
                        {
                            Log.Error("Issues while using ReConnectService to clean and get display data on showing callback info", e);
                            ThreadHelper.RunOnUiThread(() =>
                            {
                                // IsBusy is cleared here as well, otherwise the busy state would
                                // block every later load attempt.
                                Alerts.ShowUnexpectedError(Page);
                                IsBusy = false;
                            });
                        }
                    });
                }
                catch (Exception e)
                {
                    Log.Error("Exception while loading the CallBackInterviewVerifyViewModel", e);
                    IsBusy = false;
                }
            }
        }

        public override bool OnBackButton()
        {
            // Comparing with true treats a null EnumeratorInfo as false. In that case no
            // navigation happens, but the back event is still consumed.
            if (_enumeratorService.EnumeratorInfo?.DoesFeedbackCalls() == true)
            {
                View homeView = _viewFactory.GetView<CallsManagerHomeViewModel>(vm =>
                {
                    vm.QualityCheckPolls = QualityCheckPolls;
                    vm.CallBackPolls = Polls;
                });

                PageController.LoadBody(homeView);
            }

            return true; // False if you want to allow other pages to take this event. Only true if you want to keep it on this viewModel
        }

        private void PollTappedAction(object obj)
        {
            View view = null;

            // Any parameter that is not a PollViewModel leaves view null and ends in the error
            // alert.
            if (obj is PollViewModel poll)
            {
                var survey = poll.Poll;

                if (survey.IsCati())
                {
                    view = _viewFactory.GetView<CallBacksInterviewsGroupedViewModel>(vm =>
                    {
                        vm.QualityCheckPolls = QualityCheckPolls;
                        vm.Poll = poll.Poll;
                    });
                }
                else if (survey.IsCapi())
                {
                    view = _viewFactory.GetView<ReconnectInterviewsListViewModel>(vm =>
                    {
                        vm.QualityCheckPolls = QualityCheckPolls;
                        vm.Poll = poll.Poll;
                    });
                }
                else
                {
                    // Polls that are neither CATI nor CAPI are logged here and leave view null, so
                    // the user sees the error alert instead of navigating.
                    Log.Critical($"{survey?.ToIdVersionString() ?? poll.PollId.ToString()} ({poll.PollName}) is neither CATI nor CAPI, it is {survey?.TaskType}");
                }
            }
            else
            {
                Log.Critical("In PollTappedAction obj is not PollViewModel");
            }

            // Every path that did not create a view falls through to the unexpected error alert.
            if (view != null)
            {
                PageController.LoadBody(view);
            }
            else
            {
                Alerts.ShowUnexpectedError(Page);
            }
        }
    }
}
