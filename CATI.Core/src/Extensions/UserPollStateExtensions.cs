/*
 * Stores callback flags in a poll state's ClientData. The new-respondent flag is always written.
 * The resume state is written only when one is given, so any earlier value is otherwise kept.
 */
using CATI.Core.Models;
using CATI.Core.Storage;
using GarmeRia.Quavivio.GpProcessor.Common.Client;

namespace CATI.Core.Extensions
{
    public static class UserPollStateExtensions
    {
        public static void UpdateCallBackData(this ContextUserPollState userPollState, bool newRespondent, ReConnectRecord record, CallBackResumeState? restartReason)
        {
            userPollState.ClientData[InterviewerAppClientDataKeys.NewRespondent] = newRespondent;
            if (restartReason != null)
            {
                userPollState.ClientData[InterviewerAppClientDataKeys.CallBackResumeState] = restartReason;
            }
        }
    }
}
