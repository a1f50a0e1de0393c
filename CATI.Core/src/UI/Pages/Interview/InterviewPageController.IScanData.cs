/*
 * Starts a survey only after checking the cached copy of its poll. StartSurveyAsync hands the work
 * to a background thread and returns a completed task at once. The background work loads the poll
 * from the cache and shows an error if the poll is missing. If the poll has expired, it either
 * requires a refresh or lets the user refresh or start anyway. Otherwise it starts the survey with
 * the cached poll. Dialogs are raised on the UI thread, and any exception is logged as critical
 * and shown as an error.
 */
using GarmeRia.UI.PagesWithSubviews.Controllers;
using GarmeRia.UI.PagesWithSubviews.Pages;
using Xamarin.Forms;
using CATI.Core.UI.Components;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using CATI.Core.Messages;
using CATI.Core.Models;
using CATI.Core.Services;
using CATI.Core.UI.Pages.Shared;
using GarmeRia.Core;
using GarmeRia.Device.Services;
using GarmeRia.DataTransfer.Services;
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
        /// Starts the survey
        /// </summary>
        /// <param name="survey"></param>
        public Task StartSurveyAsync(GarmeRia.Quavivio.GpProcessor.Common.Models.Poll survey, QuavivioSurveyContext surveyContext, string userGuid,
            Dictionary<string, string> userDemographics, Dictionary<string, object> extraSurveyData)
        {
            // Because the work is queued off the UI thread and Task.CompletedTask is returned
            // straight away, a caller that awaits this method does not wait for the poll lookup or
            // for the survey to start.
            ThreadHelper.RunOffUiThread(async () =>
            {
                try
                {
                    //Find the poll and see if it's worthy
                    var poll = await _surveyCacher.GetPollAsync(surveyContext.Poll.Id);
                    // The poll is looked up by surveyContext.Poll.Id. A cache miss ends the start
                    // here, showing only an error dialog.
                    if (poll == null)
                    {
                        ThreadHelper.RunOnUiThread(() =>
                        {
                            Alerts.ShowNoActionErrorDialog(PageBase, QuickTranslate.DialogError,
                                Translate.GetTranslation("survey.error_can_not_load_poll",
                                    "Could not load the selected poll, please try again later."), true);
                        });

                        return;
                    }

                    // The expiry check compares the context's poll with the cached one. Both
                    // outcomes below return without starting the survey directly, so a start after
                    // expiry goes through a dialog action.
                    if (_interviewProcess.PollHasExpired(surveyContext.Poll, poll))
                    {
                        // When expiry blocks the poll, only OK does anything: it refreshes the
                        // single poll. The second action is empty, and IsBusy is set to true
                        // before the dialog.
                        if (_interviewProcess.BlockIfExpired(surveyContext.Poll))
                        {
                            ThreadHelper.RunOnUiThread(() =>
                            {
                                IsBusy = true;
                                Alerts.ShowConfirmErrorDialog(PageBase, QuickTranslate.DialogError,
                                    "The poll you have selected must be refreshed periodically and has expired. Select OK to verify that the poll is current.",
                                    QuickTranslate.DialogOk,
                                    () => { RefreshListForSinglePoll(poll, surveyContext, userGuid, userDemographics, extraSurveyData); }, () => { });
                            });
                        }
                        else
                        {
                            // When expiry only warns, IsBusy is cleared so the user can answer.
                            // Yes refreshes the poll, and No starts the survey anyway.
                            ThreadHelper.RunOnUiThread(() =>
                            {
                                IsBusy = false;
                                Alerts.ShowAcceptDenyWarnDialog(PageBase,
                                    QuickTranslate.DialogWarning,
                                    "The poll you have selected should be refreshed periodically and has expired. If you do not refresh the survey you may not get credit for it if it is out of date. Would you like to refresh the survey now?",
                                    QuickTranslate.DialogYes,
                                    QuickTranslate.DialogNo,
                                    () => { RefreshListForSinglePoll(poll, surveyContext, userGuid, userDemographics, extraSurveyData); },
                                    () =>
                                    {
                                        // The warning is hidden first, and the start with the
                                        // cached poll is queued on a background thread, so it
                                        // reaches the same overload as the normal path below.
                                        AlertExtensions.HideAlert(PageBase);
                                        ThreadHelper.RunOffUiThread(async () =>
                                            await StartSurveyAsync(poll, surveyContext, userGuid, userDemographics,
                                                extraSurveyData));
                                    }, () => { }, "Start");
                            });
                        }

                        return;
                    }

                    // The cached poll (a Package.Survey Poll) selects the overload in SurveyFlow,
                    // which starts the survey without another lookup or expiry check.
                    await StartSurveyAsync(poll, surveyContext, userGuid, userDemographics, extraSurveyData);
                }
                catch (Exception e)
                {
                    // Any failure in the lookup, the expiry handling or the start clears the busy
                    // flag, logs a translated message with the exception as critical, and shows
                    // the same message in an error dialog.
                    IsBusy = false;
                    var message = Translate.GetTranslation("survey.error_processing_survey",
                        "Unexpected error while processing the survey.");
                    Log.Critical(message, e);
                    Alerts.ShowNoActionErrorDialog(PageBase, QuickTranslate.DialogError, message, true);
                }
            });

            return Task.CompletedTask;
        }
    }
}
