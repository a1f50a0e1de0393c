/*
 * Turns a footer back-button press into a BackButton app-action message sent through the injected
 * messaging service, leaving the response to whatever receives that message.
 */
using CATI.Core.Messages;
using GarmeRia.Messaging.Common.Services;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.Shared
{
    public class FooterBackViewModel : CatiViewModelBase
    {
        private readonly IMessagingService _msgService;
        public ICommand BackCommand { get; }

        public FooterBackViewModel(IMessagingService msgService)
        {
            // A null service fails at construction instead of at the first back press.
            _msgService = msgService ?? throw new ArgumentNullException(nameof(msgService));
            
            // No CanExecute predicate is given, so the bound button stays enabled and each press
            // sends one message.
            BackCommand = new Command(() => BackAction());
        }

        private void BackAction()
        {
            _msgService.Send(new AppActionMessage(AppAction.BackButton, null));
        }
    }
}
