/*
 * View model for the closing screen of a quality-check interview review, shown after a poll's
 * interview has been reviewed. The caller must fill CallBackPolls, Polls, Poll, Surveys and Survey
 * before the page appears, because OnAppearing rejects any that are missing and then builds a
 * bold, translated thank-you message. Start New and the back button both load the
 * interviews-performed body for the same poll, while My Tasks sends a page-load message to show
 * the task list.
 */
using CATI.Core.Messages;
using CATI.Core.Models;
using CATI.Core.Services;
using CATI.Core.UI.Components;
using CATI.Core.UI.Pages.Shared;
using GarmeRia.Device.Services;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Translator;
using GarmeRia.UI.PagesWithSubviews.Services;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;
using Messaging = GarmeRia.Messaging.Common.Services;

namespace CATI.Core.UI.Pages.CallBack
{
    public class QualityCheckInterviewReviewEndViewModel : CatiBodyViewModelBase
    {
        readonly Messaging.IMessagingService _msgService;
        readonly IViewFactory _viewFactory;
        private QualityCheckPollInfo _poll;
        private string _thankYouHtml;

        public ICommand StartNewCommand { get; }
        public ICommand MyTasksCommand { get; }

        public QualityCheckInterviewReviewEndViewModel(
            Info info,
            Messaging.IMessagingService msgService,
            EnumeratorService enumeratorService,
            NetworkService networkService,
            SurveySyncController surveySyncController,
            IViewFactory viewFactory
            ) : base(info, msgService, enumeratorService, networkService, surveySyncController)
        {
            // Both dependencies are checked here, so a missing service fails at construction
            // rather than later when a command runs.
            _msgService = msgService ?? throw new ArgumentNullException(nameof(msgService));
            _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
            // The commands wrap private methods so the back button can reuse the same Start New
            // path.
            StartNewCommand = new Command(() => StartNewAction());
            MyTasksCommand = new Command(() => MyTasksAction());
            
        }
        /// <summary>
        /// These selection properties are set by whoever creates the view, usually through the view
        /// factory's setup callback, before OnAppearing runs.
        /// </summary>
        public IList<PollViewModel> CallBackPolls { get; set; }
        public IList<QualityCheckPollInfo> Polls { get; set; }
        public QualityCheckPollInfo Poll
        {
            get { return _poll; }
            set { SetProperty(ref _poll, value); }
        }
        public IList<QualityCheckData> Surveys { get; set; }
        public QualityCheckData Survey { get; set; }
        public string ThankYouHtml
        {
            get { return _thankYouHtml; }
            set { SetProperty(ref _thankYouHtml, value); }
        }

        public override void OnAppearing()
        {
            base.OnAppearing();

            // The checks run in order, so only the first missing value is reported.
            if (CallBackPolls == null)
            {
                throw new ArgumentNullException("CallBackPolls must be supplied to this view");
            }
            if(Polls == null)
            {
                throw new ArgumentNullException("Polls must be supplied to this view");
            }
            if(Poll == null)
            {
                throw new ArgumentNullException("Poll must be supplied to this view");
            }
            if (Surveys == null)
            {
                throw new ArgumentNullException("Surveys must be supplied to this view");
            }
            if (Survey == null)
            {
                throw new ArgumentNullException("Survey must be supplied to this view");
            }


            // The translated text is wrapped in bold tags, and the view binds to ThankYouHtml as
            // HTML.
            ThankYouHtml = "<b>" + Translate.GetTranslation("common.thank_you_for_your_time", "Thank you for your time!") + "</b>";
        }

        public override bool OnBackButton()
        {
            // Back behaves exactly like Start New.
            StartNewAction();
            return true;  // Yes We Handled This Back Button Request
        }

        private void StartNewAction()
        {
            // Only the poll lists and the selected poll are carried forward. Surveys and Survey
            // are left behind, since the next view picks an interview again.
            var view = _viewFactory.GetView<QualityCheckInterviewsPerformedViewModel>(vm =>
            {
                vm.CallBackPolls = CallBackPolls;
                vm.Polls = Polls;
                vm.Poll = Poll;
            });
            PageController.LoadBody(view);
        }

        private void MyTasksAction()
        {
            // The task list is opened through a message rather than by loading a body here.
            _msgService.Send(new PageLoadMessage(PageLoad.Tasks));
        }
    }
}
