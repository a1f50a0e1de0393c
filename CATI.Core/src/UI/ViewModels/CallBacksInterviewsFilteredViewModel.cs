/*
 * Lists the callback records for one chosen day of a poll and opens the callback screen for a
 * tapped record. A tap is refused, in this order, when the poll has expired, when the callback
 * time has not been reached, or when recording permissions are missing, which are then requested.
 * The poll, records and quality-check polls that were passed in travel on to the next screen. Back
 * navigation returns to the grouped dates view, which fetches its records again.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using CATI.Core.Models;
using CATI.Core.Services;
using CATI.Core.Storage;
using CATI.Core.UI.Components;
using CATI.Core.UI.Dialog;
using CATI.Core.UI.Extensions;
using GarmeRia.Device.Services;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Package.Survey.Models;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Translator;
using GarmeRia.UI.PagesWithSubviews.Services;
using Xamarin.Forms;
using GarmeRia.AudioRecording.Services;
using GarmeRia.Core;

namespace CATI.Core.UI.ViewModels
{
    public class CallBacksInterviewsFilteredViewModel : CatiBodyViewModelBase
    {
        private readonly IViewFactory _viewFactory;
        private readonly IDeviceService _deviceService;
        private readonly IAccessibilityServicePermissions _audioRecordingPermissions;
        private Poll _poll;

        /// <summary>
        /// Set by the screen that opens this one: either the day-filtered list from the grouped
        /// view or the same list passed back from the callback screen.
        /// </summary>
        private IList<CallBackRecord> _callbackRecords;

        public IList<QualityCheckPollInfo> QualityCheckPolls { get; set; }

        public ICommand InterviewTappedCommand { get; }

        public Poll Poll
        {
            get => _poll;
            set => SetProperty(ref _poll, value);
        }

        public IList<CallBackRecord> CallbackRecords
        {
            get => _callbackRecords;
            set => SetProperty(ref _callbackRecords, value);
        }

        public CallBacksInterviewsFilteredViewModel(IMessagingService msgService,
            EnumeratorService enumeratorService,
            NetworkService networkService,
            SurveySyncController surveySyncController,
            IViewFactory viewFactory,
            IDeviceService deviceService,
            IAccessibilityServicePermissions audioRecordingPermissions)
            : base(msgService, enumeratorService, networkService, surveySyncController)
        {
            _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
            _deviceService = deviceService ?? throw new ArgumentNullException(nameof(deviceService));
            _audioRecordingPermissions = audioRecordingPermissions ?? throw new ArgumentNullException(nameof(audioRecordingPermissions));
            InterviewTappedCommand = new Command(async (obj) => { await InterviewTappedActionAsync(obj); });
        }

        /// <summary>
        /// Only the poll and quality-check polls are passed back; the grouped view rebuilds its
        /// date list itself in OnAppearing.
        /// </summary>
        public override bool OnBackButton()
        {
            var view = _viewFactory.GetView<CallBacksInterviewsGroupedViewModel>(vm =>
            {
                vm.QualityCheckPolls = QualityCheckPolls;
                vm.Poll = Poll;
            });

            PageController.LoadBody(view);

            return true;
        }

        private async Task InterviewTappedActionAsync(object obj)
        {
            if (obj is CallBackRecord record)
            {
                // ExpireDate is compared with UTC now, so it is treated as a UTC time.
                if (Poll.ExpireDate < DateTime.UtcNow)
                {
                    Alerts.ShowConfirmErrorDialog(Page,
                        QuickTranslate.DialogWarning,
                        Translate.GetTranslation("callback.error_poll_expired", "The time span for this poll has expired. You are unable to perform a call back."),
                        QuickTranslate.DialogOk);
                }
                else if (!IsCallbackAvailable.Evaluate(record.CallbackDateTimeUtc))
                {
                    // Reached when IsCallbackAvailable rejects the record's UTC callback time.
                    Alerts.ShowConfirmWarnDialog(Page,
                        QuickTranslate.DialogWarning,
                        Translate.GetTranslation("callback.error_call_back_early", "This interview has not reached the call back time. Please try again closer to the scheduled call back time."),
                        QuickTranslate.DialogOk, null, null, "Start");
                }
                else if (!await Alerts.CheckPermissionsAsync(Page, _deviceService, _audioRecordingPermissions))
                {
                    // After the request the tap ends; the interviewer must tap the record again.
                    await Alerts.RequestPermissionsShortAsync(Page, _deviceService, _audioRecordingPermissions);
                }
                else
                {
                    // The tapped record becomes the callback screen's Record, from which it reads
                    // the country code, dialer value and sample type.
                    var view = _viewFactory.GetView<CallBackInterviewViewModel>(vm =>
                    {
                        vm.QualityCheckPolls = QualityCheckPolls;
                        vm.Poll = Poll;
                        vm.CallbackRecords = CallbackRecords;
                        vm.Record = record;
                    });

                    PageController.LoadBody(view);
                }
            }
            else
            {
                // Any tapped object other than a CallBackRecord shows a generic error.
                Alerts.ShowUnexpectedError(Page);
            }
        }
    }
}
