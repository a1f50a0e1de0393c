/*
 * Shows the app's loading progress by listening for LoadingProgressMessage while the page is
 * visible and turning each message into a Progress value and an InfoMessage text for binding. The
 * subscription starts in OnAppearing and ends in OnDisappearing, so messages sent while the page
 * is hidden are not handled. An in-progress message passes its values through, and a finished one
 * sets progress to 1 with a translated text. A failed one resets progress to 0 and opens an error
 * dialog whose buttons quit the application.
 */
using System;
using CATI.Core.Messages;
using CATI.Core.UI.Components;
using GarmeRia.Device.Extensions;
using GarmeRia.Device.Services;
using GarmeRia.InversionOfControl.Common;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Package.Translator;

namespace CATI.Core.UI.Pages.Shared
{
    public class LoadingAppViewModel : CatiViewModelBase
    {
        private readonly IInversionOfControl _ioc;
        private readonly IMessagingService _messagingService;
        private double _progress;
        private string _infoMessage;

        public double Progress
        {
            get => _progress;
            set => SetProperty(ref _progress, value);
        }
        public string InfoMessage
        {
            get => _infoMessage;
            set => SetProperty(ref _infoMessage, value);
        }

        public LoadingAppViewModel(IInversionOfControl ioc,
            IMessagingService messagingService)
        {
            _ioc = ioc ?? throw new ArgumentNullException(nameof(ioc));
            _messagingService = messagingService
                ?? throw new ArgumentNullException(nameof(messagingService));
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            // This view model is the subscriber key. The Unsubscribe in OnDisappearing uses the
            // same key, so the two calls must stay paired or the handler would keep running after
            // the page leaves.
            _messagingService.Subscribe<LoadingProgressMessage>(this, LoadingProgressHandler);
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();
            _messagingService.Unsubscribe<LoadingProgressMessage>(this);
        }

        private void LoadingProgressHandler(IMessagingService msgService,
            LoadingProgressMessage msg)
        {
            // A state not listed below matches no case and is ignored, leaving the current
            // progress and text unchanged.
            switch (msg.State)
            {
                case LoadingProgressState.InProgress:
                    UpdateProgress(msg.Progress, msg.Message);
                    break;
                case LoadingProgressState.Finished:
                    UpdateProgress(1,
                        Translate.GetTranslation("dialog.loading_finished", "Loading Finished", null, true));
                    break;
                case LoadingProgressState.Failed:
                    var loadFailed = Translate.GetTranslation("dialog.loading_failed", "Loading Failed", null, true);
                    // A message from the sender wins. The generic contact-manager text is used
                    // only when msg.Message is null, so an empty string is shown as it is.
                    var outMsg = msg.Message ??
                        Translate.GetTranslation("dialog.loading_app_error_contact_manager",
                            "An error happened while loading the application. Please contact your manager for support.",
                            null, true);
                    // The bar drops to 0 and shows only the short failure title, while the dialog
                    // carries the longer explanation.
                    UpdateProgress(0, loadFailed);
                    // The service is looked up once, before the dialog opens. If the lookup yields
                    // null, both callbacks skip QuitApplication because of ?. and do not throw.
                    var deviceService = (IDeviceService)_ioc.TryGet(typeof(IDeviceService));
                    ThreadHelper.RunOnUiThread(() =>
                    {
                        Alerts.ShowConfirmErrorDialog(Page, loadFailed, outMsg,
                            QuickTranslate.DialogOk,
                            () => deviceService?.QuitApplication(),
                            () => deviceService?.QuitApplication(),
                            true);
                    });
                    break;
            }
        }

        private void UpdateProgress(double progress, string message)
        {
            // Both values are set together in one callback given to RunOnUiThread, so the bound
            // bar and text change as a pair.
            ThreadHelper.RunOnUiThread(() =>
            {
                Progress = progress;
                InfoMessage = message;
            });
        }
    }
}
