/*
 * Closes a quality-check review with a translated, bold thank-you message and offers two ways on:
 * start another check or open the task list. The same five context values as the earlier steps
 * must be set before it appears, or OnAppearing throws. Starting anew, and the back button, return
 * to the performed-interviews list with only CallBackPolls, Polls and Poll. The task list is
 * reached by sending a page-load message, not by loading a body here.
 */
using CATI.Core.Messages;
using CATI.Core.Models;
using CATI.Core.Services;
using CATI.Core.UI.Components;
using GarmeRia.Core;
using GarmeRia.Device.Services;
using GarmeRia.Messaging.Common;
using GarmeRia.Messaging.Common.Model;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Translator;
using GarmeRia.UI.PagesWithSubviews.Services;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;

namespace CATI.Core.UI.ViewModels
{
    public class QualityCheckInterviewReviewEndViewModel : CatiBodyViewModelBase
    {
        public ICommand StartNewCommand { get; }
        public ICommand MyTasksCommand { get; }

        /// <summary>
        /// Kept for MyTasksAction as well as passed to the base class.
        /// </summary>
        private readonly IMessagingService _msgService;
        private readonly IViewFactory _viewFactory;

        /// <summary>
        /// Context handed in by the review step; OnAppearing requires all five even though only the
        /// first three are passed on.
        /// </summary>
        public IList<PollViewModel> CallBackPolls { get; set; }
        public IList<QualityCheckPollInfo> Polls { get; set; }
        private QualityCheckPollInfo _poll;
        public QualityCheckPollInfo Poll { get => _poll; set => SetProperty(ref _poll, value); }

        public IList<QualityCheckData> Surveys { get; set; }
        public QualityCheckData Survey { get; set; }

        private string _thankYouHtml;
        public string ThankYouHtml { get => _thankYouHtml; set => SetProperty(ref _thankYouHtml, value); }

        public QualityCheckInterviewReviewEndViewModel(IMessagingService msgService
            , EnumeratorService enumeratorService
            , NetworkService networkService
            , SurveySyncController surveySyncController
            , IViewFactory viewFactory)
            : base(msgService, enumeratorService, networkService, surveySyncController)
        {
            _msgService = msgService ?? throw new System.ArgumentNullException(nameof(msgService));
            _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));

            StartNewCommand = new Command(() => { StartNewAction(); });
            MyTasksCommand = new Command(() => { MyTasksAction(); });
        }

        public override void OnAppearing()
        {
            base.OnAppearing();

            if (null == CallBackPolls)
            {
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

            // Rebuilt each time the view appears, with the English text used when no translation
            // is found.
            ThankYouHtml = "<b>" + Translate.GetTranslation("common.thank_you_for_your_time", "Thank you for your time!") + "</b>";
        }

        public override bool OnBackButton()
        {
            // Back behaves like starting a new check, so it never returns to the finished review.
            StartNewAction();

            return true;
        }

        private void StartNewAction()
        {
            var view = _viewFactory.GetView<QualityCheckInterviewsPerformedViewModel>((vm) =>
            {
                vm.CallBackPolls = CallBackPolls;
                vm.Polls = Polls;
                vm.Poll = Poll;
            });
            PageController.LoadBody(view);
        }

        private void MyTasksAction()
        {
            // Switching to the task list is left to whatever handles PageLoadMessage; it is sent
            // on the background messaging thread.
            _msgService.Send(new PageLoadMessage(PageLoad.Tasks), MessagingThread.Background);
        }
    }
}
