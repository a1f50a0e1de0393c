/*
 * Shows the survey's introduction for a quality-check interview and lets the user go on to the
 * review or record a refusal. Five context values (CallBackPolls, Polls, Poll, Surveys, Survey)
 * must be set on it before it appears, or OnAppearing throws. Back and Complete hand all five on
 * to the interview and review steps. A refusal is first posted to the server as a comment; only on
 * success does it move to the performed-interviews list, passing Surveys as AllSurveys and not the
 * refused Survey.
 */
using CATI.Core.Messages;
using CATI.Core.Models;
using CATI.Core.Network;
using CATI.Core.Services;
using CATI.Core.UI.Components;
using CATI.Core.UI.Dialog;
using GarmeRia.Core;
using GarmeRia.Device.Services;
using GarmeRia.Messaging.Common;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Network.Common.Models;
using GarmeRia.Network.Common.Services;
using GarmeRia.Package.Survey.Services;
using GarmeRia.UI.Common.Components;
using GarmeRia.UI.PagesWithSubviews.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace CATI.Core.UI.ViewModels
{
    public class QualityCheckInterviewIntroViewModel : CatiBodyViewModelBase
    {
        public ICommand CompleteCommand { get; }
        public ICommand RefusalCommand { get; }

        private readonly IViewFactory _viewFactory;
        private readonly IRestService _restService;
        private readonly INetworkSettings _networkSettings;

        /// <summary>
        /// Context handed in by the previous step through GetView's setup callback; OnAppearing
        /// requires all of them.
        /// </summary>
        public IList<PollViewModel> CallBackPolls { get; set; }
        public IList<QualityCheckPollInfo> Polls { get; set; }
        private QualityCheckPollInfo _poll;
        public QualityCheckPollInfo Poll { get => _poll; set => SetProperty(ref _poll, value); }

        public IList<QualityCheckData> Surveys { get; set; }
        public QualityCheckData Survey { get; set; }

        /// <summary>
        /// The markup shown on this page, taken straight from the current survey and null when
        /// there is none.
        /// </summary>
        public string IntroHtml => Survey?.IntroductionMessage;

        public QualityCheckInterviewIntroViewModel(IMessagingService msgService
            , EnumeratorService enumeratorService
            , NetworkService networkService
            , SurveySyncController surveySyncController
            , IViewFactory viewFactory
            , IRestService restService
            , INetworkSettings networkSettings)
            : base(msgService, enumeratorService, networkService, surveySyncController)
        {
            _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
            _restService = restService ?? throw new ArgumentNullException(nameof(restService));
            _networkSettings = networkSettings ?? throw new ArgumentNullException(nameof(networkSettings));

            CompleteCommand = new Command(() => { CompleteAction(); });
            // The async lambda lets the command await the request without blocking the UI thread.
            RefusalCommand = new Command(async () => { await RefusalActionAsync(); });
        }

        public override void OnAppearing()
        {
            base.OnAppearing();

            if (null == CallBackPolls)
            {
                // The checks run here rather than in the constructor because these values arrive
                // through property setters after construction.
                throw new ArgumentNullException(nameof(CallBackPolls) + " must be supplied to this view");
            }
            if (null == Polls)
            {
                throw new ArgumentNullException(nameof(Polls) + " must be supplied to this view");
            }
            if (null == Poll)
            {
                throw new ArgumentNullException(nameof(Poll) + " must be supplied to this view");
            }
            if (null == Surveys)
            {
                throw new ArgumentNullException(nameof(Surveys) + " must be supplied to this view");
            }
            if (null == Survey)
            {
                throw new ArgumentNullException(nameof(Survey) + " must be supplied to this view");
            }
        }

        public override bool OnBackButton()
        {
            var view = _viewFactory.GetView<QualityCheckInterviewViewModel>((vm) =>
            {
                vm.CallBackPolls = CallBackPolls;
                vm.Polls = Polls;
                vm.Poll = Poll;
                vm.Surveys = Surveys;
                vm.Survey = Survey;
            });
            PageController.LoadBody(view);

            return true;
        }

        private void CompleteAction()
        {
            var view = _viewFactory.GetView<QualityCheckInterviewReviewViewModel>((vm) =>
            {
                vm.CallBackPolls = CallBackPolls;
                vm.Polls = Polls;
                vm.Poll = Poll;
                vm.Surveys = Surveys;
                vm.Survey = Survey;
            });
            PageController.LoadBody(view);
        }

        private async Task RefusalActionAsync()
        {
            // Ignores repeated taps while a request is in flight; the finally block clears the
            // flag after success, a failed response or an exception.
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;
            try
            {
                var req = new RequestQualityCheckAddComment();
                // The comment is tied to the interview through its UserPollStateId and sent to the
                // configured endpoint with the stored token.
                var post = new RequestQualityCheckAddComment.PostData(RequestQualityCheckAddComment.CommentType.Refused)
                {
                    UserPollStateId = Survey.UserPollStateId,
                    Notes = "Refused",
                };
                var resp = await req.DoRequestAsync(post, _restService, _networkSettings.ApiEndpoint, _networkSettings.Token, false);
                if (!resp.IsSuccess())
                {
                    // On failure the user stays on this page after the network error is shown.
                    Alerts.ShowNetworkError(Page, resp);
                    return;
                }

                // Survey is not passed on, since the refused interview is finished; the list gets
                // the full set through AllSurveys.
                var view = _viewFactory.GetView<QualityCheckInterviewsPerformedViewModel>((vm) =>
                {
                    vm.CallBackPolls = CallBackPolls;
                    vm.Polls = Polls;
                    vm.Poll = Poll;
                    vm.AllSurveys = Surveys;
                });
                PageController.LoadBody(view);
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
