/*
 * Handles the interview page's callback and appointment popups, builds ReContact records, and
 * handles incoming survey, external-action, phone-call, location and recording messages. The
 * callback popups run as a chain: CallbackMidnightWarning, then ReConnectSelectTime, then
 * CallbackConfirmView. Each dialog's close command ends the flow through CloseCallbackPopupFlow.
 * Confirming either calls ScheduleAppointment, when a no-contact dialog model was passed, or calls
 * ScheduledCallback. The handlers share page state: SurveyContext, IsBusy, the PhoneCallStatus
 * list, the _lastLocationMessage timestamp and the CallRecordData list in the UserPollState's
 * ClientData. PhoneCallStatus is seeded by RestartPhoneCallStatusTrackingAsync before phone events
 * append to it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CATI.Core.Messages;
using CATI.Core.Services;
using CATI.Core.Extensions;
using CATI.Core.Storage;
using CATI.Core.UI.Components;
using CATI.Core.UI.Pages.Settings;
using CATI.Core.UI.Pages.Shared;
using GarmeRia.AudioRecording.Models;
using GarmeRia.AudioRecording.Services;
using GarmeRia.Core;
using GarmeRia.Device.Extensions;
using GarmeRia.Device.Models;
using GarmeRia.Device.Services;
using GarmeRia.Device.Services.DeviceEvents;
using GarmeRia.FileSystem.Common;
using GarmeRia.Quavivio.GpProcessor.Common.Client;
using GarmeRia.InversionOfControl.Common;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Mobile.Web.Models;
using GarmeRia.Network.Common.Models;
using GarmeRia.Package.Survey.Extensions;
using GarmeRia.Package.Survey.Messaging;
using GarmeRia.Package.Survey.Models;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Survey.Subviews;
using GarmeRia.UI.PagesWithSubviews.Pages;
using GarmeRia.UI.PagesWithSubviews.Services;
using Xamarin.Forms;
using JObj = Newtonsoft.Json.Linq.JObject;

namespace CATI.Core.UI.Pages.Interview
{
    public partial class InterviewPageController : CatiHeaderBodyFooterPageController, IWebEventsBridge, IScanData, IReceieveQuestionAnswer
    {
        #region ICallbackScheduler and IAppoinmentHandler

        /// <summary>
        /// Builds an unsaved NoContact re-contact with no scheduled time. It stamps the approach
        /// and creation times with one shared UTC instant and adds a best-effort location.
        /// SurveyContext and its UserPollState must be set, because their Id is read without null
        /// checks.
        /// </summary>
        private async Task<ReContact> CreateNoContactAsync(CallBackDataModel dataModel)
        {
            var reContactId = Guid.NewGuid().ToString();
            var enumeratorId = _enumeratorService.UserId;
            var now = DateTime.UtcNow;

            // When the context or poll chain yields null, the record never expires, because
            // DateTime.MaxValue stands in.
            var expiresTime = SurveyContext?.Poll?.ExpireDate ?? DateTime.MaxValue;
            var isRecording = _audioRecordingService?.IsRecording ?? false;

            // These stay null when no location is found, so Lat and Lng become null strings rather
            // than "0".
            double? latitude = null;
            double? longitude = null;

            // Try to get one if we don't have one
            var location = (await _locationService.GetLocationAsync(LocationAccuracy.Best))?.Location;

            // Get last logged coordinates
            if (location == null)
                location = _locationService.GetLastLocationEvent()?.Location;

            // A fresh high-accuracy fix is preferred and the last logged location is the fallback.
            // If neither exists, the record is still created, without coordinates.
            if (location != null)
            {
                latitude = location.Latitude;
                longitude = location.Longitude;
            }
            else
            {
                Log.Critical("Unable to get a location while creating a ReContact object");
            }

            // Sequence numbers this re-contact after the existing ones. With 2 ReContacts it is 3.
            // With a null list, null + 1 stays null and the ?? gives 1.
            var reContact = new ReContact
            {
                Id = reContactId,
                ReContactType = EReContactType.NoContact,

                // Driver Info
                EnumeratorId = enumeratorId,
                UserPollStateId = SurveyContext.UserPollState.Id,
                ParentUserPollStateId = SurveyContext.UserPollState.Id,   // They are the same

                // Dialer Info
                DialerSampleType = DialerSampleType.Cati.ToString(),
                DialerValue = null,
                DialerInternationalValue = null,
                CountryCode = CountryCode,

                // Times:  Times are ALWAYS when you start the activity!
                ApproachedDateTimeUTC = now,
                ReContactDateTimeUtc = null,     // NoContact, but we don't have a date/time
                ExpiresDateTimeUtc = expiresTime, // Dump data if not completed by the time the poll is over!

                PollId = SurveyContext?.Poll?.Id ?? 0,
                PollVersion = SurveyContext?.Poll?.Version ?? 0,

                IsRecording = isRecording,       // Was a recording still going?
                Notes = dataModel?.Notes,
                CreatedDateUTC = now,        // Now

                Metadata = new Dictionary<string, object>(),   // Place to stuff something

                Lat = latitude?.ToString(),
                Lng = longitude?.ToString(),
                Address = dataModel?.Address,

                Sequence = SurveyContext?.UserPollState?.ReContacts?.Count + 1 ?? 1,
                Activities = new List<ReContactActivity>(),
            };
            return reContact;
        }

        /// <summary>
        /// First step of the callback flow. Close and Cancel both end the flow, and Continue moves
        /// to the time-selection dialog with the same data model.
        /// </summary>
        private void CallbackMidnightWarning(CallBackDataModel dataModel)
        {
            Log.Info("CallbackMidnightWarning");
            var dialog = _viewFactory.GetView<InterviewCallBackIntroDialogModel>(
                vm =>
                {
                    // The same CallBackDataModel instance is passed down every step, so values
                    // entered in one dialog are seen by the next.
                    vm.DataModel = dataModel;

                    vm.CloseCommand = new Command(() => CloseCallbackPopupFlow(vm.DataModel));
                    vm.CancelCommand = new Command(() => CloseCallbackPopupFlow(vm.DataModel));
                    vm.ContinueCommand = new Command(() => ReConnectSelectTime(vm.DataModel));
                }
            );
            ThreadHelper.RunOnUiThread(() => Alerts.ShowDialog(PageBase, dialog));
        }

        /// <summary>
        /// Second step of the flow, where the time is chosen. Next opens the confirm dialog with a
        /// null no-contact model, so confirming there goes to ScheduledCallback rather than
        /// ScheduleAppointment.
        /// </summary>
        private void ReConnectSelectTime(CallBackDataModel dataModel)
        {
            Log.Info("ReConnectSelectTime");
            var dialog = _viewFactory.GetView<InterviewCallBackScheduleDialogModel>(
                vm =>
                {
                    vm.DataModel = dataModel;

                    vm.CloseCommand = new Command(() => CloseCallbackPopupFlow(dataModel));
                    vm.NextCommand = new Command(() => CallbackConfirmView(dataModel, (InterviewNoContactDialogModel)null));
                    // CAPI (in-person) surveys show the dialog in appointment mode, and every
                    // other survey shows it in phone-callback mode.
                    vm.Appointment = SurveyContext?.IsCapi() ?? false;
                }
            );
            ThreadHelper.RunOnUiThread(() => Alerts.ShowDialog(PageBase, dialog));
        }

        /// <summary>
        /// Last step of the flow. The confirm dialog opens with an empty note, and the earlier note
        /// is merged back only when Confirm runs.
        /// </summary>
        private void CallbackConfirmView(CallBackDataModel dataModel, InterviewNoContactDialogModel dialogModel)
        {
            Log.Info("CallbackConfirmView");
            // Don't allow the concatenation of strings for the callback note.  Needs to be based on each time the Schedule call back is clicked
            var saveNotes = dataModel.Notes;
            // If the dialog is closed instead of confirmed, the model keeps this cleared note and
            // the saved text is dropped.
            dataModel.Notes = null;

            var dialog = _viewFactory.GetView<InterviewCallBackConfirmDialogModel>(
                vm =>
                {
                    vm.DataModel = dataModel;

                    vm.CloseCommand = new Command(() => CloseCallbackPopupFlow(dataModel));
                    vm.ConfirmCommand = new Command(
                        () =>
                        {
                            // If the view has a note, prepend the note in front of the already present note
                            if (!string.IsNullOrEmpty(saveNotes))
                            {
                                // For example, a saved note "Busy" and a new note "Call after 5"
                                // become "Busy\nCall after 5". An empty new note keeps just
                                // "Busy".
                                vm.DataModel.Notes = string.IsNullOrEmpty(vm.DataModel.Notes)
                                    ? saveNotes
                                    : $"{saveNotes}\n{vm.DataModel.Notes}"; // \n = line break
                            }
                            
                            if (dialogModel != null)
                            {
                                // The no-contact dialog's appointment waits for LocVox; a time
                                // chosen in ReConnectSelectTime (no dialog model) is saved by
                                // ScheduledCallback, as a CAPI appointment for an in-person survey.
                                ScheduleAppointment(dialogModel, vm.DataModel.FromActionButton);
                            }
                            else
                            {
                                ScheduledCallback(vm.DataModel);
                            }
                        }
                    );
                    // In-person (CAPI) surveys are told of an appointment, the others of a
                    // phone callback.
                    vm.Appointment = SurveyContext?.IsCapi() ?? false;  // Appointment type is for LOC only
                }
            );
            ThreadHelper.RunOnUiThread(() => Alerts.ShowDialog(PageBase, dialog));
        }

        /// <summary>
        /// Forwards only the FromActionButton flag, so ClosePopupFlow can finish the flow for
        /// whichever entry point opened it.
        /// </summary>
        private void CloseCallbackPopupFlow(CallBackDataModel dataModel)
        {
            ClosePopupFlow(dataModel.FromActionButton);
        }

        /// <summary>
        /// Builds an unsaved Appointment re-contact whose ReContactDateTimeUtc is the date and time
        /// the user picked, combined into UTC. Location, expiry and sequence are filled in the same
        /// way as in CreateNoContactAsync. dataModel must be non-null, because Address and Notes
        /// are read from it directly.
        /// </summary>
        private async Task<ReContact> CreateReContactForAppointmentAsync(CallBackDataModel dataModel)
        {
            // The context is read once into a local, so every field below comes from the same
            // SurveyContext even if the property changes during the location await.
            var surveyContext = SurveyContext;
            var reContactId = Guid.NewGuid().ToString();
            var enumeratorId = _enumeratorService.UserId;
            var schedulatedReminder = dataModel?.GetDateTimeCombinedUtc();
            var address = dataModel.Address;
            var now = DateTime.UtcNow;
            var expiresTime = surveyContext?.Poll?.ExpireDate ?? DateTime.MaxValue;
            var isRecording = _audioRecordingService?.IsRecording ?? false;
            var note = dataModel.Notes;

            double? latitude = null;
            double? longitude = null;

            // Try to get one if we don't have one
            var location = (await _locationService.GetLocationAsync(LocationAccuracy.Best))?.Location;

            // Get last logged coordinates
            if (location == null)
                location = _locationService.GetLastLocationEvent()?.Location;

            if (location != null)
            {
                latitude = location.Latitude;
                longitude = location.Longitude;
            }
            else
            {
                Log.Critical("Unable to get a location while creating a ReContact object");
            }

            var reContact = new ReContact
            {
                Id = reContactId,
                ReContactType = EReContactType.Appointment,

                // Driver Info
                EnumeratorId = enumeratorId,
                UserPollStateId = surveyContext.UserPollState.Id,
                ParentUserPollStateId = surveyContext.UserPollState.Id,

                // Dialer Info
                CountryCode = CountryCode,
                Address = address,
                DialerSampleType = DialerSampleType.Cati.ToString(),
                DialerValue = null,
                DialerInternationalValue = null,

                // Times:  Times are ALWAYS when you start the activity!
                ApproachedDateTimeUTC = now,            // The location selection screen starts NOW and remains AS IS 
                ReContactDateTimeUtc = schedulatedReminder,          // What the user selects
                ExpiresDateTimeUtc = expiresTime,           // Dump data if not completed by the time the poll is over!

                PollId = surveyContext?.Poll?.Id ?? 0,
                PollVersion = surveyContext?.Poll?.Version ?? 0,

                IsRecording = isRecording,
                Notes = note,
                CreatedDateUTC = now,        // Now

                Metadata = new Dictionary<string, object>(),   // Place to stuff something

                Lat = latitude?.ToString(),
                Lng = longitude?.ToString(),

                Sequence = surveyContext?.UserPollState?.ReContacts?.Count + 1 ?? 1,
                Activities = new List<ReContactActivity>(),
            };
            return reContact;
        }

        /// <summary>
        /// Returns the save's success flag unchanged. Note that the callee takes the context first
        /// and the re-contact second.
        /// </summary>
        private async Task<bool> SaveAppointmentInformationAsync(ReContact reContact, QuavivioSurveyContext surveyContext)
        {
            // Saved through the reconnect storage, the same way as the no-contact appointment.
            return await SaveNoContactInformationAsync(surveyContext, reContact);
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// Falls back to the poll's default language when the interview state has no language, or
        /// an empty one. Poll must be set for that fallback.
        /// </summary>
        private string GetSurveyLang(QuavivioSurveyContext surveyContext)
        {
            var language = surveyContext.UserPollState?.Language;
            if (string.IsNullOrEmpty(language))
            {
                language = surveyContext.Poll.DefaultLanguage;
            }
            return language;
        }
        /// <summary>
        /// Logs the note at error level and asks the debugging service to send a support email with
        /// attachments, tagged with the poll and interview ids. IsBusy guards against a second tap
        /// while the send is in flight.
        /// </summary>
        private async Task SendLogsAsync(string logNote)
        {
            // The alert is hidden before the busy check, so the button's alert closes even when
            // the request is ignored.
            PageBase.HideAlert();
            if (IsBusy)
            {
                Log.Error("Application is busy when clicking on a button?");
                return;
            }

            try
            {
                IsBusy = true;
                var note = $"SendLogs: {logNote ?? "<null>"}";
                Log.Error(note);
                
                var keyValues = new Dictionary<string, object>
                {
                    {"PollId", SurveyContext?.Poll?.Id ?? 0},
                    {"UserPollStateId", SurveyContext?.UserPollState?.Id ?? "<missing>"},
                    {"Language", SurveyContext?.UserPollState?.Language ?? "<null>"},
                };
                var response = await _debuggingService.SendSupportEmailWithAttachmentsAsync(_enumeratorService?.EnumeratorInfo?.Email, note, SurveyContext?.Poll?.Id, SurveyContext?.UserPollState?.Id);
                // Only a failed response shows anything, a network-error alert. A success is
                // silent.
                if (!response.IsSuccess())
                {
                    Alerts.ShowNetworkError(PageBase, response);
                }
            }
            finally
            {
                // This resets in finally, so an exception from the send still unlocks the page.
                IsBusy = false;
            }
        }
        #endregion
        #region CatiMessageSurvyMessageHandler

        /// <summary>
        /// Dispatches CATI survey messages. StartSurvey gathers demographics and a user id and then
        /// starts the survey. LoadQuestion passes the outbound message through. Unknown actions and
        /// any exception clear IsBusy, so the page is not left locked.
        /// </summary>
        private void CatiSurveyActionHandler(IMessagingService msgService, CatiSurveyMessage msg)
        {
            try
            {
                switch (msg.Action)
                {
                    case CatiSurveyAction.StartSurvey:

                        var data = new Dictionary<string, string>();
                        if (msg.ExtraData?.ContainsKey(CatiSurveyMessage.EXTRADATA_USER_DEMOGRAPHICS) == true)
                        {
                            // The demographics value must be a non-empty
                            // IDictionary<string,string>. Any other value type is treated as
                            // absent, and nothing is copied.
                            if (!(msg.ExtraData[CatiSurveyMessage.EXTRADATA_USER_DEMOGRAPHICS] is IDictionary<string, string> demoData) || !demoData.Any())
                                Log.Info("No demographics were included");
                            else
                            {
                                foreach (var key in demoData.Keys)
                                {
                                    data[key] = demoData[key];
                                }
                            }
                        }

						// The user id is chosen in order: the message's user-id entry, then the
						// same key inside the demographics, then a temporary id generated from the
						// phone-number entry.
						string userId = null;
                        if (msg.ExtraData?.ContainsKey(CatiSurveyMessage.EXTRADATA_USER_ID) == true)
                        {
                            userId = msg.ExtraData[CatiSurveyMessage.EXTRADATA_USER_ID] as string;
                        }

                        if (string.IsNullOrEmpty(userId) && data.ContainsKey(CatiSurveyMessage.EXTRADATA_USER_ID))
                        {
                            userId = data[CatiSurveyMessage.EXTRADATA_USER_ID];
                        }

                        if (string.IsNullOrEmpty(userId))
                        {
                            Log.Error("Starting a survey but a user ID is missing, generating one...");
                            // This reads the phone-number key directly. If the key or ExtraData is
                            // missing, the resulting exception lands in the catch below.
                            userId = StringExtensions.GenerateTempUserId((string)msg.ExtraData[CatiSurveyMessage.EXTRADATA_PHONENUMBER]);
                        }

                        //setting operator data in geokey data
                        data["OPERATOR"] = _enumeratorService.EnumeratorInfo?.FullName;

                        // The 'as' cast gives null unless ExtraData is exactly a
                        // Dictionary<string, object>.
                        StartSurveyProcess(SurveyContext, userId, data, msg.ExtraData as Dictionary<string, object>);
                        break;

                    case CatiSurveyAction.LoadQuestion:
                        LoadQuestion(msg.OutboundMessage, msg.ExtraData);
                        break;

                    default:
                        Log.Critical($"No known handler for {msg.Action}");
                        IsBusy = false;
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Critical($"Unexpected error while handling action {msg.Action}", ex);
                IsBusy = false;
            }
        }

        #endregion
        #region SurveyExternalActionMessage

        /// <summary>
        /// Dispatches survey-driven external actions: starting and stopping audio recording,
        /// opening the callback dialog, and editing the physical address. The UI work is posted to
        /// the UI thread, because messages can arrive off it.
        /// </summary>
        private void SurveyExternalActionHandler(IMessagingService msgService, SurveyExternalActionMessage msg)
        {
            switch (msg.ActionType)
            {
                case SurveyExternalActionType.AudioRecord:

                    if (msg.ExtraData?.ContainsKey("RecordingAction") == true)
                    {
                        // The stored value is unboxed as SurveyRecordingAction. Values other than
                        // Start and Stop are ignored without a log.
                        switch ((SurveyRecordingAction)msg.ExtraData["RecordingAction"])
                        {
                            case SurveyRecordingAction.Start:
                                StartRecording();
                                break;

                            case SurveyRecordingAction.Stop:
                                StopRecording();
                                break;
                        }
                    }
                    else
                    {
                        Log.Error("Recieved a recording action but no Recording Action Key!!!");
                    }

                    break;

                case SurveyExternalActionType.CallBack:

                    // InPerson defaults to false when absent, so the location check below applies
                    // only when the message asks for it.
                    var isCapi = false;
                    if (msg?.ExtraData?.ContainsKey("InPerson") == true)
                    {
                        isCapi = (bool)msg.ExtraData["InPerson"];
                    }

                    var taskType = "";
                    if (msg?.ExtraData?.ContainsKey("TaskType") == true)
                    {
                        taskType = (string)msg.ExtraData["TaskType"];
                    }

                    ThreadHelper.RunOnUiThread(
                        () => {
                            PageBase.HideAlert();
                            // In-person callbacks need location services. When they are off, the
                            // user is asked to enable them and the dialog is not shown, so the
                            // action must be triggered again.
                            if (isCapi && !_locationService.IsLocationEnabled)
                            {
                                Alerts.RequestLocationServiceStart(PageBase, _locationService);
                            }
                            else
                            {
                                ShowCallBackDialog(true);
                            }
                        }
                    );
                    break;

                case SurveyExternalActionType.AddEditPhysicalAdress:
                    ThreadHelper.RunOnUiThread(
                        () => {
                            PageBase.HideAlert();
                            // Opened from a survey action rather than the action button, and not
                            // in appointment mode.
                            ShowPhysicalAddressInterface(fromActionButton: false, appointment: false);
                        }
                    );
                    break;

                default:
                    Log.Critical($"Unknown External Action Type {msg.ActionType}");
                    break;
            }
        }

        #endregion
        #region Phone Call Stuff

        /// <summary>
        /// Replaces the tracked history with a single entry holding the current call status, which
        /// is also logged. Later device events append to this list, so this must run before
        /// DeviceEventPhoneCallHandler.
        /// </summary>
        public async Task RestartPhoneCallStatusTrackingAsync()
        {
            var startingPhoneCallStatus = await _deviceService.GetPhoneCallStatusAsync();
            _surveyEventLogger.AddEvent(startingPhoneCallStatus);
            PhoneCallStatus = new List<DeviceEventPhoneCallStatus> { startingPhoneCallStatus };
        }


        /// <summary>
        /// Every call-status event is logged and appended without de-duplication, so
        /// PhoneCallStatus holds the full sequence since the last restart.
        /// </summary>
        private void DeviceEventPhoneCallHandler(IMessagingService msgService, DeviceEventPhoneCallStatus phoneCallStatus)
        {
            _surveyEventLogger.AddEvent(phoneCallStatus);

            // Update the page data
            PhoneCallStatus.Add(phoneCallStatus);
        }

        /// <summary>
        /// Only strictly newer fixes are logged. For example, after a message stamped t=5, a repeat
        /// at t=5 or a late one at t=4 is dropped, and t=6 is logged and becomes the new mark.
        /// </summary>
        private void LocationMessageHandler(IMessagingService msgService, LocationMessage locationMessage)
        {
            if (!_lastLocationMessage.HasValue || _lastLocationMessage.Value < locationMessage.AtUtc)
            {
                _lastLocationMessage = locationMessage.AtUtc;
                _surveyEventLogger.AddEvent(locationMessage);
            }
        }

        /// <summary>
        /// Location errors are logged every time, with no timestamp filtering.
        /// </summary>
        private void LocationErrorMessageHandler(IMessagingService msgService, LocationErrorMessage errMessage)
        {
            _surveyEventLogger.AddEvent(errMessage);
        }

        #endregion
        #region Recording
        /// <summary>
        /// Starts a call recording into the app's "Calls" folder and appends a CallRecordData entry
        /// to the interview's client data, with the start result and a snapshot of the recording
        /// log. The service is resolved from IoC on each call. If it cannot be resolved, nothing is
        /// recorded and no entry is added.
        /// </summary>
        private void StartRecording()
        {
            var recordService = _ioc.TryGet(typeof(IAudioRecordingService)) as IAudioRecordingService;
            if (recordService == null)
            {
                Log.Error("Unable to start recording.  No IAudioRecordingService retrived via IInversionOfControl");
                return;
            }

            // Stop if still going
            if (recordService.IsRecording)
            {
                // A recording still running is stopped first, so the new file does not overlap the
                // previous one.
                StopRecording(recordService);
            }

            Log.Info("--- START RECORDING ---");

            var folder = Path.Combine(_fileSystem.GetAppDirectory(), "Calls");
            if (!_fileSystem.DirectoryExists(folder))
            {
                _fileSystem.CreateFolderPath(folder);
            }

            // Without an interview id, a random GUID keeps the file name unique, but the entry's
            // UserPollStateId below stays null.
            var userPollStateId = SurveyContext?.UserPollState?.Id;
            if (userPollStateId == null)
            {
                Log.Error("Cannot get the UserPollState.Id, using a guid");
                userPollStateId = Guid.NewGuid().ToString();
            }
            // This keeps several recordings in one interview from colliding. For example, id "abc"
            // and random 7 give "call-abc-007". The same string is used as the file name and the
            // upload key.
            var nonce = Rand.Get(0, 999).ToString("D3");
            userPollStateId = $"call-{userPollStateId}-{nonce}";

            // recordService.StartRecord will figure out the file extension
            var savePathFilename = Path.Combine(folder, userPollStateId);

            var recordingStartResult = recordService.StartRecord(
                savePathFilename,
                new Dictionary<string, string> {
                    { KEY_ENUMERATORID, SurveyContext?.UserPollState?.EnumeratorId }
                }
            );

            // This must run before the cast below, because it is expected to ensure the
            // "CallRecordData" entry exists as a List<CallRecordData>.
            SetupClientData();

            // Save the data to the CallRecordData section of the data
            ((List<CallRecordData>)SurveyContext.UserPollState.ClientData["CallRecordData"]).Add(
                new CallRecordData {
                    UserPollStateId = SurveyContext?.UserPollState?.Id,
                    UploadData = userPollStateId,
                    FileDir = folder,
                    FileName = userPollStateId,
                    DeviceModel = _deviceInfo?.Model,
                    DeviceVersion = _deviceInfo?.OsVersion,
                    DeviceManufacturer = _deviceInfo?.Manufacturer,
                    StartAction = new RecordingAction {
                        Action = "Start",
                        Success = recordingStartResult
                    },
                    RecordingLogs = RecordingLogger.GetLogs()
                }
            );

            // The event records the file base name and the service's media type, since the
            // extension is chosen by the service.
            _surveyEventLogger.AddRecordingEvent("StartRecording", userPollStateId, recordService.GetMemeType());
        }

        /// <summary>
        /// Stops recording only when a service is resolved and is actually recording. Each of the
        /// other two cases is written both to the app log and to RecordingLogger, so it appears in
        /// the recording logs attached to later CallRecordData entries.
        /// </summary>
        private void StopRecording()
        {
            var recordService = _ioc.TryGet(typeof(IAudioRecordingService)) as IAudioRecordingService;
            if (recordService == null)
            {
                Log.Error("Unable to stop recording.  No IAudioRecordingService retrived via IInversionOfControl");
                RecordingLogger.AddToLog("Unable to stop recording.  No IAudioRecordingService retrived via IInversionOfControl");
            }
            else if (recordService.IsRecording == false)
            {
                Log.Info("--- NOT RECORDING ---");
                RecordingLogger.AddToLog("--- NOT RECORDING ---");
            }
            else
            {
                StopRecording(recordService);
            }
        }
        #endregion
    }
}
