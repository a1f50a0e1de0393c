/*
 * Runs the survey side of the interview page. Starting, refreshing and resuming a survey all go
 * through the survey processor and end in LoadNextQuestion, which stores the current question and
 * sends a LoadQuestion message to display it. Responses, poll state and media attachments are
 * queued for sync after those steps. Web page callbacks set the busy flag, collect redirect URLs
 * and turn incoming data that matches an answer trigger into an answer. Stopping a recording files
 * its details in the poll state's ClientData, then encrypts the file and queues it for upload on a
 * background thread.
 */
using CATI.Core.Messages;
using CATI.Core.Services;
using CATI.Core.UI.Components;
using CATI.Core.UI.Pages.Shared;
using Xamarin.Forms;
using GarmeRia.AudioRecording.Models;

using GarmeRia.AudioRecording.Services;
using GarmeRia.Core;
using GarmeRia.Core.Extensions;
using GarmeRia.Device.Extensions;
using GarmeRia.Device.Services;
using GarmeRia.Quavivio.GpProcessor.Common.Client;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Messaging.Common.Model;
using GarmeRia.Mobile.Web.Models;
using GarmeRia.Network.Common.Models;
using GarmeRia.Package.Survey.Messaging;
using GarmeRia.Package.Survey.Models;
using GarmeRia.Package.Survey.Network;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Survey.Subviews;
using GarmeRia.Package.Translator;
using GarmeRia.UI.PagesWithSubviews.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using GarmeRia.FileSystem.Common;
using GarmeRia.Network.Common.Services;
using GarmeRia.Quavivio.GpProcessor.Common.Models;
using CATI.Core.Extensions;
using GarmeRia.Package.Survey;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Poll = GarmeRia.Package.Survey.Models.Poll;

namespace CATI.Core.UI.Pages.Interview
{
    public partial class InterviewPageController : CatiHeaderBodyFooterPageController, IWebEventsBridge, IScanData, IReceieveQuestionAnswer{
        /// <summary>
        /// Stops the recorder and records the result. It finds or creates the CallRecordData entry
        /// for the file in ClientData, fills in the stop details and platform data, logs the
        /// devices, and hands the file to ProcessAudioRecordingAsync off the UI thread. With no
        /// service or no returned path it logs and returns without touching ClientData.
        /// </summary>
        private void StopRecording(IAudioRecordingService recService)
        {
            if (recService == null)
            {
                Log.Error($"Unable to stop recording.  No {nameof(IAudioRecordingService)} retrived via IInversionOfControl");
                RecordingLogger.AddToLog($"Unable to stop recording.  No {nameof(IAudioRecordingService)} retrived via IInversionOfControl");
                return;
            }

            Log.Info("--- STOP RECORDING ---");
            RecordingLogger.AddToLog("--- STOP RECORDING ---");
            // Platform data and the start time are read before StopRecord is called, and both are
            // stored on the call record below.
            var platformData = recService.GetPlatformData();

            var startDateTime = recService?.GetStartTime();

            var stopFilePath = recService.StopRecord();
            // An empty path means no file was saved, so the call record list is left unchanged.
            if (string.IsNullOrEmpty(stopFilePath))
            {
                Log.Error("There was an error saving the audio recording, no filepath returned");
                RecordingLogger.AddToLog("There was an error saving the audio recording, no filepath returned");
                return;
            }
            Log.Info($"Recording Save to {stopFilePath}");
            RecordingLogger.AddToLog($"Recording Save to {stopFilePath}");

            // The directory and file name are both reused, for the call record and for the
            // encryption step.
            var (path, filename) = stopFilePath.SplitPathAndFile();
            var memeType = recService.GetMemeType();

            // SetupClientData makes sure the "CallRecordData" entry exists and is a typed list, so
            // this cast does not meet a raw JToken from a state read back from JSON.
            SetupClientData();
            var callRecordList = (List<CallRecordData>)SurveyContext.UserPollState.ClientData["CallRecordData"];


            // The last record is reused only when the stop path contains its FileName. Otherwise,
            // or when the list is empty, a new record is appended with a failed Start action.
            // Example: last FileName "a1.m4a" and stop path ".../b2.m4a" gives a new record.
            var callRecord = callRecordList.LastOrDefault();
            if (callRecord == null || !stopFilePath.Contains(callRecord?.FileName))
            {
                //A new recording was created twice in a row, create a new record and add it to the list
                var filenameParts = filename?.Split('.');
                // UploadData is the file name up to its first dot, so "abc.m4a" gives "abc". When
                // that part is empty a new GUID is used instead.
                var uploadData = filenameParts != null ? filenameParts[0] : string.Empty;
                if (string.IsNullOrEmpty(uploadData))
                    uploadData = Guid.NewGuid().ToString();

                callRecord = new CallRecordData
                {
                    UserPollStateId = SurveyContext?.UserPollState?.Id,
                    UploadData = uploadData,
                    FileDir = path,
                    RecordingStartedAtUtc = startDateTime,
                    DeviceModel = _deviceInfo?.Model,
                    DeviceVersion = _deviceInfo?.OsVersion,
                    DeviceManufacturer = _deviceInfo?.Manufacturer,
                    StartAction = new RecordingAction
                    {
                        Action = "Start",
                        Success = false,
                        Message = "Current stop filename does not match existing filename, adding new start item"
                    },
                };

                callRecordList.Add(callRecord);
            }

            // These fields are set on the reused record as well as the new one, so a reused
            // record's start time is overwritten with the recorder's value.
            callRecord.FileName = filename;
            callRecord.MemeType = memeType;
            callRecord.PlatformData = platformData;

            callRecord.RecordingStartedAtUtc = startDateTime;
            callRecord.StopAction = new RecordingAction
            {
                Action = "Stop",
                Success = true
            };

            // The collected recording log is attached to the record so it is kept with the poll
            // state.
            callRecord.RecordingLogs = RecordingLogger.GetLogs();

            Log.Info("Audio Recording Info");
            // This block only logs. Each platform data value is checked with as and skipped when
            // it is not the expected enumerable.
            if (platformData?.ContainsKey("ActiveIds") ?? false)
            {
                var activeIds = platformData["ActiveIds"] as IEnumerable<int>;
                if (activeIds != null)
                {
                    foreach (var id in activeIds)
                    {
                        Log.Info($"ActiveAudioId: {id}");
                    }
                }
            }
            if (platformData?.ContainsKey("Devices") ?? false)
            {
                var devices = platformData["Devices"] as IEnumerable<AudioInputOutput>;
                if (devices != null)
                {
                    foreach (var device in devices)
                    {
                        Log.Info($"--- {device?.address} ---");
                        Log.Info($"id: {device?.id}");
                        Log.Info($"sourceId: {device?.sourceId}");
                        Log.Info($"sourceString: {device?.sourceString}");
                        Log.Info($"product: {device?.product}");
                        Log.Info($"productFormatted: {device?.productFormatted}");
                        Log.Info($"useDetected: {device.useDetected}");
                    }
                }
            }
            // The stop is added to the survey event log under the record's FileName and MemeType.
            _surveyEventLogger.AddRecordingEvent(
                       "StopRecording",
                       callRecord.FileName,
                       callRecord.MemeType
                   );
            // The context is captured now, so the background work uses the survey that was active
            // at stop time even if SurveyContext changes later.
            var currentSurveyContext = SurveyContext;
            ThreadHelper.RunOffUiThread(async () => await ProcessAudioRecordingAsync(currentSurveyContext, callRecord.PlatformData, path, filename, memeType, startDateTime));
        }

        /// <summary>
        /// Encrypts the plain recording to filename + ".enc" in the same directory, deletes the
        /// plain file, queues the encrypted file for upload, then queues the call info. If
        /// encryption fails, the plain file is kept and only an error is logged.
        /// </summary>
        private async Task ProcessAudioRecordingAsync(QuavivioSurveyContext surveyContext, IDictionary<string, object> platformData, string path, string filename, string memeType, DateTime? startDateTime)
        {
            var encFilename = filename + ".enc";
            RecordingLogger.AddToLog($"ProcessAudioRecordingAsync {encFilename}");
            var encryptor = new GarmeRia.FileSystem.Common.EncryptorTripleDes("REPLACE_WITH_24CHAR_KEY_", "IV_8CHRS");
            var success = await encryptor.EncryptFileAsync(_fileSystem, path, filename, path, encFilename);
            if (success)
            {
                try
                {
                    // The plain file is deleted only after a successful encryption. Any exception
                    // from here on is logged and swallowed, so the remaining queue steps are
                    // skipped for that file.
                    _fileSystem.FileDelete(path, filename);

                    //We want to remove the file extension from the UploadId that will be used by the server
                    var uploadId = filename;
                    // The upload id keeps the part before the first dot, so "call.m4a" gives
                    // "call". This is the same rule StopRecording uses for UploadData.
                    var fileParts = uploadId.Split('.');
                    if (fileParts.Length >= 1)
                        uploadId = fileParts[0];


                    //Associate the recording with a user
                    await _surveySyncController.QueueRecordingUpdateAsync(surveyContext, uploadId, path, encFilename, filename, memeType, DateTime.UtcNow, _deviceInfo?.Model, _deviceInfo?.OsVersion, _deviceInfo?.Manufacturer, startDateTime);

                    //Send phone microphone info to server
                    var callInfo = new GarmeRia.AudioRecording.Models.CallInfo
                    {
                        inputId = -1, // UNKNOWN
                        startTimeUtc = startDateTime,
                    };

                    // inputId stays -1 unless the active id list is non-empty, in which case its
                    // first id is used. The devices and the stop reason are copied only when their
                    // keys are present.
                    if (platformData != null)
                    {
                        if (platformData.ContainsKey("ActiveIds"))
                        {
                            var activeIds = platformData["ActiveIds"] as IEnumerable<int>;
                            if (activeIds != null && activeIds.Count() > 0)
                            {
                                callInfo.inputId = activeIds.FirstOrDefault();
                            }
                        }
                        if (platformData.ContainsKey("Devices"))
                            callInfo.inputOutput = (platformData["Devices"] as IEnumerable<AudioInputOutput>)?.ToList();
                        if (platformData.ContainsKey("Reason"))
                            callInfo.stopTrigger = platformData["Reason"] as string;
                    }

                    _surveySyncController.QueueRecordingCallInfo(surveyContext, uploadId, callInfo, _deviceInfo);
                }
                catch (Exception ex)
                {
                    RecordingLogger.AddToLog($"Failed to ProcessAudioRecordingAsync for {filename}", "error", ex);
                    Log.Critical($"Failed to ProcessAudioRecordingAsync ", ex);
                }
            }
            else
            {
                RecordingLogger.AddToLog($"Issue encrypting {filename} at {path}", "error");
                Log.Critical($"Issue encrypting {filename} at {path}");
            }

        }


        /// <summary>
        /// Makes sure ClientData and its "CallRecordData" entry exist. When the entry came back
        /// from JSON as a JToken, it is replaced in place with a typed List&lt;CallRecordData&gt;,
        /// so callers can cast it directly.
        /// </summary>
        private void SetupClientData()
        {
            if (SurveyContext.UserPollState == null)
            {
                Log.Error($"Starting recording when there is no UserPollState");
            }
            else if (SurveyContext.UserPollState.ClientData == null)
            {
                SurveyContext.UserPollState.ClientData = new Dictionary<string, object>();
            }

            if (!SurveyContext.UserPollState.ClientData.ContainsKey("CallRecordData"))
            {
                SurveyContext.UserPollState.ClientData.Add("CallRecordData", new List<CallRecordData>());
            }


            // The conversion stores a new list object, so any reference still held to the old
            // token is not updated.
            if (SurveyContext.UserPollState.ClientData["CallRecordData"] is JToken diagnostic)
            {
                SurveyContext.UserPollState.ClientData["CallRecordData"] = diagnostic.ToObject<List<CallRecordData>>();
            }
        }
        /// <summary>
        /// Only the "NotSupported" message is handled. Both dialog actions answer the question with
        /// "NotSupported", so the survey moves past media that cannot be played. Any other message
        /// is only logged.
        /// </summary>
        private void SurveyQuestionErrorHandler(IMessagingService msgService, SurveyQuestionErrorMessage msg)
        {
            if (msg.Message == "NotSupported")
            {
                Log.Error(@"Media:NotSupported SurveyQuestionErrorHandler getting ""NotSupported"". This usually means the media cannot be played back. SurveyQuestionErrorMessage.Message: " + msg.Message);
                ThreadHelper.RunOnUiThread(() => Alerts.ShowConfirmErrorDialog(
                    PageBase,
                    Translate.GetTranslation("survey.media_unsupported_title", "Not Supported"),
                    Translate.GetTranslation("survey.media_unsupported_msg", "Media type not supported."),
                    QuickTranslate.DialogOk,
                    () => { ProcessAnswer("NotSupported", null); },
                    () => { ProcessAnswer("NotSupported", null); },
                    true
                ));
            }
            else
            {
                Log.Info("No process for " + msg.Message);
            }
        }

        /// <summary>
        /// Each access returns a new lambda that forwards to the controller. The bridge reaches
        /// ProcessAnswer, PreviousQuestion and CloseMidSurvey through these.
        /// </summary>
        public Action<string, IDictionary<string, string>> ReceiveAnswer => (ans, meta) => { ProcessAnswer(ans, meta); };

        public Action ReceivePreviousRequest => () => { PreviousQuestion(); };

        public Action<string> CloseSurvey => (closeState) => { CloseMidSurvey(closeState); };

        public void AppUserDialog(string title, string message, string ok, Action okAction, Action closeAction)
        {
            Alerts.ShowConfirmInfoDialog(PageBase, title, message, ok, closeAction, okAction, true);
        }

        public void AppUserDialog(string title, string message, string yes, Action yesAction, string no, Action noAction, Action closeAction)
        {
            Alerts.ShowAcceptDenyInfoDialog(PageBase, title, message, yes, no, yesAction, noAction, closeAction, true);
        }

        /// <summary>
        /// The page load callbacks only toggle the busy indicator. Loading sets it, while a
        /// resource error or a finished load clears it, whatever the success flag.
        /// </summary>
        public void PageLoadingStarted(string uri)
        {
            Log.Info("PageLoadingStarted: " + uri);
            IsBusy = true;
        }

        public void PageResourceError(string uri, string msg = null)
        {
            Log.Info("PageResourceError: " + uri + " - " + msg);
            IsBusy = false;
        }

        public void PageLoadingFinished(bool success, string uri, string msg = null)
        {
            Log.Info($"PageLoadingFinished: {uri} - {success} - {msg}");
            IsBusy = false;
        }

        /// <summary>
        /// Clears the collected redirects and rebuilds the exit-key map from every answer's
        /// triggers, mapping each trigger text to its answer's category. Dictionary.Add throws if
        /// two answers share a trigger.
        /// </summary>
        public void ResetUrlData(OutboundQuaviVioMessage outbound)
        {
            _urlRedirects = new List<string>();
            _exitKeys = new Dictionary<string, string>();

            foreach (Answer answer in outbound.Answers)
            {
                if (answer.Triggers != null)
                {
                    foreach (var trigger in answer.Triggers)
                    {
                        _exitKeys.Add(trigger, answer.Category);
                    }
                }
            }
        }

        /// <summary>
        /// Joins the redirects with "|", so ["a","b"] gives "a|b" and an empty list gives an empty
        /// string.
        /// </summary>
        public string GetRedirectsString()
        {
            var builder = new StringBuilder();
            foreach (string url in _urlRedirects)
            {
                if (builder.Length > 0)
                {
                    builder.Append("|");
                }
                builder.Append(url);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Answers the question with the category of the first exit key found in the data, in
        /// dictionary enumeration order. The joined redirects go along as "Redirects" metadata. At
        /// most one answer is sent per call, and empty data or an empty key map does nothing.
        /// </summary>
        public void DataReceived(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                Log.Info($"DataReceived: data is null or empty");
                return;
            }
            if (_exitKeys.Count <= 0)
            {
                Log.Info($"DataReceived: No _exitKeys for the current question.");
                return;
            }

            // At most the first 256 characters of the data are logged.
            Log.Info($"DataReceived: " + data.Substring(0, Math.Min(256, data.Length)));
            foreach (string key in _exitKeys.Keys)
            {
                if (data.Contains(key))
                {
                    var message = _exitKeys[key];
                    string redirectsString = GetRedirectsString();
                    var answerMetaData = new Dictionary<string, string>
                    {
                        { "Redirects", redirectsString },
                    };
                    ProcessAnswer(message, answerMetaData);
                    return;
                }
            }
        }

        /// <summary>
        /// Returns false for every URL, so no navigation is overridden. The URL is only logged.
        /// </summary>
        public bool OverrideUri(string url)
        {
            Log.Info($"OverrideUri: {url}");
            return false;
        }

        /// <summary>
        /// Each requested URL is appended, duplicates included, until ResetUrlData replaces the
        /// list.
        /// </summary>
        public void UrlRequested(string url)
        {
            Log.Info($"UrlRequested: {url}");
            _urlRedirects.Add(url);
        }

        /// <summary>
        /// The home view is built and loaded on the UI thread, so this can be called from a
        /// background task.
        /// </summary>
        public void GotoSurveyHome()
        {
            ThreadHelper.RunOnUiThread(() =>
            {
                var view = _viewFactory.GetView<InterviewHomeViewModel>(null);
                LoadBody(view);
            });
        }

        /// <summary>
        /// Navigation to tasks is requested through a PageLoadMessage rather than by loading a view
        /// here.
        /// </summary>
        public void GoToTasks()
        {
            _msgService.Send(new PageLoadMessage(PageLoad.Tasks, null));
        }

        /// <summary>
        /// Builds the script tag that defines the translation variable for the web page. The JSON
        /// is cached in _translationJson under _translationKey and reloaded only when the culture
        /// changes. An empty survey culture gives an empty object.
        /// </summary>
        private string LoadSurveyTranslations()
        {
            var surveyCulture = SurveyContext?.UserPollState?.Language;
            if (string.IsNullOrEmpty(surveyCulture))
            {
                Log.SurveyProgrammingError($"Survey culture is empty, not doing translations", SurveyContext.Poll.Id, SurveyContext.Poll.Version, _currentOutboundMessage?.PollQuestionInstanceId, _currentOutboundMessage?.QuestionName);
                return $"<script>var {SurveyStringConstants.LANG_KEY} = {{}}</script>\n\n";
            }

            if (!_translationKey.Equals(surveyCulture))
            {
                // A survey culture without translations falls back to the app's loaded culture.
                if (Translate.HasTranslationsForCulture(surveyCulture))
                {
                    _translationJson = Translate.GetTranslationJson(surveyCulture);
                    _translationKey = surveyCulture;
                }
                else
                {
                    var appCulture = Translate.GetLoadedCulture();
                    Log.Info($"The specified language used by the survey is not present {surveyCulture}. Using language specified in app which is {appCulture}");

                    // If the cache already holds the app culture, it is reused. Example: survey
                    // "fr-FR" without translations while "en-US" is cached returns the cached
                    // JSON. The key stays "en-US", so the next "fr-FR" call checks for
                    // translations again.
                    if (!_translationKey.Equals(appCulture))
                    {
                        _translationJson = Translate.GetTranslationJson(appCulture);
                        _translationKey = appCulture;
                    }
                }
            }
            return $"<script>var {SurveyStringConstants.LANG_KEY} = {_translationJson}</script>\n\n";
        }

        /// <summary>
        /// Clears the device logs, sets the busy flag, and continues on a background thread. There
        /// it creates the user poll, starts the survey, queues responses and poll state, updates
        /// the sample state and loads the first question. A null first message is thrown, caught,
        /// and ends in the unexpected-error alert.
        /// </summary>
        private void StartSurveyProcess(QuavivioSurveyContext surveyContext, string userGuid, Dictionary<string, string> userDemographics, Dictionary<string, object> extraSurveyData = null)
        {
            _deviceService.ClearLogs();
            IsBusy = true;
            ThreadHelper.RunOffUiThread(async () =>
            {
                try
                {
                    string mobileNumber;
                    // A missing mobile number leaves mobileNumber null, which is passed on as it
                    // is.
                    userDemographics.TryGetValue(ServerConstants.KEY_MOBILE_NUMBER, out mobileNumber);

                    var currentUserPoll = _surveyProcessor.CreateGenericPollUserPoll(surveyContext.Poll, userGuid, surveyContext.Poll.DefaultLanguage);

                    // Client data already on the poll state wins. extraSurveyData is used only
                    // when the state has none.
                    var extraData = surveyContext?.UserPollState?.ClientData ?? extraSurveyData;
                    var firstMsg = _surveyProcessor.StartSurvey(currentUserPoll, surveyContext, mobileNumber, userDemographics, extraData);
                    QueueSendUserReponses(surveyContext);
                    QueueSendUserPollState(surveyContext);

                    if (firstMsg != null)
                    {
                        // The sample state is updated before the first question is loaded.
                        await UpdateSampleStateAsync(SampleStatus._PreSystemProcessingStarted, surveyContext);

                        IsBusy = false;
                        LoadNextQuestion(firstMsg);
                    }
                    else
                    {
                        throw new ArgumentNullException(nameof(firstMsg), $"{nameof(firstMsg)} is null after {nameof(_surveyProcessor.StartSurvey)} which is causing the survey not to load. " +
                            $"Survey {surveyContext.Poll.Id}-{surveyContext.Poll.Version} is probably misconfigured.");
                    }
                }
                catch (Exception ex)
                {
                    Log.Critical("Exception in StartSurveyProcess", ex);
                    ThreadHelper.RunOnUiThread(() =>
                    {
                        IsBusy = false;
                        Alerts.ShowUnexpectedError(PageBase);
                    });
                }
            });
        }

        /// <summary>
        /// Sets the busy flag on the UI thread, then refreshes the poll list off it. The survey
        /// starts only if the refresh succeeds; otherwise a network error is shown.
        /// </summary>
        private void RefreshListForSinglePoll(Poll poll, QuavivioSurveyContext surveyContext, string userGuid, Dictionary<string, string> userDemographics, Dictionary<string, object> extraSurveyData = null)
        {
            // The flag is set directly when already on the UI thread and dispatched to it
            // otherwise.
            if (ThreadHelper.OnUiThread)
                IsBusy = true;
            else
                ThreadHelper.RunOnUiThread(() => IsBusy = true);

            ThreadHelper.RunOffUiThread(async () => await RefreshListForSinglePollAsync(poll, surveyContext, userGuid, userDemographics, extraSurveyData));
        }

        /// <summary>
        /// Any exception from StartSurveyAsync, including its ArgumentNullException for a null
        /// first message, lands in the catch and shows the unexpected-error alert.
        /// </summary>
        private async Task RefreshListForSinglePollAsync(Poll poll, QuavivioSurveyContext surveyContext, string userGuid, Dictionary<string, string> userDemographics, Dictionary<string, object> extraSurveyData = null)
        {
            try
            {
                var response = await _interviewerPollManager.RefreshPollListAsync();
                if (response.IsSuccess())
                    await StartSurveyAsync(poll, surveyContext, userGuid, userDemographics, extraSurveyData);
                else
                {
                    ThreadHelper.RunOnUiThread(() =>
                    {
                        IsBusy = false;
                        Alerts.ShowNetworkError(PageBase, response);
                    });
                }
            }
            catch (Exception ex)
            {
                Log.Error("Exception in RefreshListForSinglePoll", ex);
                ThreadHelper.RunOnUiThread(() =>
                {
                    IsBusy = false;
                    Alerts.ShowUnexpectedError(PageBase);
                });
            }
        }

        /// <summary>
        /// Follows the same steps as StartSurveyProcess, with two differences. The user poll is
        /// built from the given poll, while its language comes from surveyContext.Poll. Exceptions
        /// are left to the caller.
        /// </summary>
        private async Task StartSurveyAsync(Poll poll, QuavivioSurveyContext surveyContext, string userGuid, Dictionary<string, string> userDemographics, Dictionary<string, object> extraSurveyData = null)
        {
            string mobileNumber;
            userDemographics.TryGetValue(ServerConstants.KEY_MOBILE_NUMBER, out mobileNumber);

            var currentUserPoll = _surveyProcessor.CreateGenericPollUserPoll(poll, userGuid, surveyContext.Poll.DefaultLanguage);
            var extraData = surveyContext?.UserPollState?.ClientData ?? extraSurveyData;
            var outMsg = _surveyProcessor.StartSurvey(currentUserPoll, surveyContext, mobileNumber, userDemographics, extraData);
            QueueSendUserReponses(surveyContext);
            QueueSendUserPollState(surveyContext);

            if (outMsg != null)
            {
                await UpdateSampleStateAsync(SampleStatus._PreSystemProcessingStarted, surveyContext);
                IsBusy = false;
                LoadNextQuestion(outMsg);
            }
            else
            {
                throw new ArgumentNullException(nameof(outMsg), $"{nameof(outMsg)} is null after _surveyProcessor.StartSurvey which is causing the survey not to load. " +
                    $"Survey {poll.PollId}-{poll.PollVersion} is probably misconfigured.");
            }
        }

        /// <summary>
        /// Requires a context with a UserPollState. A state with no responses counts as never
        /// started and goes through StartSurveyProcess. Otherwise recording may be restarted, and
        /// the processor resumes the survey at its saved position.
        /// </summary>
        private void ResumeSurvey(QuavivioSurveyContext surveyContext)
        {
            if (surveyContext?.UserPollState == null)
            {
                throw new ArgumentNullException("Either QuavivioSurveyContext or UserPollState is null. A survey can NOT be resumed without these 2 items being pre-set");
            }
            //If survey does NOT have responses, meaning that the survey was never started, then just call StartSurveyProcess.
            if (surveyContext.UserPollState.Responses == null || surveyContext.UserPollState.Responses.Count == 0)
            {
                StartSurveyProcess(surveyContext, surveyContext?.UserPollState?.UserId, surveyContext?.UserPollState?.UserExistingDemographics);
                return;
            }

            // Recording restarts only when the first "StartRecording" response's answer has
            // "continue" as its second '|' part, ignoring case. For example "yes|Continue"
            // restarts it, while "yes" or "yes|stop" does not.
            var userRespones = surveyContext.UserPollState.Responses.FirstOrDefault(resp => "StartRecording".Equals(resp.QuestionType, StringComparison.InvariantCultureIgnoreCase));
            if (userRespones?.AnswerText != null)
            {
                var answerParts = userRespones.AnswerText.Split('|');
                if (answerParts.Count() >= 2 && "continue".Equals(answerParts[1], StringComparison.InvariantCultureIgnoreCase))
                {
                    StartRecording();
                }
            }


            var outMsg = _surveyProcessor.ResumeSurvey(surveyContext);
            QueueSendUserReponses(surveyContext);
            QueueSendUserPollState(surveyContext);

            // When the processor returns no message, an error is shown and closing it goes to
            // tasks.
            if (outMsg == null)
            {
                Log.Warning($"SurveyProcessor. ResumeSurvey returned a null {nameof(OutboundQuaviVioMessage)}");
                Alerts.ShowUnexpectedError(PageBase, onClosedAction: () => GoToTasks());
                return;
            }

            LoadNextQuestion(outMsg);
        }

        /// <summary>
        /// A null message shows an error and leaves the current question unchanged. Otherwise extra
        /// data is built from the current response: a non-empty answer as PresetAnswer, and matches
        /// when there are any. Quality checks may start, the message becomes current, the question
        /// is logged, and a LoadQuestion message is sent to display it.
        /// </summary>
        private void LoadNextQuestion(OutboundQuaviVioMessage outMsg)
        {
            if (outMsg == null)
            {
                Alerts.ShowNoActionErrorDialog(
                    PageBase,
                    QuickTranslate.DialogError,
                    Translate.GetTranslation("survey.error_can_not_load_poll", "Could not load the selected poll, please try again later.")
                );
                return;
            }

            var currentUserResponse = SurveyContext.UserPollState.CurrentUserResponse;

            Log.Info($"QuestInfo - {outMsg.PollQuestionInstanceId}: {outMsg.QuestionName}({outMsg.QuestionType})");
            Log.Info($"QuestInfo - currentUserResponse: {currentUserResponse?.Language}-{currentUserResponse?.QuestionName}");
            Log.Info($"QuestInfo - outMsg: {outMsg.Culture} {outMsg?.QuestionName}");

            var extraData = new Dictionary<string, object>();

            if (!string.IsNullOrEmpty(currentUserResponse?.AnswerText))
            {
                var presetAnswer = currentUserResponse.AnswerText;
                if (!string.IsNullOrEmpty(presetAnswer))
                {
                    Log.Info($"QuestInfo - PresetAnswer '{presetAnswer}'");
                    extraData.Add("PresetAnswer", presetAnswer);
                }
            }

            if (currentUserResponse?.Matches?.Count > 0)
            {
                extraData.Add("Matches", currentUserResponse.Matches);
            }

            // Quality checks run off the UI thread and do not hold up loading. A failed check only
            // shows a warning, after a 500 ms delay.
            if (_surveyQualityCheckService.ShouldRunQualityChecks(SurveyContext, outMsg))
            {
                ThreadHelper.RunOffUiThread(async () =>
                {
                    var qualityState = await _surveyQualityCheckService.CreateSurveyQualityCheckState(SurveyContext, outMsg);
                    if (qualityState?.QualityCheckFailed ?? false)
                    {
                        await Task.Delay(500); //need to wait a bit before popup otherwise the UI may not be ready and not display
                        ThreadHelper.RunOnUiThread(() =>
                        {
                            Alerts.ShowConfirmWarnDialog(PageBase, qualityState.WarningTitle, qualityState.WarningMessage, QuickTranslate.DialogAcknowledge);
                        });
                    }
                });
            }

            // The message is stored before it is sent, so NextQuestion can reload the same
            // question from _currentOutboundMessage.
            _currentOutboundMessage = outMsg;

            _surveyEventLogger.LoadQuestion(SurveyContext, outMsg);
            _msgService.Send(new CatiSurveyMessage(CatiSurveyAction.LoadQuestion, outMsg, extraData));
        }

        /// <summary>
        /// Attachments are queued first, then the responses and the poll state.
        /// </summary>
        private async Task SyncQuestionDataAsync(QuavivioSurveyContext surveyContext, ContextUserResponse userResponse, string answer)
        {
            await QueueSendAttachments(surveyContext, userResponse, answer);
            QueueSendUserReponses(surveyContext);
            QueueSendUserPollState(surveyContext);
        }

        /// <summary>
        /// Only MediaCollection and VideoCollection questions with a non-empty answer queue an
        /// upload, as image/jpeg or video/mp4. The answer is treated as a full file path. Other
        /// question types queue nothing.
        /// </summary>
        private async Task QueueSendAttachments(QuavivioSurveyContext surveyContext, ContextUserResponse question, string answer)
        {
            if ("MediaCollection".Equals(question.QuestionType) && !string.IsNullOrEmpty(answer))
            {
                var (path, filename) = answer.SplitPathAndFile();
                await _surveySyncController.QueueMediaUpdate(path, filename, "image/jpeg", surveyContext, question.Id);
            }
            else if ("VideoCollection".Equals(question.QuestionType) && !string.IsNullOrEmpty(answer))
            {
                var (path, filename) = answer.SplitPathAndFile();
                await _surveySyncController.QueueMediaUpdate(path, filename, "video/mp4", surveyContext, question.Id);
            }
        }

        /// <summary>
        /// Queues each response changed since the last sync time, or all of them when there was no
        /// sync yet, then saves a new sync time.
        /// </summary>
        private void QueueSendUserReponses(QuavivioSurveyContext surveyContext)
        {
            var lastSent = _surveyProcessor.GetLastSync(SurveyContext);
            IList<ContextUserResponse> responses = null;
            
            if (lastSent.HasValue)
            {
                // The stored sync time is converted to UTC before it is used as the filter.
                responses = _surveyProcessor.GetUserResponses(surveyContext, lastSent.Value.ToUniversalTime());
            }
            else
            {
                responses = _surveyProcessor.GetUserResponses(surveyContext);
            }

            // The new sync time is taken after the fetch and saved even when no responses come
            // back.
            var nextLastDateSent = DateTime.UtcNow;
            if (responses != null)
            {
                Log.Info($"Adding responses for {responses.Count} items");
                foreach (var resp in responses)
                {
                    _surveySyncController.QueueUpdate(resp);
                }
            }

            _surveyProcessor.SetLastSync(SurveyContext, nextLastDateSent);
        }
    }
}
