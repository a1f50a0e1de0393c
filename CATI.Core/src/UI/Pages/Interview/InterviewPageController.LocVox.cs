using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CATI.Core.Messages;
using CATI.Core.UI.Components;
using CATI.Core.UI.Pages.Shared;
using GarmeRia.Device.Extensions;
using GarmeRia.Package.Survey.Network;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Translator;
using GarmeRia.UI.PagesWithSubviews.Pages;

namespace CATI.Core.UI.Pages.Interview
{
    public partial class InterviewPageController
    {
        /// <summary>
        /// How long the app waits for LocVox.
        /// </summary>
        private static readonly TimeSpan LocVoxWaitTime = TimeSpan.FromSeconds(60);

        /// <summary>
        /// Waits on this thread, at most LocVoxWaitTime, for LocVox's message for the poll; the timer
        /// runs while waiting. Null when none came.
        /// </summary>
        private ILocVoxMessage AwaitLocVoxMessage(long? pollId, Stopwatch timer)
        {
            ILocVoxMessage received = null;
            var owner = new object();
            using (var arrived = new ManualResetEventSlim())
            {
                _msgService.Subscribe<LocVoxMessage>(owner, (msgService, msg) =>
                {
                    if (msg.PollId == pollId)
                    {
                        received = msg;
                        arrived.Set();
                    }
                });
                timer.Start();
                arrived.Wait(LocVoxWaitTime);
                timer.Stop();
                _msgService.Unsubscribe<LocVoxMessage>(owner);
            }
            return received;
        }

        /// <summary>
        /// LocVox did not answer: the waiting dialog gives way to the error.
        /// </summary>
        private void LocVoxConnectionTimeout()
        {
            ThreadHelper.RunOnUiThread(() =>
            {
                IsBusy = false;
                AlertExtensions.HideAlert(PageBase);
                Alerts.ShowConfirmErrorDialog(PageBase, QuickTranslate.DialogError,
                    Translate.GetTranslation("locvox.connection_timeout", "LocVox did not answer in time, please try again"),
                    QuickTranslate.DialogOk);
            });
        }

        /// <summary>
        /// Shows the address LocVox found (or why there is none) outside the question flow; the
        /// address is kept on the survey and the data model.
        /// </summary>
        private void GoToNearestAddressPage(LocVoxAddressResult found, CallBackDataModel dataModel, string errorMessage)
        {
            IsBusy = false;
            if (errorMessage != null)
            {
                Alerts.ShowConfirmErrorDialog(PageBase, QuickTranslate.DialogError, errorMessage, QuickTranslate.DialogClose,
                    () => ClosePopupFlow(dataModel.FromActionButton));
                return;
            }
            SurveyContext.MobileAddressInfo = found.MobileAddressInfo;
            dataModel.Address = found.MobileAddressInfo.Address;
            Alerts.ShowConfirmInfoDialog(PageBase, Translate.GetTranslation("locvox.nearest_address", "Nearest address"),
                dataModel.Address, QuickTranslate.DialogOk, () => ClosePopupFlow(dataModel.FromActionButton));
        }

        /// <summary>
        /// Shows the address LocVox found in the question flow: confirming runs onConfirmed,
        /// declining goes on with the survey through nextQuestion.
        /// </summary>
        private void AddNearestAddress(LocVoxAddressResult found, Action nextQuestion, Action onConfirmed, bool showCompleted = false)
        {
            IsBusy = false;
            Alerts.ShowAcceptDenyInfoDialog(PageBase, Translate.GetTranslation("locvox.nearest_address", "Nearest address"),
                found.MobileAddressInfo?.Address ?? found.ErrorMessage,
                showCompleted ? Translate.GetTranslation("survey.complete", "Complete") : Translate.GetTranslation("common.continue", "Continue"),
                QuickTranslate.DialogClose, onConfirmed, nextQuestion);
        }

        /// <summary>
        /// Goes on with the survey at the question it stood on.
        /// </summary>
        private void NextQuestion()
        {
            AlertExtensions.HideAlert(PageBase);
            LoadNextQuestion(_currentOutboundMessage);
        }

        /// <summary>
        /// Adds the texts of the interview's events to the note of the current answer.
        /// </summary>
        private void AppendEventsToNote()
        {
            var response = SurveyContext.UserPollState.CurrentUserResponse;
            var texts = new[] { response.Notes }.Concat(_surveyEventLogger.GetEventTexts()).Where(t => !string.IsNullOrEmpty(t));
            response.Notes = string.Join(Environment.NewLine, texts);
        }

        /// <summary>
        /// Ends the survey on its completed answer: saves it, sends it and goes back to the survey
        /// home.
        /// </summary>
        private void StopSurvey()
        {
            var saveContext = SurveyContext;
            saveContext.UserPollState.Responses.Add(saveContext.UserPollState.CurrentUserResponse);
            saveContext.AddPhoneStatuses(PhoneCallStatus);
            StopRecording();
            Task.Run(async () =>
            {
                await UpdateSampleStateAsync(SampleStatus.CallCompleted, saveContext);
                await _surveyProcessor.SaveSurveyStateAsync(saveContext);
                await _surveySyncController.TransferDataAsync(saveContext.UserPollState.Id);
            });
            GotoSurveyHome();
        }
    }
}
