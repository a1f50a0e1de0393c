/*
 * Shows the introduction step of a quality-check callback interview and sends the user onward from
 * it. The page gets its state through the five list and selection properties, which whoever
 * creates it fills in. OnAppearing checks that they are all set. Each way out builds the next view
 * model through the view factory, hands it the same state, and loads it with PageController. A
 * refusal first posts a "Refused" comment to the API and only changes page if that request
 * succeeds.
 */
using CATI.Core.Models;
using CATI.Core.Network;
using CATI.Core.Services;
using CATI.Core.UI.Components;
using CATI.Core.UI.Pages.Shared;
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
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.CallBack
{
    public class QualityCheckInterviewIntroViewModel : CatiBodyViewModelBase
    {
        private readonly IViewFactory _viewFactory;
        private readonly IRestService _restService;
        private readonly INetworkSettings _networkSettings;

        public ICommand CompleteCommand { get; }
        public ICommand RefusalCommand { get; }

        public QualityCheckInterviewIntroViewModel(Info info, IMessagingService msgService, EnumeratorService enumeratorService, NetworkService networkService, SurveySyncController surveySyncController,
            IViewFactory viewFactory, IRestService restService, INetworkSettings networkSettings) : base(info, msgService, enumeratorService, networkService, surveySyncController)
        {
            _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
            _restService = restService ?? throw new ArgumentNullException(nameof(restService));
            _networkSettings = networkSettings ?? throw new ArgumentNullException(nameof(networkSettings));

            // Complete only switches pages, so it runs synchronously, while Refusal awaits a
            // network request inside an async lambda.
            CompleteCommand = new Command(() => CompleteAction());
            RefusalCommand = new Command(async () => await RefusalActionAsync());
        }

        /// <summary>
        /// These five properties carry the page's state and must be assigned before the view
        /// appears.
        /// </summary>
        public IList<PollViewModel> CallBackPolls { get; set; }
        public IList<QualityCheckPollInfo> Polls { get; set; }

        private QualityCheckPollInfo _poll;
        public QualityCheckPollInfo Poll
        {
            get => _poll;
            set => SetProperty(ref _poll, value);
        }

        public IList<QualityCheckData> Surveys { get; set; }

        public QualityCheckData Survey { get; set; }

        /// <summary>
        /// Returns null while Survey is unset, so bindings read before OnAppearing get no text
        /// instead of an exception.
        /// </summary>
        public string IntroHtml => Survey?.IntroductionMessage;

        public override void OnAppearing()
        {
            base.OnAppearing();

            // The checks run after base.OnAppearing, and the first unset property in this order
            // throws.
            if (CallBackPolls == null) throw new ArgumentNullException("CallBackPolls must be supplied to this view");
            if (Polls == null) throw new ArgumentNullException("Polls must be supplied to this view");
            if (Poll == null) throw new ArgumentNullException("Poll must be supplied to this view");
            if (Surveys == null) throw new ArgumentNullException("Surveys must be supplied to this view");
            if (Survey == null) throw new ArgumentNullException("Survey must be supplied to this view");
        }

        /// <summary>
        /// Going back reloads the interview view with the same state and reports the back press as
        /// handled by returning true.
        /// </summary>
        public override bool OnBackButton()
        {
            var view = _viewFactory.GetView<QualityCheckInterviewViewModel>(vm =>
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

        /// <summary>
        /// Completing moves on to the review view with the full state unchanged.
        /// </summary>
        private void CompleteAction()
        {
            var view = _viewFactory.GetView<QualityCheckInterviewReviewViewModel>(vm =>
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
            // IsBusy drops repeat taps while a refusal request is in flight, and the finally block
            // clears it whether the request succeeds, fails or throws.
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;

                var request = new RequestQualityCheckAddComment();
                // The refusal is recorded against the current survey's UserPollStateId with fixed
                // notes text.
                var postData = new RequestQualityCheckAddComment.PostData(RequestQualityCheckAddComment.CommentType.Refused)
                {
                    UserPollStateId = Survey.UserPollStateId,
                    Notes = "Refused"
                };

                var response = await request.DoRequestAsync(postData, _restService, _networkSettings.ApiEndpoint, _networkSettings.AuthProvider);

                // If the request fails, the network error is shown and the user stays on this
                // page.
                if (!response.IsSuccess())
                {
                    Alerts.ShowNetworkError(Page, response);
                    return;
                }

                // The performed-interviews view gets Surveys as AllSurveys and no single Survey,
                // so it opens on the list rather than this interview.
                var view = _viewFactory.GetView<QualityCheckInterviewsPerformedViewModel>(vm =>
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
