/*
 * Finishes an interview once the user has chosen a callback time. ScheduledCallback records the
 * phone statuses and queues the poll state. It then saves the re-contact through the CATI path or
 * the CAPI appointment path, and shows an error if nothing was saved. When the callback is still
 * more than ten minutes away it schedules a reminder ten minutes before it, then closes the survey
 * with the reason "CallBack". Exceptions are logged, and IsBusy is cleared on the UI thread on
 * every exit.
 */
using GarmeRia.UI.PagesWithSubviews.Controllers;
using GarmeRia.UI.PagesWithSubviews.Pages;
using Xamarin.Forms;
using CATI.Core.UI.Components;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using CATI.Core.Messages;
using CATI.Core.Models;
using CATI.Core.Services;
using CATI.Core.UI.Pages.Shared;
using GarmeRia.Core;
using GarmeRia.Device.Services;
using GarmeRia.DataTransfer.Services;
using CATI.Core.Extensions;
using GarmeRia.Device.Extensions;
using GarmeRia.Mobile.Web.Models;
using GarmeRia.Package.Survey.Models;
using GarmeRia.Package.Translator;
using Newtonsoft.Json;
using Xamarin.Forms.Extended;
using GarmeRia.Quavivio.GpProcessor.Common.Client;
using GarmeRia.Package.Survey.Extensions;
using GarmeRia.Quavivio.GpProcessor.Common.Models;
using GarmeRia.InversionOfControl.Common;
using GarmeRia.Package.Survey.Services;
using Xamarin.Forms.Internals;
using Log = GarmeRia.Core.Log;
using Plugin.Permissions.Abstractions;
using CATI.Core.UI.Pages.FinishedInterview;
using GarmeRia.Package.Authentication.Network;
using GarmeRia.Package.Survey.Network;
using DateTime = System.DateTime;


namespace CATI.Core.UI.Pages.Interview
{
    public partial class InterviewPageController
    {
        /// <summary>
        /// Declared async void, so callers cannot await it or observe its exceptions; the catch
        /// below is where failures end up.
        /// </summary>
        private async void ScheduledCallback(CallBackDataModel dataModel)
        {
            try
            {
                // Phone statuses are added to the context before it is queued, so the queued poll
                // state includes them.
                SurveyContext.AddPhoneStatuses(PhoneCallStatus);
                QueueSendUserPollState(SurveyContext);
                var reContact = default(ReContact);
                // The poll type picks how the callback is stored. A null context or poll, or a
                // poll that is neither CATI nor CAPI, falls through to the critical log and leaves
                // reContact at its default.
                if (SurveyContext?.Poll?.IsCati() == true)
                {
                    reContact = await SaveCallbackInformationAsync(dataModel);
                }
                else if (SurveyContext?.Poll?.IsCapi() == true)
                {
                    reContact = await CreateReContactForAppointmentAsync(dataModel);
                    // Save CAPI 
                    var saveAppointment = await SaveAppointmentInformationAsync(reContact, SurveyContext);
                    // A failed appointment save discards the re-contact that was created, so the
                    // check below treats the callback as not saved.
                    if (!saveAppointment)
                    {
                        reContact = default(ReContact);
                    }
                }
                else
                {
                    Log.Critical("In ScheduledCallback, a survey is neither a CATI nor a CAPI type. We don't know what to do and the end user is going to see an 'Unable to Save' Error.");
                }

                // Equality with default(ReContact) is the "nothing saved" signal from all three
                // branches. The error dialog is shown and the survey stays open so the user can
                // try again.
                if (reContact == default(ReContact))
                {
                    IsBusy = false;
                    Alerts.ShowConfirmErrorDialog(PageBase,
                        QuickTranslate.DialogError,
                        Translate.GetTranslation("survey.error_unable_to_save_call_back",
                            "Unable to save the call back information, please try again"),
                        QuickTranslate.DialogOk);
                    return;
                }

                // For a callback at 14:30 the reminder time is 14:20, and a reminder is scheduled
                // only if 14:20 is still after now. At 14:25 no reminder is set, but the survey
                // still closes below.
                if (dataModel.GetDateTimeCombinedLocal().AddMinutes(-10) > DateTime.Now)
                {
                    var id = await _appCommunications.ScheduleNotification(dataModel.GetDateTimeCombinedLocal().AddMinutes(-10),
                        Translate.GetTranslation("survey.call_back_prompt_reminder_title",
                            "You have a scheduled Call Back in the next 10 min."),
                        Translate.GetTranslation("survey.call_back_prompt_reminder_body",
                            "Reminder: You had scheduled a Call Back in the Fieldline Caller application in the next 10 minutes"),
                        default(IDictionary<string, string>));
                    // A null or empty id means no notification was set up. This is only logged,
                    // with the user and phone details, and does not stop the survey from closing.
                    if (string.IsNullOrEmpty(id))
                    {
                        var time = dataModel.GetDateTimeCombinedLocal();
                        // Default, use the user ID so we can attempt to track down who was responible.
                        Log.Error($"Unable to set up alert for a call back on {_enumeratorService.UserId} {CountryCode} {DialerSampleType} {PhoneNumber} {PhoneNumberInternational} {time.ToLongDateString()} {time.ToLongTimeString()}");
                    }
                    else
                    {
                        Log.Info($"CallBack ID {id}");
                    }
                }
                // Reached only after a re-contact was saved; the failure path has already returned
                // above.
                CloseSurvey("CallBack");
            }
            catch (Exception exception)
            {
                Log.Error("Error while saving or closing a survey. In ScheduledCallback", exception);
            }
            finally
            {
                // The finally block also runs after the early return and after a caught exception,
                // so the busy flag is always reset on the UI thread.
                ThreadHelper.RunOnUiThread(() => { IsBusy = false; });
            }
        }
    }
}
