/*
 * Backs the shared footer, whose six commands request navigation by sending a PageLoadMessage
 * through the messaging service, each skipping the send when the current Page is already of the
 * target type. OnAppearing subscribes to AppCallBackMessage and seeds the appointment and callback
 * counts from the interviewer app service. Whenever a NotifyAs message arrives, the handler
 * re-reads both counts on the UI thread. OnDisappearing removes the subscription, so the two calls
 * are expected in pairs.
 */
using System;
using System.Windows.Input;
using CATI.Core.Messages;
using CATI.Core.UI.Pages.Billing;
using CATI.Core.UI.Pages.CallBack;
using CATI.Core.UI.Pages.CaseLog;
using CATI.Core.UI.Pages.EnumeratorStats;
using CATI.Core.UI.Pages.Settings;
using CATI.Core.UI.Pages.Tasks;
using GarmeRia.Device.Extensions;
using GarmeRia.Messaging.Common.Model;
using GarmeRia.Messaging.Common.Services;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.Shared {
    public class FooterViewModel : CatiViewModelBase {
        private readonly IMessagingService _msgService;

        public ICommand TasksCommand { get; }
        public ICommand CallBackCommand { get; }
        public ICommand CaseLogCommand { get; }
        public ICommand StatsCommand { get; }
        public ICommand BillingCommand { get; }
        public ICommand SettingsCommand { get; }

        private readonly Services.InterviewerAppService _interviewerAppService;
        private readonly Services.EnumeratorService _enumeratorService;

        /// <summary>
        /// All three services are required, and a null argument throws ArgumentNullException before
        /// any command is created.
        /// </summary>
        public FooterViewModel(IMessagingService msgService,
            Services.InterviewerAppService interviewerAppService,
            Services.EnumeratorService enumeratorService) {
            _msgService = msgService ?? throw new ArgumentNullException(nameof(msgService));
            _interviewerAppService = interviewerAppService ?? throw new ArgumentNullException(nameof(interviewerAppService));
            _enumeratorService = enumeratorService ?? throw new ArgumentNullException(nameof(enumeratorService));

            // Each command has no CanExecute check, so the buttons stay enabled and repeat
            // navigation is filtered inside the actions.
            TasksCommand = new Command(() => TasksAction());
            CallBackCommand = new Command(() => CallBackAction());
            CaseLogCommand = new Command(() => CaseLogAction());
            StatsCommand = new Command(() => StatsAction());
            BillingCommand = new Command(() => BillingAction());
            SettingsCommand = new Command(() => SettingsAction());
        }

        /// <summary>
        /// Always false, so the stats button is hidden even though StatsCommand still works if
        /// invoked.
        /// </summary>
        public bool ShowStats => false;
        /// <summary>
        /// False when EnumeratorInfo is null as well as when billing is not permitted, and
        /// evaluated on every read.
        /// </summary>
        public bool ShowBilling => _enumeratorService.EnumeratorInfo?.CanSeeBilling ?? false;

        private bool _isDebug;

        public bool IsDebug {
            get => _isDebug;
            set => SetProperty(ref _isDebug, value);
        }

        private int _callBacksAvailable;

        public int CallBacksAvailable {
            get => _callBacksAvailable;
            set => SetProperty(ref _callBacksAvailable, value);
        }

        private int _appointmentsAvailable;

        public int AppointmentsAvailable {
            get => _appointmentsAvailable;
            set => SetProperty(ref _appointmentsAvailable, value);
        }

        public override void OnAppearing() {
            base.OnAppearing();
            // Copied from the app config each time the page appears.
            IsDebug = CatiApp.Config.Debug;

            _msgService.Subscribe<AppCallBackMessage>(this, CallBackMessageHandler);

            AppointmentsAvailable = _interviewerAppService.GetLastKnowAppointmentCount();
            CallBacksAvailable = _interviewerAppService.GetLastKnownCallBackCount();
        }

        public override void OnDisappearing() {
            base.OnDisappearing();
            // Stops delivery while the footer is hidden, and OnAppearing subscribes again next
            // time.
            _msgService.Unsubscribe<AppCallBackMessage>(this);
        }

        private void CallBackMessageHandler(IMessagingService msgService, AppCallBackMessage msg) {
            // Only NotifyAs refreshes the counts, which are re-read from the service rather than
            // taken from the message.
            if (msg.Type == AppCallBackMessageType.NotifyAs) {
                ThreadHelper.RunOnUiThread(() => {
                    AppointmentsAvailable = _interviewerAppService.GetLastKnowAppointmentCount();
                    CallBacksAvailable = _interviewerAppService.GetLastKnownCallBackCount();
                });
            }
        }

        private void TasksAction() {
            // Pressing the button for the page already shown sends nothing; otherwise navigation
            // is left to whichever subscriber handles PageLoadMessage.
            if (Page is not TasksPage) {
                _msgService.Send(new PageLoadMessage(PageLoad.Tasks, null));
            }
        }

        private void CallBackAction() {
            if (Page is not CallBackPage) {
                _msgService.Send(new PageLoadMessage(PageLoad.CallBack, null));
            }
        }

        private void CaseLogAction() {
            if (Page is not CaseLogPage) {
                _msgService.Send(new PageLoadMessage(PageLoad.CaseLog, null));
            }
        }

        private void StatsAction() {
            if (Page is not StatsPage) {
                _msgService.Send(new PageLoadMessage(PageLoad.Stats, null));
            }
        }

        private void BillingAction() {
            if (Page is not BillingPage) {
                _msgService.Send(new PageLoadMessage(PageLoad.Billing, null));
            }
        }

        private void SettingsAction() {
            // Same guard as the other actions, keyed on SettingsPage.
            if (Page is not SettingsPage) {
                _msgService.Send(new PageLoadMessage(PageLoad.Settings, null));
            }
        }
    }
}
