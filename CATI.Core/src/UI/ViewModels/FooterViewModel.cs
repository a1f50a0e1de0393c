/*
 * Runs the footer navigation bar. Each tab command sends a PageLoadMessage for its page through
 * the messaging service, unless Page is already that page type. While the footer is shown, it also
 * keeps a callback count in step with the app. OnAppearing reads the debug flag and the last known
 * count and subscribes to AppCallBackMessage, and OnDisappearing removes that subscription, so the
 * two calls are meant to come in pairs. Each update message makes the handler read the count again
 * and assign it on the UI thread.
 */
using System;
using System.Windows.Input;
using CATI.Core.Messages;
using CATI.Core.Services;
using CATI.Core.UI.Pages;
using GarmeRia.Core;
using GarmeRia.Device.Extensions;
using GarmeRia.Messaging.Common.Model;
using GarmeRia.Messaging.Common.Services;
using Xamarin.Forms;

namespace CATI.Core.UI.ViewModels
{
    public class FooterViewModel: CatiViewModelBase
    {
        /// <summary>
        /// Used both to subscribe to callback updates and to send page-load requests.
        /// </summary>
        private readonly IMessagingService _msgService;
        private readonly InterviewerAppService _interviewerAppService;

        private bool _isDebug;
        /// <summary>
        /// Stays 0 until OnAppearing reads the stored count.
        /// </summary>
        private int _callBacksAvailable;

        public ICommand TasksCommand { get; }
        public ICommand CallBackCommand { get; }
        public ICommand CaseLogCommand { get; }
        public ICommand StatsCommand { get; }
        public ICommand SettingsCommand { get; }


        public FooterViewModel(IMessagingService msgService, InterviewerAppService interviewerAppService)
        {
            _msgService = msgService ?? throw new ArgumentNullException(nameof(msgService));
            _interviewerAppService = interviewerAppService ?? throw new ArgumentNullException(nameof(interviewerAppService));

            // These commands are built without a can-execute check, so they stay enabled and the
            // page check happens inside each action.
            TasksCommand = new Command(() => TasksAction());
            CallBackCommand = new Command(() => CallBackAction());
            CaseLogCommand = new Command(() => CaseLogAction());
            StatsCommand = new Command(() => { });
            SettingsCommand = new Command(() => SettingsAction());
        }


        public bool IsDebug
        {
            get => _isDebug;
            set => SetProperty(ref _isDebug, value);
        }

        public int CallBacksAvailable
        {
            get => _callBacksAvailable;
            set => SetProperty(ref _callBacksAvailable, value);
        }


        public override void OnAppearing()
        {
            base.OnAppearing();
            // Read again on every appearance, not once in the constructor.
            IsDebug = CatiApp.Config.Debug;
            // Passing this as the subscriber is what lets OnDisappearing remove exactly this
            // registration.
            _msgService.Subscribe<AppCallBackMessage>(this, CallBackMessageHandler);
            // The count is read after subscribing, so an update that arrives between the two steps
            // still causes another read.
            CallBacksAvailable = _interviewerAppService.GetLastKnownCallBackCount();
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();
            // Stops the count from being updated while the footer is hidden.
            _msgService.Unsubscribe<AppCallBackMessage>(this);
        }

        private void CallBackMessageHandler(IMessagingService msgService, AppCallBackMessage msg)
        {
            // Other AppCallBack types are ignored. The message carries no count, so the service is
            // asked for it again.
            if (msg.Type == AppCallBack.CallBacksUpdated)
            {
                // The setter drives bound UI, so the assignment is moved to the UI thread.
                ThreadHelper.RunOnUiThread(() => CallBacksAvailable = _interviewerAppService.GetLastKnownCallBackCount());
            }
        }

        private void TasksAction()
        {
            // Tapping the tab of the page already shown sends nothing.
            if(!(Page is TasksPage))
                _msgService.Send(new PageLoadMessage(PageLoad.Tasks));
        }

        private void CallBackAction()
        {
            if(!(Page is CallBackPage))
                _msgService.Send(new PageLoadMessage(PageLoad.CallBack));
        }

        private void CaseLogAction()
        {
            if (!(Page is CaseLogPage))
                _msgService.Send(new PageLoadMessage(PageLoad.CaseLog));
        }

        private void SettingsAction()
        {
            if(!(Page is SettingsPage))
                _msgService.Send(new PageLoadMessage(PageLoad.Settings));
        }
    }
}
