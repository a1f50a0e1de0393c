/*
 * Backs a callback page that shows a filtered set of reconnect records and decides what happens
 * when one is tapped or Back is pressed. A tapped record must pass three checks in order: the poll
 * has not expired, the record's callback time has been reached, and the permissions are granted.
 * Only then is the callback interview body loaded. The Poll, QualityCheckPolls and
 * ReConnectRecords values are set from outside and handed on to the next view model, so each
 * screen keeps the same context. Back returns to the grouped list and passes on only the poll
 * data.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using GarmeRia.AudioRecording.Services;
using GarmeRia.Core;
using GarmeRia.Device.Services;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Package.Survey.Models;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Translator;
using GarmeRia.UI.PagesWithSubviews.Services;
using CATI.Core.Models;
using CATI.Core.Services;
using CATI.Core.Storage;
using CATI.Core.UI.Components;
using CATI.Core.UI.Extensions;
using CATI.Core.UI.Pages.Shared;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.CallBack
{
    public class CallBacksInterviewsFilteredViewModel : CatiBodyViewModelBase
    {
        private readonly IViewFactory _viewFactory;
        private readonly IDeviceService _deviceService;
        /// <summary>
        /// Used only together with _deviceService, in the permission check and the permission
        /// request before a callback starts.
        /// </summary>
        private readonly IAccessibilityServicePermissions _audioRecordingPermissions;
        private Poll _poll;
        private IList<ReConnectRecord> _reConnectRecords;
        public ICommand InterviewTappedCommand { get; }
        public CallBacksInterviewsFilteredViewModel(Info info, IMessagingService msgService, EnumeratorService enumeratorService,
            NetworkService networkService, SurveySyncController surveySyncController, IViewFactory viewFactory, IDeviceService deviceService,
            IAccessibilityServicePermissions audioRecordingPermissions)
            : base(info, msgService, enumeratorService, networkService, surveySyncController)
        {
            _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
            _deviceService = deviceService ?? throw new ArgumentNullException(nameof(deviceService));
            _audioRecordingPermissions = audioRecordingPermissions ?? throw new ArgumentNullException(nameof(audioRecordingPermissions));
            // The command receives the tapped item as obj and awaits the full check sequence in
            // InterviewTappedActionAsync.
            InterviewTappedCommand = new Command(async (obj) => await InterviewTappedActionAsync(obj));
        }
        /// <summary>
        /// This is a plain property with no SetProperty call, so assigning it raises no change
        /// notification, unlike Poll and ReConnectRecords.
        /// </summary>
        public IList<QualityCheckPollInfo> QualityCheckPolls { get; set; }
        public Poll Poll
        {
            get => _poll;
            set => SetProperty(ref _poll, value);
        }
        public IList<ReConnectRecord> ReConnectRecords
        {
            get => _reConnectRecords;
            set => SetProperty(ref _reConnectRecords, value);
        }
        public override void OnAppearing()
        {
            base.OnAppearing();
        }

        public override bool OnBackButton()
        {
            // Only QualityCheckPolls and Poll go back to the grouped view; ReConnectRecords is not
            // passed.
            View view = _viewFactory.GetView<CallBacksInterviewsGroupedViewModel>(vm =>
            {
                vm.QualityCheckPolls = this.QualityCheckPolls;
                vm.Poll = this.Poll;
            });
            this.PageController.LoadBody(view);
            // Returns true once the grouped body has been loaded in place of this one.
            return true;
        }

        private async Task InterviewTappedActionAsync(object obj)
        {
            // The as cast gives null both for a null argument and for any object that is not a
            // ReConnectRecord, so both cases take the unexpected-error path.
            ReConnectRecord record = obj as ReConnectRecord;
            if (record == null)
            {
                Alerts.ShowUnexpectedError(Page);
                return;
            }
            // With no Poll or no ExpireDate, the expiry check is skipped and the poll is treated
            // as open.
            if (Poll?.ExpireDate != null)
            {
                // For example, an ExpireDate of 10:00 is expired once the UTC clock reads 10:01,
                // and the callback is refused.
                if (Poll.ExpireDate.Value < DateTime.UtcNow)
                {
                    Alerts.ShowConfirmErrorDialog(Page, QuickTranslate.DialogWarning, Translate.GetTranslation("callback.error_poll_expired",
                        "The time span for this poll has expired. You are unable to perform a call back."), QuickTranslate.DialogOk);
                    return;
                }
            }
            // This is decided by the record's RetryDateTimeUtc; when Evaluate returns false, the
            // user sees a warning and nothing is loaded.
            if (!IsCallbackAvailable.Evaluate(record.RetryDateTimeUtc))
            {
                Alerts.ShowConfirmWarnDialog(Page,
                    QuickTranslate.DialogWarning,
                    Translate.GetTranslation("callback.error_call_back_early", "This interview has not reached the call back time. Please try again closer to the scheduled call back time."),
                    QuickTranslate.DialogOk,
                    null,  null,
                    "Start", true);
                return;
            }
            // If the permissions are missing, they are requested and the method returns without
            // navigating, so the user must tap the record again after granting them.
            if (!await Alerts.CheckPermissionsAsync(Page, _deviceService, _audioRecordingPermissions))
            {
                await Alerts.RequestPermissionsShortAsync(Page, _deviceService, _audioRecordingPermissions);
                return;
            }
            // The tapped record and the shared poll context are passed to the interview view model
            // so the interview screen can work on that record.
            View view = _viewFactory.GetView<CallBackInterviewViewModel>(vm =>
            {
                vm.QualityCheckPolls = this.QualityCheckPolls;
                vm.Poll = this.Poll;
                vm.ReConnectRecords = this.ReConnectRecords;
                vm.Record = record;
            });
            this.PageController.LoadBody(view);
        }
    }
}
