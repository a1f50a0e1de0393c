/*
 * Shows loading progress for the app. While the page is visible it subscribes to
 * LoadingProgressMessage: an InProgress message sets Progress and InfoMessage, and a Finished
 * message sets Progress to 1 with a translated "finished" text. OnAppearing subscribes and
 * OnDisappearing unsubscribes, so messages sent while the page is hidden are not shown.
 */
using GarmeRia.Messaging.Common.Services;
using System;
using CATI.Core.Messages;
using GarmeRia.Package.Translator;
using Xamarin.Forms;

namespace CATI.Core.UI.ViewModels
{
    public class LoadingAppViewModel : CatiViewModelBase
    {
        // Private fields
        private readonly IMessagingService _messagingService;
        private double _progress;
        private string _infoMessage;

        /// <summary>
        /// Progress Indicator
        /// </summary>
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

        public LoadingAppViewModel(IMessagingService messagingService)
        {
            _messagingService = messagingService ?? throw new ArgumentNullException(nameof(messagingService));
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            // The view model itself is the subscriber key, which lets OnDisappearing remove
            // exactly this subscription.
            _messagingService.Subscribe<LoadingProgressMessage>(this, LoadingProgressHandler);
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();
            _messagingService.Unsubscribe<LoadingProgressMessage>(this);
        }

        private void LoadingProgressHandler(IMessagingService msgService, LoadingProgressMessage msg)
        {
            // Any other state matches no case and leaves Progress and InfoMessage unchanged.
            switch (msg.State)
            {
                case LoadingProgressState.InProgress:
                    UpdateProgress(msg.Progress, msg.Message);
                    break;

                // 20191030 - Removed the Error state as it's not handled at all here

                case LoadingProgressState.Finished:
                    UpdateProgress(1, Translate.GetTranslation("dialog.loading_finished", "Loading Finished"));
                    break;
            }
        }

        /// <summary>
        /// Updates the progress and info message.
        /// </summary>
        /// <param name="progress">The progress.</param>
        /// <param name="message">The message.</param>
        private void UpdateProgress(double progress, string message)
        {
            // The properties are set on the main thread whichever thread delivered the message.
            // The returned task is not awaited, so the new values may land after UpdateProgress
            // returns.
            Device.InvokeOnMainThreadAsync(() =>
            {
                Progress = progress;
                InfoMessage = message;
            });
        }
    }
}
