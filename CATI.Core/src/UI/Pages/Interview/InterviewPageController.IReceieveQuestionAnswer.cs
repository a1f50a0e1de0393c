/*
 * Moves an interview into a follow-up state and handles a poll response message that arrives
 * during the interview. Both disposition methods restart phone-call status tracking before they
 * change the disposition. SendOutboundGeoPollMessageResponseMessage first works out a callback
 * date that is never before today and picks a question to mention. It then branches on whether the
 * poll is CATI (anything else is handled as CAPI) and on the response type. Callback opens the
 * callback confirmation view, NoResponse saves the survey as finished behind a non-completion
 * view, and any other type shows an error whose buttons schedule a callback. The local
 * SaveFinishedSurvey helper marks the sample complete, saves the poll state, stops recording and
 * sends a Tasks page-load message, then chooses a finished-interview model from the interview
 * status and loads the finish view on the UI thread.
 */
using GarmeRia.UI.PagesWithSubviews.Controllers;
using GarmeRia.UI.PagesWithSubviews.Pages;
using Xamarin.Forms;
using CATI.Core.UI.Components;
using System;
using System.Threading.Tasks;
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
        /// Go back to the CATI Interview Schedule list, the next one should already be set up.
        /// </summary>
        public async Task ChangeDispositionToScheduleCallback()
        {
            await RestartPhoneCallStatusTrackingAsync();
            ChangeDisposition(DispositionE.CallBack.ToString(), string.Empty, false);
            // The sample record is moved to CallBack as well as the disposition, which
            // ChangeDispositionToNoContactRevisit does not do.
            await UpdateSampleStateAsync(SampleStatus.CallBack);
        }

        /// <summary>
        /// Counterpart for a no-contact revisit: it restarts tracking and sets the disposition but
        /// leaves the sample state as it was.
        /// </summary>
        public async Task ChangeDispositionToNoContactRevisit()
        {
            await RestartPhoneCallStatusTrackingAsync();
            ChangeDisposition(DispositionE.NoContactRevisit.ToString(), string.Empty, false);
        }

        public async Task SendOutboundGeoPollMessageResponseMessage(QuavivioSurveyContext geopollSurveyContext,
            OutboundQuaviVioMessage outboundMessage)
        {
            //Get the next call time for the message that was received, or the first uncompleted survey
            var responseDateTime = (outboundMessage.PreferredCallday < DateTime.Now.Date)
                ? DateTime.Now.Date
                : outboundMessage.PreferredCallday;
            // responseDateTime clamps a past preferred day to today, so a preferred day of
            // yesterday becomes today while one next week stays as it is. next prefers the answer
            // for the message's poll question instance, then the first uncompleted answer, and is
            // null when neither exists; the NoResponse messages below then get empty text from
            // next?.QuestionContent.
            var next =
                geopollSurveyContext.UserPollState.Answers.FirstOrDefault(q =>
                    q.PollQuestionInstanceId == outboundMessage.PollQuestionInstanceId) ??
                geopollSurveyContext.UserPollState.Answers.FirstOrDefault(q => q.IsCompleted == false);

            // Shared fallback for both "unknown response type" dialogs, bound to both of their
            // buttons, so dismissing the error either way still sets the CallBack disposition and
            // sample state.
            Action scheduleCallBack = () =>
            {
                ChangeDisposition(DispositionE.CallBack.ToString(), string.Empty , false , null , null );
                UpdateSampleStateAsync(SampleStatus.CallBack);
            };

            //If CATI
            if (geopollSurveyContext.Poll.IsCati())
            {
                // Only Callback and NoResponse get their own handling; every other response type
                // falls to the error dialog in the default case.
                switch (outboundMessage.ResponseType)
                {
                    case ResponseType.Callback:
                    {
                        // The returned pair supplies the first two CallBackDataModel arguments,
                        // both derived from the clamped response date.
                        var things = responseDateTime.GetDateTimeSelectList();
                        IsBusy = true;
                        // For CATI polls the sample is marked CallBack before the confirmation
                        // view opens; the CAPI Callback branch below leaves the sample state
                        // unchanged.
                        UpdateSampleStateAsync(SampleStatus.CallBack);
                        // The hour falls back to the current hour when the message carries no
                        // response time, and the address is taken from the last re-contact, or
                        // null when there are none.
                        await CallbackConfirmView(
                            new CallBackDataModel(things.Item1, things.Item2,
                                outboundMessage.ResponseTime ?? DateTime.Now.Hour, DialerSampleType, PhoneNumber,
                                PhoneNumberInternational, CountryCode,
                                geopollSurveyContext.UserPollState.ReContacts?.LastOrDefault()?.Address,
                                geopollSurveyContext.FolderPath), (string)null);
                        break;
                    }

                    case ResponseType.NoResponse:
                    {
                        // Takes the SurveyContext reference held at this point, so this context is
                        // the one that gets saved even if the property is reassigned during the
                        // awaits that follow.
                        var saveContext = SurveyContext;
                        IsBusy = true;
                        // The finish view's close action sets a NoContactRevisit disposition. The
                        // last action is used only when the helper meets an unrecognised interview
                        // status: it stops recording and requests the Tasks page.
                        await SaveFinishedSurvey(saveContext,
                            $"Unable to complete this survey, the respondent is not available to complete. {next?.QuestionContent}",
                            new InterviewFinishedNonCompletion().WithActionsDefaults(close: () =>
                            {
                                ChangeDisposition(DispositionE.NoContactRevisit.ToString(), string.Empty , false , null , null );
                            }),
                            () =>
                            {
                                StopRecording();
                                _msgService.Send(new PageLoadMessage(PageLoad.Tasks));
                            });
                        break;
                    }

                    default:
                        Alerts.ShowConfirmErrorDialog(PageBase,
                            QuickTranslate.DialogError,
                            Translate.GetTranslation("survey.error_processing_survey",
                                $"Unknown Response Type {outboundMessage.ResponseType}"),
                            QuickTranslate.DialogOk, scheduleCallBack, scheduleCallBack);
                        break;
                }

                // Returning here keeps CATI polls out of the CAPI handling below.
                return;
            }

            // Must be capi
            switch (outboundMessage.ResponseType)
            {
                // Same confirmation view and data as the CATI branch.
                case ResponseType.Callback:
                {
                    var things = responseDateTime.GetDateTimeSelectList();
                    IsBusy = true;
                    await CallbackConfirmView(
                        new CallBackDataModel(things.Item1, things.Item2,
                            outboundMessage.ResponseTime ?? DateTime.Now.Hour, DialerSampleType, PhoneNumber,
                            PhoneNumberInternational, CountryCode,
                            geopollSurveyContext.UserPollState.ReContacts?.LastOrDefault()?.Address,
                            geopollSurveyContext.FolderPath), (string)null);
                    break;
                }

                case ResponseType.NoResponse:
                {
                    // CAPI polls use SaveCapiFinishedSurvey instead of the local helper. Closing
                    // from the finish view closes the survey with "CapiNoResponse", and the other
                    // action closes it with "CapiNoResponseSelected".
                    await SaveCapiFinishedSurvey(
                        $"Unable to complete this survey, the respondent is not available to complete. {next?.QuestionContent}",
                        new InterviewFinishedNonCompletion().WithActionsDefaults(close: () =>
                        {
                            CloseSurvey("CapiNoResponse");
                        }),
                        () =>
                        {
                            CloseSurvey("CapiNoResponseSelected");
                        }, "CapiNoResponse");

                    break;
                }

                default:
                {
                    // Same error dialog as the CATI default, with scheduleCallBack on both
                    // buttons.
                    Alerts.ShowConfirmErrorDialog(PageBase,
                        QuickTranslate.DialogError,
                        Translate.GetTranslation("survey.error_processing_survey",
                            $"Unknown Response Type {outboundMessage.ResponseType}"),
                        QuickTranslate.DialogOk, scheduleCallBack, scheduleCallBack);
                    break;
                }
            }

            // Local function that captures outboundMessage from the enclosing call; only the CATI
            // NoResponse branch calls it. The sample is marked complete before the poll state is
            // saved, and recording stops before the page-load message is sent.
            async Task SaveFinishedSurvey(QuavivioSurveyContext saveContext, string msg, View finishView,
                Action closeAction)
            {
                await this.UpdateSampleStateAsync(SampleStatus.Complete);
                await this._surveyProcessor.SaveSurveyStateAsync(saveContext);
                StopRecording();

                _msgService.Send(new PageLoadMessage(PageLoad.Tasks));

                IFinishedInterview model;
                // Invalid and Incomplete both build an InterviewFinishedInvalidModel and differ
                // only in the disposition its CallBack sets: NoContactRevisit or CallBack.
                // Completed builds an InterviewFinishedModel with no callback.
                switch (saveContext.InterviewStatus)
                {
                    case InterviewStatusE.Invalid:
                    {
                        // PollVersion takes the poll's Version cast to int; the message passed in
                        // becomes the view model's text.
                        var vm = new InterviewFinishedViewModel
                        {
                            PollId = SurveyContext.Poll.Id,
                            DialerSampleType = DialerSampleType,
                            TaskType = SurveyContext.Poll.TaskType,
                            PollVersion = (int)SurveyContext.Poll.Version,
                            Message = msg
                        };
                        await AssignAudio(vm);
                        model = new InterviewFinishedInvalidModel(vm)
                        {
                            CallBack = async () => { await ChangeDisposition(DispositionE.NoContactRevisit.ToString()); }
                        };
                        break;
                    }

                    case InterviewStatusE.Completed:
                    {
                        var vm = new InterviewFinishedViewModel
                        {
                            PollId = SurveyContext.Poll.Id,
                            DialerSampleType = DialerSampleType,
                            TaskType = SurveyContext.Poll.TaskType,
                            PollVersion = (int)SurveyContext.Poll.Version,
                            Message = msg
                        };
                        await AssignAudio(vm);
                        model = new InterviewFinishedModel(vm);
                        break;
                    }

                    case InterviewStatusE.Incomplete:
                    {
                        var vm = new InterviewFinishedViewModel
                        {
                            PollId = SurveyContext.Poll.Id,
                            DialerSampleType = DialerSampleType,
                            TaskType = SurveyContext.Poll.TaskType,
                            PollVersion = (int)SurveyContext.Poll.Version,
                            Message = msg
                        };
                        await AssignAudio(vm);
                        model = new InterviewFinishedInvalidModel(vm)
                        {
                            CallBack = async () => { await ChangeDisposition(DispositionE.CallBack.ToString()); }
                        };
                        break;
                    }

                    // Any other status shows the error on the UI thread, with closeAction on both
                    // buttons, and returns before the finish view loads. Because this case
                    // returns, every path that reaches the code below has assigned model.
                    default:
                        ThreadHelper.RunOnUiThread(() =>
                        {
                            Alerts.ShowConfirmErrorDialog(PageBase,
                                QuickTranslate.DialogError,
                                Translate.GetTranslation("survey.error_processing_survey",
                                    $"Unknown Response Type {outboundMessage.ResponseType}"),
                                QuickTranslate.DialogOk, closeAction, closeAction);
                        });
                        return;
                }

                // Each status that gets a model gets the same Close action, which ends the survey
                // with the reason "User Close Option".
                model.Close = async () => { CloseSurvey("User Close Option"); };

                // Loading the view and clearing IsBusy both touch the page, so they are marshalled
                // to the UI thread after the helper's awaits.
                ThreadHelper.RunOnUiThread(() =>
                {
                    LoadBody(finishView);
                    IsBusy = false;
                });
            }
        }
    }
}
