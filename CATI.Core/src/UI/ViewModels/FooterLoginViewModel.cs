/*
 * Footer view model with bindable flags for back and settings buttons, a slot for a custom view,
 * and a settings command that callers assign from outside. Only BackCommand is built here; it
 * sends an AppActionMessage of AppAction.BackButton with no payload through the messaging service.
 * ShowSettings starts true and ShowBack false, and SettingsCommand stays null until a caller sets
 * it.
 */
using CATI.Core;
using CATI.Core.Messages;

using GarmeRia.Core;
using GarmeRia.Messaging.Common.Services;

using System.Windows.Input;

using Xamarin.Forms;

namespace CATI.Core.UI.ViewModels
{
    public class FooterLoginViewModel : CatiViewModelBase
    {
        private bool _showBack;

        private bool _showSettings = true;

        private View _customView;

        private ICommand _settingsCommand;

        public bool ShowBack
        {
            get => _showBack;
            set => SetProperty(ref _showBack, value);
        }

        public bool ShowSettings
        {
            get => _showSettings;
            set => SetProperty(ref _showSettings, value);
        }

        public View CustomView
        {
            get => _customView;
            set => SetProperty(ref _customView, value);
        }

        public ICommand SettingsCommand
        {
            get => _settingsCommand;
            set => SetProperty(ref _settingsCommand, value);
        }

        private readonly IMessagingService _messagingService;

        public ICommand BackCommand { get; }
        
        public FooterLoginViewModel(IMessagingService messagingService)
        {
            _messagingService = messagingService ?? throw new System.ArgumentNullException(nameof(messagingService));

            BackCommand = new Command(() => BackAction());
        }

        private void BackAction()
        { 
            _messagingService.Send(new AppActionMessage(AppAction.BackButton, null));
        }

    }
}
