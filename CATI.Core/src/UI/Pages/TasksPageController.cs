/*
 * Controller for the tasks home page. It builds the body from TasksHomeViewModel and passes
 * back-button presses to that view model. While the page is showing, it listens for poll messages,
 * and a case-list change refreshes the survey list in the background. It subscribes in OnAppearing
 * and unsubscribes in OnDisappearing, so messages are handled only between those two calls.
 */
using GarmeRia.Device.Services;
using GarmeRia.InversionOfControl.Common;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.UI.PagesWithSubviews.Services;
using System;
using System.Threading.Tasks;
using CATI.Core.Messages;
using CATI.Core.UI.ViewModels;

namespace CATI.Core.UI.Pages
{
    public class TasksPageController : CatiHeaderBodyFooterPageController
    {
        private readonly IViewFactory _viewFactory;
        private readonly IMessagingService _msgService;
        private readonly ILocationService _locationService;

        /// <summary>
        /// Copied into the view model when StartingBody runs; setting it later does not affect a
        /// body that is already built.
        /// </summary>
        public bool UpdateData { get; set; }

        public TasksPageController(IInversionOfControl ioc, IViewFactory viewFactory, IMessagingService msgService) : base(ioc)
        {
            _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
            _msgService = msgService ?? throw new ArgumentNullException(nameof(msgService));
            // Resolved with TryGet rather than taken as a constructor argument, so no null check
            // is made for it here.
            _locationService = (ILocationService)ioc.TryGet(typeof(ILocationService));
        }

        public override void OnAppearing()
        {
            _msgService.Subscribe<CatiPollMessage>(this, CatiPollMessageHandler);

            base.OnAppearing();
        }

        public override Xamarin.Forms.View StartingBody()
        {
            return _viewFactory.GetView<TasksHomeViewModel>(vm =>
             {
                 vm.RefreshDataOnShow = UpdateData;
             });
        }

        public override bool OnBackButton()
        {
            var vm = Body?.BindingContext as GarmeRia.UI.PagesWithSubviews.ViewModels.ViewModelBase;
            if (vm != null)
            {
                // Returns the view model's own answer; the if and else together give the same
                // value as returning the call directly.
                if (!vm.OnBackButton())
                    return false;
                else
                    return true;
            }
            else
            {
                GarmeRia.Core.Log.Warning("Back button pressed in home page but not handled by " +
                                                "current ViewModelBase");
                // When the body has no ViewModelBase, the press is logged and false is returned.
                return false;
            }
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();

            _msgService.Unsubscribe<CatiPollMessage>(this);
        }

        private void CatiPollMessageHandler(IMessagingService msgService, CatiPollMessage msg)
        {
            switch (msg.Type)
            {
                case CatiPollMessageType.CaseListChanged:
                    if (Body?.BindingContext is TasksHomeViewModel hvm)
                        Task.Run(() => { hvm.UpdateSurveyList(false); });
                    break;
            }
        }
    }
}
