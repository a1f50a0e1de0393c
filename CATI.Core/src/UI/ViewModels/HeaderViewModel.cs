/*
 * Backs the header bar. It holds two views that a page can place at the left and right of the
 * header. Its back command does not navigate itself; it sends an AppActionMessage with
 * AppAction.BackButton, and whichever subscriber handles that message responds.
 */
using System;
using System.Windows.Input;
using CATI.Core.Messages;
using GarmeRia.Messaging.Common.Model;
using GarmeRia.Messaging.Common.Services;
using Xamarin.Forms;

namespace CATI.Core.UI.ViewModels
{
    public class HeaderViewModel : CatiViewModelBase
    {
        private readonly IMessagingService _msgService;

        /// <summary>
        /// Null until a page assigns one, which leaves that side of the header empty.
        /// </summary>
        private View _customViewLeft;
        private View _customViewRight;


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
            _msgService = msgService ?? throw new ArgumentNullException(nameof(msgService));
            BackCommand = new Command(() => BackAction());
        }

        /// <summary>
        /// The only outgoing action, and it carries no data beyond the action type.
        /// </summary>
        private void BackAction()
        {
            _msgService.Send(new AppActionMessage(AppAction.BackButton));
        }
    }
}
