/*
 * Saves re-contact attempts (callbacks, appointments and no-contact visits) raised during an
 * interview. The save methods ask `_callbackService` to build a `ReConnectRecord` and store it
 * with `AddAsync`. If the store fails, they delete the survey-context file the record points to
 * and return a failure value. After a successful store they refresh the interviewer's callback
 * count. The first two methods also append the `ReContact` to the current `UserPollState` before
 * building the record. `NoContactConfirm` is the UI entry: it needs a successful location fix,
 * then shows a dialog whose confirm command hands off to `CallbackConfirmView` or
 * `ScheduleAppointment`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CATI.Core.Storage;
using CATI.Core.UI.Components;
using CATI.Core.UI.Pages.Shared;
using GarmeRia.Core;
using GarmeRia.Core.Extensions;
using GarmeRia.Device.Models;
using GarmeRia.Device.Services;
using GarmeRia.Quavivio.GpProcessor.Common.Client;
using GarmeRia.Mobile.Web.Models;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Survey.Subviews;
using GarmeRia.Package.Translator;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.Interview
{
    public partial class InterviewPageController : CatiHeaderBodyFooterPageController, IWebEventsBridge,
        IScanData, IReceieveQuestionAnswer
    {
        /// <summary>
        /// Builds a CallBack `ReContact` from the dialog data plus the controller's phone fields,
        /// then turns it into a stored record. It returns the `ReContact` on success and null on
        /// any failure. The new `ReContact` is appended to `ReContacts` before the record is
        /// created, so it stays in that list even when this method returns null.
        /// </summary>
        private async Task<ReContact> SaveCallbackInformationAsync(CallBackDataModel dataModel)
        {
            var surveyContext = SurveyContext;

            var id = Guid.NewGuid().ToString();
            var userId = _enumeratorService.UserId;
            var phoneDate = dataModel.GetDateTimeCombinedUtc();
            var createDate = DateTime.UtcNow;

            // When the context or its poll is missing, expiry falls back to `DateTime.MaxValue`.
            var expireDateOffset = surveyContext?.Poll?.ExpireDate ?? DateTime.MaxValue;
            var isRecording = _audioRecordingService?.IsRecording ?? false;
            var notes = dataModel.Notes;

            // A missing language is only logged here; the save still goes on with the null or
            // empty value.
            var lang = GetSurveyLang(surveyContext);
            if (string.IsNullOrEmpty(lang))
            {
                Log.Critical("No language assigned to the survey. This shouldn't be possible. in SaveNoContactInformationAsync");
            }

            // Both `UserPollStateId` and `ParentUserPollStateId` take the current state's `Id`.
            // `Sequence` is the list count before the `Add` below, plus one. For example, two
            // earlier re-contacts give `Sequence` 3, and a null list gives 1.
            var reContact = new ReContact(){
                Id = id,
                ReContactType = EReContactType.CallBack,
                EnumeratorId = userId, 
                UserPollStateId = surveyContext.UserPollState.Id,
                ParentUserPollStateId = surveyContext.UserPollState.Id,
                DialerSampleType = this.DialerSampleType.ToString(),
                DialerValue = this.PhoneNumber,
                DialerInternationalValue = this.PhoneNumberInternational,
                CountryCode = this.CountryCode,
                ApproachedDateTimeUTC = createDate,
                ReContactDateTimeUtc =  phoneDate,
                ExpiresDateTimeUtc = expireDateOffset,
                PollId = surveyContext?.Poll?.Id ?? 0,
                PollVersion = surveyContext?.Poll?.Version ?? 0,
                IsRecording = isRecording,
                Notes = notes,
                CreatedDateUTC = createDate,
                Metadata = new Dictionary<string, object>(), 
                Lat = "", 
                Lng = "", 
                Address = null, 
                Sequence = (surveyContext?.UserPollState?.ReContacts?.Count??0) + 1, 
                Activities = new List<ReContactActivity>()
            };
            
            // The re-contact notes replace the current response's notes. `Metadata` and
            // `ReContacts` are created when null so the `Add` cannot hit a null list.
            surveyContext.UserPollState.CurrentUserResponse.Notes = reContact.Notes;
            if(surveyContext.UserPollState.Metadata == null)
                surveyContext.UserPollState.Metadata = new Dictionary<string, string>();
            
            if(surveyContext.UserPollState.ReContacts == null)
                surveyContext.UserPollState.ReContacts = new List<ReContact>();
            surveyContext.UserPollState.ReContacts.Add(reContact);

            // The service receives the `ReContact` and also each value separately. A null result
            // means the record could not be built.
            var reConnectRecord =
                await _callbackService.CreateRecordForCallBackAsync(reContact, surveyContext,
                    userId, lang,
                    CountryCode, DialerSampleType, PhoneNumber, PhoneNumberInternational,
                    createDate, phoneDate, expireDateOffset,
                    isRecording, notes);
 
            if (reConnectRecord == null)
            {
                Log.Critical("Unable to create new CallbackRecord from CallBackDataModel");
                return null;
            }

            // On a failed store, `SurveyContextFilePath` is split into directory and file name and
            // that file is deleted. A path that is null or cannot be split is skipped, and null is
            // returned either way.
            if (! await _callbackService.AddAsync(reConnectRecord))
            {
                Log.Error(
                    "Error saving the record during insert method, clearing partially saved record. In SaveCallbackInformationAsync");
                // Don't leave the record in the database if it fails to save
                var splitPath = reConnectRecord?.SurveyContextFilePath?.SplitPathAndFile();
                if (splitPath!=null)
                    _fileSystem.FileDelete(splitPath.Item1, splitPath.Item2);
                return null;
            }

            // Runs only after a successful store, so failed saves leave the callback count as it
            // was.
            await _interviewerAppService.UpdateCallBackCountAsync();

            return reContact;
        }
        
        /// <summary>
        /// Appends the given `ReContact` to the supplied context, then always builds an
        /// appointment-style record, whatever the `ReContactType`. It passes `CreatedDateUTC` as
        /// the approach time and returns false on any failure.
        /// </summary>
        public async Task<bool> SaveNoContactInformationAsync(QuavivioSurveyContext surveyContext, ReContact reContact)
        {
            surveyContext.UserPollState.CurrentUserResponse.Notes = reContact.Notes;
            if(surveyContext.UserPollState.Metadata == null)
                surveyContext.UserPollState.Metadata = new Dictionary<string, string>();
            
            if(surveyContext.UserPollState.ReContacts == null)
                surveyContext.UserPollState.ReContacts = new List<ReContact>();
            surveyContext.UserPollState.ReContacts.Add(reContact);
            
            var lang = GetSurveyLang(surveyContext);
            if (string.IsNullOrEmpty(lang))
            {
                Log.Critical("No language assigned to the survey. This shouldn't be possible. in SaveNoContactInformationAsync");
            }
            
            // Enumerator, country code and address come from the `ReContact` itself, not from the
            // controller's fields.
            var record = await _callbackService.CreateRecordForAppointmentAsync(reContact, surveyContext,
                reContact?.EnumeratorId, lang, reContact?.CountryCode, reContact?.Address, reContact.CreatedDateUTC,
                reContact.ReContactDateTimeUtc, reContact.ExpiresDateTimeUtc, reContact.IsRecording, reContact.Notes);

            if (record == null)
            {
                Log.Critical("Unable to create new CallbackRecord from CallBackDataModel");
                return false;
            }
            
            if (!await _callbackService.AddAsync(record))
            {
                Log.Error(
                    "Error saving the record during insert method, clearing partially saved record. In SaveCallbackInformationAsync");
                // Don't leave the record in the database if it fails to save
                var splitPath = record?.SurveyContextFilePath?.SplitPathAndFile();
                if (splitPath!=null)
                    _fileSystem.FileDelete(splitPath.Item1, splitPath.Item2);
                return false;
            }

            await _interviewerAppService.UpdateCallBackCountAsync();
            return true;
        }

        /// <summary>
        /// The dialog-driven overload uses the controller's `SurveyContext`, `CountryCode` and the
        /// current enumerator id. Unlike the other save methods, a missing language stops it with
        /// null before anything is created. It does not append the `ReContact` to `ReContacts`.
        /// </summary>
        public async Task<ReConnectRecord> SaveNoContactInformationAsync(InterviewNoContactDialogModel vm,
            ReContact reContact)
        {
            var userId = _enumeratorService.UserId;
            var lang = GetSurveyLang(SurveyContext);
            if (string.IsNullOrEmpty(lang))
            {
                Log.Critical("No language assigned to the survey. This shouldn't be possible. in SaveNoContactInformationAsync");
                return null;   
            }
            ReConnectRecord connectRecord = null;
            // `vm.Appointment` chooses the record kind. The no-contact variant takes no re-contact
            // date, only the approach and expiry times.
            if (vm.Appointment)
            {
                connectRecord = await _callbackService.CreateRecordForAppointmentAsync(reContact, SurveyContext,
                    userId, lang, CountryCode, reContact.Address, reContact.ApproachedDateTimeUTC,
                    reContact.ReContactDateTimeUtc, reContact.ExpiresDateTimeUtc, reContact.IsRecording, reContact.Notes);
            }
            else
            {
                connectRecord = await _callbackService.CreateRecordForNoContactAsync(reContact, SurveyContext,
                    userId, lang, CountryCode, reContact.Address, reContact.ApproachedDateTimeUTC,
                    reContact.ExpiresDateTimeUtc, reContact.IsRecording, reContact.Notes);
            }

            if (connectRecord == null)
            {
                Log.Critical("Unable to create new CallbackRecord from InterviewNoContactDialogModel");
                return null;
            }

            // Same cleanup as above: the referenced survey-context file is deleted and null is
            // returned.
            if (!await _callbackService.AddAsync(connectRecord))
            {
                Log.Error(
                    "Error saving the record during insert method, clearing partially saved record in SaveNoContactInformationAsync");
                // Don't leave the record in the database if it fails to save
                var splitPath = connectRecord?.SurveyContextFilePath?.SplitPathAndFile();
                if (splitPath != null)
                    _fileSystem.FileDelete(splitPath.Item1, splitPath.Item2);
                return null;
            }

            await _interviewerAppService.UpdateCallBackCountAsync();
            return connectRecord;
        }
        
        /// <summary>
        /// `async void`, so callers cannot await it or catch its exceptions. The instruction text
        /// is picked by the appointment flag before the dialog is built.
        /// </summary>
        private async void NoContactConfirm(bool appointment, CallBackDataModel dataModel)
        {
            var instructions = "";
            if (appointment)
                instructions = Translate.GetTranslation("survey.appointment_instructions");
            else
                instructions = Translate.GetTranslation("survey.no_contact_instructions_html");

            // The last stored re-contact supplies the address prefill; with no re-contacts it is
            // null and the address starts empty.
            var recontact = SurveyContext?.UserPollState?.ReContacts?.LastOrDefault();

            // A location fix at best accuracy is required before the dialog appears.
            var response = await ((ILocationRetriever) _locationService).GetLocationAsync(LocationAccuracy.Best);

            // A null response or any error other than `Success` clears `IsBusy` and prompts to
            // start the location service on the UI thread. The method then returns without showing
            // the dialog.
            if (response == null || response.Error != LocationError.Success)
            {
                GarmeRia.Device.Extensions.ThreadHelper.RunOnUiThread(() => {
                    IsBusy = false;
                    Alerts.RequestLocationServiceStart(PageBase, _locationService);
                });

                return;
            }

            // Local time is captured once, before the dialog is built, and shown as
            // `vm.LocalDate`.
            var nowLocal = DateTime.Now;
            var dialog = _viewFactory.GetView<InterviewNoContactDialogModel>(vm =>
            {
                vm.DataModel = dataModel;
                
                vm.Appointment = appointment;
                // `AddressPresent` is true only when the previous re-contact had a non-empty
                // address.
                vm.AddressPresent = string.IsNullOrEmpty(recontact?.Address) ? false : true;
                vm.Address = recontact?.Address;
                vm.InstructionMessageHtml = instructions;
                vm.LocalDate = nowLocal;
                vm.Clicked = false;
                vm.CloseCommand = new Command(() =>
                {
                    // Closing forwards the `FromActionButton` flag so `ClosePopupFlow` can tell
                    // how the popup was opened.
                    ClosePopupFlow(vm.DataModel.FromActionButton);
                    return;
                });

                vm.ConfirmCommand = new Command(() =>
                {
                    // `Clicked` is set on every press, even when validation then fails.
                    vm.Clicked = true;
                    // Both note and address must be non-empty; otherwise the press does nothing
                    // further.
                    if (!string.IsNullOrEmpty(vm.Note) &&
                        !string.IsNullOrEmpty(vm.Address))
                    {
                        vm.DataModel.Address = vm.Address;
                        vm.DataModel.Notes = vm.Note;

                        // Appointments go to `CallbackConfirmView` with the dialog model.
                        // No-contact visits go to `ScheduleAppointment`, which also gets the
                        // `FromActionButton` flag.
                        if (vm.Appointment)
                            CallbackConfirmView(vm.DataModel, vm);
                        else
                            ScheduleAppointment(vm, vm.DataModel.FromActionButton);
                    }
                });
            });

            // The dialog is shown on the UI thread, and `IsBusy` is cleared in the same step.
            GarmeRia.Device.Extensions.ThreadHelper.RunOnUiThread
            (
                () =>
                {
                    IsBusy = false;
                    Alerts.ShowDialog(PageBase, dialog);
                }
            );
        }
    }
}
