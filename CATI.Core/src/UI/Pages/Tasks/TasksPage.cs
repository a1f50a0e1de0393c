/*
 * A white-background tasks page and its controller. The controller listens for poll messages only
 * while the page is visible: it subscribes on appearing and unsubscribes on disappearing. A
 * dashboard update message refreshes the survey list of the home view model on the UI thread. The
 * starting body is the view for TasksHomeViewModel, configured from UpdateData.
 */
using CATI.Core.Messages;
using GarmeRia.Core.Extensions;
using GarmeRia.Device.Services;
using GarmeRia.UI.PagesWithSubviews.Services;
using GarmeRia.InversionOfControl.Common;
using GarmeRia.Messaging.Common.Services;
using System;
using GarmeRia.Core;
using GarmeRia.UI.PagesWithSubviews.ViewModels;
using Xamarin.Forms;
using CATI.Core.UI.Pages.Shared;

namespace CATI.Core.UI.Pages.Tasks
{
    public class TasksPage : CatiHeaderBodyFooterPage
    {
        public TasksPage() : base(Color.White)
        {
        }
    }

    public class TasksPageController : CatiHeaderBodyFooterPageController
    {
        /// <summary>
        /// Read only when StartingBody creates the view, so changing it afterwards does not affect
        /// RefreshDataOnShow on an existing view model.
        /// </summary>
        public bool UpdateData { get; set; }
        private readonly IViewFactory _viewFactory;
        private readonly IMessagingService _msgService;

        // Constructors

        public TasksPageController(
            IInversionOfControl ioc,
            IViewFactory viewFactory,
            IMessagingService msgService) : base(ioc)
        {
            _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
            _msgService = msgService ?? throw new ArgumentNullException(nameof(msgService));
        }

        // Life Cycle

        public override void OnAppearing()
        {
            // Subscribing with this controller as the subscriber lets OnDisappearing remove the
            // same subscription by passing this again.
            _msgService.Subscribe<CatiPollMessage>(this, CatiPollMessageHandler);
            base.OnAppearing();
        }

        // Overrides

        public override View StartingBody()
        {
            return _viewFactory.GetView<TasksHomeViewModel>(vm =>
            {
                vm.RefreshDataOnShow = UpdateData;
            });
        }

        /// <summary>
        /// When the body's binding context is a ViewModelBase, that view model's OnBackButton
        /// result is returned. Any other body, or no body, logs a warning and returns false.
        /// </summary>
        public override bool OnBackButton()
        {
            if (Body?.BindingContext is ViewModelBase vm)
            {
                if (!vm.OnBackButton())
                    return false;
                return true;
            }
            Log.Warning("Back button pressed in home page but not handled by current ViewModelBase");
            return false;
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();
            _msgService.Unsubscribe<CatiPollMessage>(this);
        }

        // Handlers

        private void CatiPollMessageHandler(
            IMessagingService msgService,
            CatiPollMessage msg)
        {
            // Only UpdateDashboard is handled, and other message types are ignored. The refresh
            // happens only when the current body is bound to a TasksHomeViewModel.
            switch (msg.Type)
            {
                case CatiPollMessageType.UpdateDashboard:

                    // Update Dashboard
                    var bindingContext = this.Body?.BindingContext;

                    if (bindingContext is TasksHomeViewModel hvm)
                    {
                        GarmeRia.Device.Extensions.ThreadHelper.RunOnUiThread(() =>
                        {
                            hvm.UpdateSurveyList(false);
                        });
                    }

                    break;
            }
        }
    }
}
