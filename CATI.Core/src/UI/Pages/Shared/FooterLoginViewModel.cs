/*
 * Holds the bindable state of a login-page footer: back and settings visibility, an optional
 * custom view and a settings command. The back command does not navigate itself; it sends an
 * AppAction.BackButton message through the injected messaging service.
 */
using System;
using System.Windows.Input;
using CATI.Core.Messages;
using GarmeRia.Messaging.Common.Model;
using GarmeRia.Messaging.Common.Services;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.Shared
{
    public class FooterLoginViewModel : CatiViewModelBase
    {
        private bool _showBack;
        /// <summary>
        /// The settings button starts visible, while back starts hidden.
        /// </summary>
        private bool _showSettings = true;
        private View _customView;
        private ICommand _settingsCommand;
        private readonly IMessagingService _messagingService;
        public bool ShowBack
        {
            get { return _showBack; }
            set { SetProperty(ref _showBack, value); }
        }

        /// <summary>
        /// The name page controllers use for <see cref="ShowBack"/>.
        /// </summary>
        public bool IsBackAvailable
        {
            get => ShowBack;
            set => ShowBack = value;
        }

        public bool ShowSettings
        {
            get { return _showSettings; }
            set { SetProperty(ref _showSettings, value); }
        }

        public View CustomView
        {
            get { return _customView; }
            set { SetProperty(ref _customView, value); }
        }

        /// <summary>
        /// The owning page supplies this after construction; until then it is null.
        /// </summary>
        public ICommand SettingsCommand
        {
            get { return _settingsCommand; }
            set { SetProperty(ref _settingsCommand, value); }
        }

        public ICommand BackCommand { get; }

        public FooterLoginViewModel(IMessagingService messagingService)
        {
            // A missing service fails here rather than on the first back press.
            _messagingService = messagingService ?? throw new ArgumentNullException(nameof(messagingService));
            // The can-execute delegate always returns true, so the command never reports itself as
            // disabled.
            BackCommand = new Command(()=>BackAction(), ()=> true);
        }

        private void BackAction()
        {
            _messagingService.Send(new AppActionMessage(AppAction.BackButton));
        }
    }
}
