/*
 * Backs a header with optional left and right views, plus a back command that publishes a
 * back-button app action through the injected messaging service instead of navigating itself.
 */
using CATI.Core.Messages;
using GarmeRia.Messaging.Common.Services;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.Shared
{
    public class HeaderViewModel : CatiViewModelBase
    {
        readonly IMessagingService _msgService;
        View _customViewLeft;
        View _customViewRight;
        public ICommand BackCommand { get; }
        public View CustomViewLeft
        {
            get => _customViewLeft;
            set => SetProperty(ref _customViewLeft, value);
        }

        public View CustomViewRight
        {
            get => _customViewRight;
            set => SetProperty(ref _customViewRight, value);
        }

        public HeaderViewModel(IMessagingService msgService)
        {
            // Rejecting a null service here means BackAction can send without checking for null.
            _msgService = msgService ?? throw new ArgumentNullException(nameof(msgService));

            BackCommand = new Command(() => this.BackAction());
        }

        private void BackAction()
        {
            _msgService.Send(new AppActionMessage(AppAction.BackButton));
        }
    }
}
