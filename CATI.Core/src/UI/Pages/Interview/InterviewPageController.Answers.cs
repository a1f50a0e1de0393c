/*
 * Runs the interview answer loop between the survey processor, the sample service and the sync
 * controller. Answer and previous-question requests set IsBusy and then continue on a background
 * task. That task gets the next outbound message from the processor and hands it to
 * LoadNextQuestion; failures are logged, shown in an error dialog on the UI thread, and busy is
 * cleared. LoadQuestion turns an outbound message into the finish screen, a callback disposition,
 * or a question view wired back to this controller. Closing mid-survey records the current
 * response as canceled, then saves and syncs in the background while navigation returns to survey
 * home.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CATI.Core.Messages;
using CATI.Core.Services;
using CATI.Core.Storage;
using CATI.Core.UI.Components;
using GarmeRia.AudioRecording.Models;
using GarmeRia.AudioRecording.Services;
using GarmeRia.Core;
using GarmeRia.Core.Models;
using GarmeRia.Device.Extensions;
using GarmeRia.Device.Services;
using GarmeRia.Device.Services.DeviceEvents;
using GarmeRia.FileSystem.Common;
using GarmeRia.Quavivio.GpProcessor.Common.Client;
using GarmeRia.Quavivio.GpProcessor.Common.Models;
using GarmeRia.Quavivio.GpProcessor.Impl;
using GarmeRia.InversionOfControl.Common;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Mobile.Web.Dom;
using GarmeRia.Mobile.Web.Models;
using GarmeRia.Mobile.Web.WebView;
using GarmeRia.Network.Common.Models;
using GarmeRia.Network.Common.Services;
using GarmeRia.Package.Authentication.Network;
using GarmeRia.Package.AuthenticationEmail.Models;
using GarmeRia.Package.Survey;
using GarmeRia.Package.Survey.Messaging;
using GarmeRia.Package.Survey.Models;
using GarmeRia.Package.Survey.Network;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Survey.Subviews;
using GarmeRia.Package.Translator;
using GarmeRia.UI.PagesWithSubviews.Pages;
using GarmeRia.UI.PagesWithSubviews.Services;
using GarmeRia.UI.PagesWithSubviews.ViewModels;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using CATI.Core.Extensions;
using GarmeRia.Core.Extensions;
using GarmeRia.Package.Survey.Extensions;
using CATI.Core.UI.Pages.Shared;

namespace CATI.Core.UI.Pages.Interview
{
    /// <summary>
    /// The interview answer loop: answers, previous question, mid-survey close and loading each question.
    /// </summary>
    public partial class InterviewPageController
    {
        /// <summary>
        /// Every poll state with a value is queued as an update. States other than "Running" also
        /// get a full backup queued first.
        /// </summary>
        private void QueueSendUserPollState(QuavivioSurveyContext surveyContext)
        {
            ContextUserPollState save = surveyContext.UserPollState;
            // Without a poll state there is nothing to queue, so the call is logged and does
            // nothing.
            if (save == null)
            {
                Log.Error("Trying to update a userPollState when there is no userPollState");
                return;
            }

            if (!"Running".Equals(save.State))
            {
                this._surveySyncController.QueueFullBackup(save);
            }

            // Send the UserPollState to the server as well
            this._surveySyncController.QueueUpdate(save);
        }

        /// <summary>
        /// IsBusy is set before the background task starts. PreviousQuestionAsync clears it in its
        /// finally block, on success or failure.
        /// </summary>
        private void PreviousQuestion()
        {
            Log.Info("Previous Selected");

            this.IsBusy = true;

            // The task is not awaited. PreviousQuestionAsync catches its own exceptions, so
            // failures surface as a dialog rather than an unobserved task fault.
            Task.Run(async () =>
            {
                await this.PreviousQuestionAsync();
            });
        }

        private async Task PreviousQuestionAsync()
        {
            string msg;

            try
            {
                // The responses are logged before the processor steps back, so the log shows the
                // state being left.
                this.LogPrevAnswers(this.SurveyContext);

                OutboundQuaviVioMessage outMsg = await _surveyProcessor.PreviousSurveyQuestionAsync(this.SurveyContext);
                Log.Info($"Tracking: Previous - Message Guid {outMsg}");

                // The message for the previous question goes through the same LoadNextQuestion
                // path as a forward answer.
                LoadNextQuestion(outMsg);
            }
            catch (Exception err)
            {
                msg = Translate.GetTranslation("survey.error_processing_survey", "Unexpected error while processing the survey.");
                Log.SurveyError("Unexpected error while processing the survey.", this.SurveyContext.Poll.Id, this.SurveyContext.Poll.Version, this._currentOutboundMessage?.PollQuestionInstanceId, this._currentOutboundMessage?.QuestionName, err);
                // In debug configuration the exception details are appended to the translated
                // message shown to the interviewer.
                if (CatiApp.Config.Debug == true)
                {
                    msg += "\n" + err.GetDetails();
                }
                ThreadHelper.RunOnUiThread(() =>
                {
                    Alerts.ShowNoActionErrorDialog(this.PageBase, QuickTranslate.DialogError, msg);
                });
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        // this is how the resumed survey returns its answer.
        private void ProcessAnswer(string answer, IDictionary<string, string> metaData = null)
        {
            // Handles an answer sent back by a question view. It logs the answer against the
            // current question, marks the page busy and processes the answer on a background task.
            try
            {
                Log.Info($"AnswerTracking: PollVersion:{this.SurveyContext?.Poll?.Id}-{this.SurveyContext?.Poll?.Version} QuestionId:{this._currentOutboundMessage?.PollQuestionInstanceId} QuestionType:{this._currentOutboundMessage?.QuestionType} Answer:{answer} QuestionName:{this._currentOutboundMessage?.QuestionName} ");

                this.IsBusy = true;

                // The current response is read here, before the task starts. The background sync
                // therefore gets the response this answer belongs to, even if the processor later
                // replaces CurrentUserResponse.
                ContextUserResponse currentResponse = this.SurveyContext.UserPollState.CurrentUserResponse;
                Task.Run(async () =>
                {
                    await this.ProcessAnswerAsync(currentResponse, answer, metaData);
                });
            }
            catch (Exception err)
            {
                string msg = Translate.GetTranslation("survey.error_processing_survey", "Unexpected error while processing the survey");
                Log.SurveyError("Unexpected error while processing the survey.", this.SurveyContext?.Poll?.Id ?? -1, this.SurveyContext?.Poll?.Version ?? -1, this._currentOutboundMessage?.PollQuestionInstanceId, this._currentOutboundMessage?.QuestionName, err);
                if (CatiApp.Config.Debug == true)
                {
                    msg += "\n" + err.GetDetails();
                }

                // This catch only sees failures raised before the task starts, and it has no
                // finally, so busy is cleared here by hand.
                this.IsBusy = false;

                ThreadHelper.RunOnUiThread(() =>
                {
                    Alerts.ShowNoActionErrorDialog(this.PageBase, QuickTranslate.DialogError, msg);
                });
            }
        }

        /// <summary>
        /// The processor turns the answer into the next outbound message. A null result shows a
        /// retry dialog. A message with a null Message is logged as an interrupt and stops here,
        /// without loading a question. In both cases the finally clears IsBusy.
        /// </summary>
        private async Task ProcessAnswerAsync(ContextUserResponse currentQuestion, string answer, IDictionary<string, string> metaData)
        {
            try
            {
                OutboundQuaviVioMessage outMsg = await _surveyProcessor.ProcessSurveyAnswerAsync(this.SurveyContext, this._currentOutboundMessage, answer, metaData);
                // outMsg.Message.Text is a string containing the comment you would like to send back to the user/dumped into the log if you have such a need
                if (outMsg == null)
                {
                    ThreadHelper.RunOnUiThread(() =>
                    {
                        Alerts.ShowNoActionErrorDialog(this.PageBase, QuickTranslate.DialogError,
                                                              Translate.GetTranslation("survey.error_processing_answer", "Could not process answer, please try again later."));
                    });
                    return;
                }

                if (outMsg.Message == null)
                {
                    Log.Warning("outMsg.Message is null indicates an interupt");
                    return;
                }

                // start a thread to handle the uploading
                QuavivioSurveyContext sep = this.SurveyContext;

                // We do not want to send the packet if its just a text question, only when an actual answer is registered
                if (outMsg.ResponseType != "QuestionText")
                {
                    // For any response type except "QuestionText", a real answer was registered.
                    // Recording stops and the sample is marked Successful before the next question
                    // loads.
                    this.StopRecording();

                    // Update the sample state
                    await UpdateSampleStateAsync(SampleStatus.Successful);
                }

                // Now background sync!
                Task.Run(async () =>
                {
                    // The sync uses the context and response captured earlier and is not awaited,
                    // so loading the next question does not wait on the upload.
                    await this.SyncQuestionDataAsync(sep, currentQuestion, answer);
                });

                this.LogPrevAnswers(sep);

                // Success - update the UI
                this.LoadNextQuestion(outMsg);
            }
            catch (Exception err)
            {
                string msg = Translate.GetTranslation("survey.error_processing_survey", "Unexpected error while processing the survey");
                Log.SurveyError("Unexpected error while processing the survey.", this.SurveyContext?.Poll?.Id ?? -1, this.SurveyContext?.Poll?.Version ?? -1, this._currentOutboundMessage?.PollQuestionInstanceId, this._currentOutboundMessage?.QuestionName, err);
                if (CatiApp.Config.Debug == true)
                {
                    msg += "\n" + err.GetDetails();
                }

                ThreadHelper.RunOnUiThread(() =>
                {
                    Alerts.ShowNoActionErrorDialog(this.PageBase, QuickTranslate.DialogError, msg);
                });
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// Writes one log entry with a time header and a block for each stored response. For
        /// example, two responses give the header plus blocks "-- 0 --" and "-- 1 --", each with
        /// instance id, loop id, answer text and response id.
        /// </summary>
        private void LogPrevAnswers(QuavivioSurveyContext surveyContext)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("--- Answers at " + DateTime.Now.ToLongTimeString() + " ---");
            // A null context, poll state or response list makes the count 0, so only the header is
            // logged.
            for (int i = 0, len = surveyContext?.UserPollState?.Responses?.Count ?? 0; i < len; i++)
            {
                ContextUserResponse ur = surveyContext.UserPollState.Responses[i];
                sb.AppendLine($"Tracking: -- {i} --")
                  .AppendLine($"PollQuestionInstanceId: {ur.PollQuestionInstanceId}")
                  .AppendLine($"LoopId: {ur.LoopId}")
                  .AppendLine($"AnswerText: {ur.AnswerText}")
                  .AppendLine($"Response Id: {ur.Id}");
            }
            Log.Info(sb.ToString());
        }

        /// <summary>
        /// Reports the new status for the current poll and phone number. If the service returns a
        /// sample, it is stored as JSON under the "SampleItem" metadata key, replacing any earlier
        /// value.
        /// </summary>
        private async Task UpdateSampleStateAsync(SampleStatus sampleStatus, QuavivioSurveyContext saveContext = null)
        {
            // The poll id always comes from the current SurveyContext. saveContext only chooses
            // whose metadata receives the result.
            QuaviVioSampleItem updateSample = await _sampleService.UpdateSampleStateAsync(SurveyContext.Poll.Id, PhoneNumber, sampleStatus);
            // Falls back to the current context when no saved context is passed, or when the saved
            // context has no poll state.
            ContextUserPollState cupc = saveContext?.UserPollState ?? this.SurveyContext?.UserPollState;
            if (updateSample != null && cupc != null)
            {
                // Metadata may be null on a fresh poll state, so the dictionary is created before
                // it is written.
                cupc.Metadata = cupc.Metadata ?? new Dictionary<string, string>();
                cupc.Metadata["SampleItem"] = GarmeRia.NewtonSoft.JsonSerializer.SerializeToString<QuaviVioSampleItem>(updateSample);
            }
        }

        /// <summary>
        /// Ends the survey with the given state. The current response is marked canceled and
        /// appended to the stored responses, and the save and sync then run in the background.
        /// </summary>
        private void CloseMidSurvey(string closeState)
        {
            this.SurveyContext.UserPollState.State = closeState;
            // The stored state text is the translated "canceled" string, so its value depends on
            // the current language.
            this.SurveyContext.UserPollState.CurrentUserResponse.State = Translate.GetTranslation("common.canceled", "Canceled");
            this.SurveyContext.UserPollState.Responses.Add(SurveyContext.UserPollState.CurrentUserResponse);

            // Phone statuses are added for every close state except "CallBack".
            if (closeState != "CallBack")
            {
                this.SurveyContext.AddPhoneStatuses(this.PhoneCallStatus);
            }

            this.StopRecording();

            // Start tracking for the next survey
            Task.Run(async () =>
            {
                // Call-status tracking restarts for the next survey without waiting for the save
                // below.
                await this.RestartPhoneCallStatusTrackingAsync();
            });

            // save all the responses
            QuavivioSurveyContext saveContext = this.SurveyContext;

            // Save the information that was gathered prior to the user hitting the [Call Back] button
            Task.Run(async () =>
            {
                // close the outcome on the server on the server
                await UpdateSampleStateAsync(SampleStatus.CallClosed, saveContext);
                // The save and sync run in order inside one task: the sample is marked CallClosed
                // first, then the state is saved, then the response is synced with an empty
                // answer.
                await this._surveyProcessor.SaveSurveyStateAsync(saveContext);
                // The captured context is used throughout, so this work is unaffected by what
                // survey home loads next.
                await this.SyncQuestionDataAsync(saveContext, saveContext.UserPollState.CurrentUserResponse, string.Empty);
            });

            // go back to the survey home so the app does not get stuck
            this.GotoSurveyHome();

        }

        /// <summary>
        /// extraData must not be null, because the default branch calls ContainsKey on it.
        /// </summary>
        private void LoadQuestion(OutboundQuaviVioMessage outboundMessage, IDictionary<string, object> extraData)
        {
            switch (outboundMessage.ResponseType)
            {
                // The survey is complete. Phone statuses are added, and the CallCompleted update
                // and the data transfer start as two separate background tasks with no order
                // between them.
                case "ThankYouMsg":

                    this.SurveyContext.AddPhoneStatuses(this.PhoneCallStatus);

                    Task.Run(async () =>
                    {
                        // close the outcome on the server on the server
                        await UpdateSampleStateAsync(SampleStatus.CallCompleted);
                    });

                    Task.Run(async () =>
                    {
                        await _surveySyncController.TransferDataAsync(this.SurveyContext.UserPollState.Id);
                    });

                    // HTML coding is removed from the closing text. When that leaves nothing, the
                    // translated "Survey Finished" text is shown instead.
                    string msg = outboundMessage.Message?.Text?.RemoveHtmlCoding();
                    if (string.IsNullOrEmpty(msg))
                    {
                        msg = Translate.GetTranslation("survey.survey_finished", "Survey Finished");
                    }

                    // The initializer fills the finish view model with poll id, version, dialer
                    // sample type and the message before the view is returned.
                    View finishView = this._viewFactory.GetView<InterviewFinishedViewModel>((vmObj) =>
                    {
                        InterviewFinishedViewModel vm = vmObj as InterviewFinishedViewModel;
                        vm.PollId = this.SurveyContext.Poll.Id;
                        vm.DialerSampleType = this.DialerSampleType;
                        vm.PollVersion = (int)this.SurveyContext.Poll.Version;
                        vm.Message = msg;
                    });

                    if (finishView != null)
                    {
                        ThreadHelper.RunOnUiThread(() =>
                        {
                            this.LoadBody(finishView);
                            this.IsBusy = false;
                        });
                    }
                    else
                    {
                        // With no finish view, the confirm and dismiss actions of the dialog both
                        // stop recording and send a message to load the Tasks page.
                        Action closeAction = () =>
                        {
                            StopRecording();
                            _msgService.Send(new PageLoadMessage(PageLoad.Tasks));
                        };

                        ThreadHelper.RunOnUiThread(() =>
                        {
                            Alerts.ShowConfirmErrorDialog(this.PageBase, QuickTranslate.DialogError, Translate.GetTranslation("survey.error_processing_survey", $"Unknown Response Type {outboundMessage.ResponseType}"), QuickTranslate.DialogOk, closeAction, closeAction);
                        });
                    }
                    break;
                default:
                    {
                        // The question model is matched by instance id. It stays null when no
                        // question matches, and then only the message's question type can trigger
                        // the callback case.
                        QuestionModel qPartialProv = SurveyContext.Questions.FirstOrDefault(q => q.PollQuestionInstanceId == outboundMessage.PollQuestionInstanceId);

                        string cbTypeA = qPartialProv?.Name?.ToLower();
                        string cbTypeB = outboundMessage?.QuestionType?.ToLower();
                        // The check ignores case. A question type of "callback" or a question
                        // named "whencallback" switches to the CallBack disposition instead of
                        // loading a view.
                        if ("callback".Equals(cbTypeB) || "whencallback".Equals(cbTypeA))
                        {
                            ThreadHelper.RunOnUiThread(() =>
                            {
                                this.ChangeDisposition("CallBack", string.Empty, fromActionButton: false);
                                // The sample update to NoAnswer is started but not awaited.
                                _ = this.UpdateSampleStateAsync(SampleStatus.NoAnswer);
                            });
                            return;
                        }

                        // A "PresetAnswer" entry is passed only when it is a string; any other
                        // value becomes null. The page's current width and height size the view.
                        Tuple<View, ViewModelBase> viewData = this._surveyViewFactory.GetView(this.SurveyContext, outboundMessage, extraData.ContainsKey("PresetAnswer") ? extraData["PresetAnswer"] as string : null, this.PageBase.Width, this.PageBase.Height);
                        if (viewData?.Item1 != null)
                        {
                            // One view model may implement several of these interfaces, so each
                            // one is checked and wired separately.
                            ISendQuestionAnswer qAnsSend = viewData?.Item2 as ISendQuestionAnswer;
                            if (qAnsSend != null)
                            {
                                qAnsSend.AnswerReceiver = this;
                            }

                            IWebViewQuestionBrowserViewModel qWebEvents = viewData?.Item2 as IWebViewQuestionBrowserViewModel;
                            if (qWebEvents != null)
                            {
                                qWebEvents.WebEvents = this;
                            }

                            // URL data is reset for this message before the controller is attached
                            // as web-event and scan-data handler.
                            IQuestionOpenUrlViewModel qUrlWeb = viewData?.Item2 as IQuestionOpenUrlViewModel;
                            if (qUrlWeb != null)
                            {
                                this.ResetUrlData(outboundMessage);
                                qUrlWeb.WebEvents = this;
                                qUrlWeb.ScanData = this;
                            }

                            // The action view, footer, body and busy flag are all changed together
                            // on the UI thread.
                            ThreadHelper.RunOnUiThread(() =>
                            {
                                this.ShowActionView();
                                this.HideFooter();
                                this.LoadBody(viewData.Item1);
                                this.IsBusy = false;
                            });
                        }
                        else
                        {
                            // The question type and form type in the message identify which view
                            // could not be built.
                            string error = $"Unable to load the view for the outbound question {outboundMessage.QuestionType}-{outboundMessage.FormType}";
                            Log.SurveyProgrammingError(error, SurveyContext.Poll.Id, SurveyContext.Poll.Version, outboundMessage?.PollQuestionInstanceId, outboundMessage?.QuestionName);
                            ThreadHelper.RunOnUiThread(() =>
                            {
                                Alerts.ShowNoActionErrorDialog(this.PageBase, QuickTranslate.DialogError, Translate.GetTranslation("survey.error_processing_survey", error));
                            });

                            // Busy is cleared here directly, not on the UI thread as in the
                            // success path.
                            this.IsBusy = false;
                        }
                    }
                    break;
            }
        }
    }
}
