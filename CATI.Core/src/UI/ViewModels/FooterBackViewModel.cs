/*
 * Footer view model whose only command, BackCommand, sends an AppActionMessage of
 * AppAction.BackButton with no payload through the injected messaging service.
 */
using CATI.Core.Messages;

using GarmeRia.Core;
using GarmeRia.Messaging.Common.Services;

using System.Windows.Input;

using Xamarin.Forms;

namespace CATI.Core.UI.ViewModels
{
    public class FooterBackViewModel : CatiViewModelBase
    {
        private readonly IMessagingService _msgService;

        public ICommand BackCommand { get; }
 
        public FooterBackViewModel(IMessagingService msgService)
        {
            _msgService = msgService ?? throw new System.ArgumentNullException(nameof(msgService));
            BackCommand = new Command(() => BackAction());
        }

        private void BackAction()
        {
            _msgService.Send(new AppActionMessage(AppAction.BackButton, null));
        }
    }
}
