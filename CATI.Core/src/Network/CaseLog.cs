/*
 * Defines the flat case log record used both for server case logs and for ones built on the
 * device, plus extension factories that map four local survey sources onto it. Each CreateCaseLog
 * overload copies ids, state and task type, turns a poll status into a SyncStatus string through
 * the shared private mapper, and stores the caller's pending transfer count. A missing creation
 * date becomes DateTime.MinValue, and CallDate is the creation time converted to local time.
 * IsCapi and IsCati classify a record by its exact TaskType text.
 */
using GarmeRia.Core;
using GarmeRia.Quavivio.GpProcessor.Common.Client;
using GarmeRia.Package.Survey.Models;
using System;

namespace CATI.Core.Network
{

    public class CaseLog
    {

        public const string DATE_TIME_FORMAT = "yyyy-MM-ddTHH:mm:ss.ff";

        /// <summary>
        /// String values for SyncStatus; PollStatusToSyncStatus picks among Unknown, New,
        /// InProgress, Unsynced and Processing.
        /// </summary>
        public const string LOCAL_SYNC_STATUS_UNKNOWN = "Unknown";
        public const string LOCAL_SYNC_STATUS_NEW = "New";
        public const string LOCAL_SYNC_STATUS_IN_PROGRESS = "InProgress";
        public const string LOCAL_SYNC_STATUS_UNSYNCED = "Unsynced";
        public const string LOCAL_SYNC_STATUS_PROCESSING = "Processing";
        public const string LOCAL_SYNC_STATUS_NEEDS_SYNC = "NeedsSync";
        public const string LOCAL_SYNC_STATUS_NOT_SYNCED = "NotSynced";

        public string PollId { get; set; }

        public string PublicName { get; set; }

        public string UserPollStateId { get; set; }

        public DateTime CreatedDateTime { get; set; }

        /// <summary>
        /// Local-time form of the creation time, or DateTime.MinValue when the source has no date.
        /// </summary>
        public DateTime CallDate { get; set; }

        public string PollState { get; set; }

        public string SyncStatus { get; set; }

        public string TaskType { get; set; }

        public int PendingTransferCount { get; set; }

        public int LOISeconds { get; set; }

        /// <summary>
        /// Text flag, not bool: the survey context factory sets "True" when the state is offline
        /// and otherwise leaves it null.
        /// </summary>
        public string IsOffline { get; set; }

        public string RejectedReason { get; set; }

        public string CallIds { get; set; }

        public string MobileNumber { get; set; }

        public double AverageScore { get; set; }

        public int DataEntryCoding { get; set; }

        public int ResponseProbing { get; set; }

        public int ReadingQuestions { get; set; }

        public int VoiceManner { get; set; }

        public int SurveyConcepts { get; set; }

        public int LanguageCapabilities { get; set; }

        public string Notes { get; set; }

        /// <summary>
        /// True only for records built from a QuavivioSurveyContext.
        /// </summary>
        public bool IsLocal { get; set; }
    }

    public static class CaseLogExtensions
    {
        public static CaseLog CreateCaseLog(this PollProgress pp, int pendingTransferCount)
        {
            // PublicName stays null because PollProgress carries no title, and the status comes
            // from the progress record itself rather than a parameter.
            return new CaseLog
            {
                PollId = pp.PollId.ToString(),
                PublicName = null,
                UserPollStateId = pp.UserPollStateId,
                CreatedDateTime = pp.UpdatedUtc,
                CallDate = pp.UpdatedUtc.ToLocalTime(),
                PollState = pp.SurveyState,
                SyncStatus = pp.PollStatus.PollStatusToSyncStatus(),
                TaskType = pp.TaskType,
                PendingTransferCount = pendingTransferCount,
            };
        }

        public static CaseLog CreateCaseLog(this QuavivioSurveyContext surveyContext, PollStatus pollStatus, int pendingTransferCount)
        {
            // A null CreatedDate gives DateTime.MinValue for both dates, and TaskType falls back
            // from the user poll state to the poll when the former is null.
            var caseLog = new CaseLog()
            {
                PollId = surveyContext.Poll.Id.ToString(),
                PublicName = surveyContext.Poll.PublicName,
                UserPollStateId = surveyContext.UserPollState.Id,
                CreatedDateTime = surveyContext.UserPollState.CreatedDate ?? DateTime.MinValue,
                CallDate = surveyContext.UserPollState.CreatedDate?.ToLocalTime() ?? DateTime.MinValue,
                PollState = surveyContext.UserPollState.State,
                SyncStatus = pollStatus.PollStatusToSyncStatus(),
                TaskType = surveyContext?.UserPollState?.TaskType ?? surveyContext?.Poll?.TaskType,
                PendingTransferCount = pendingTransferCount,
                IsLocal = true
            };

            // GetValueOrDefault reads a missing IsOffline as false, so IsOffline stays null unless
            // the state is marked offline.
            if (surveyContext.UserPollState.IsOffline.GetValueOrDefault())
            {
                caseLog.IsOffline = "True";
            }

            return caseLog;
        }

        public static CaseLog CreateCaseLog(this ContextUserPollState cups, QuavivioSurveyContext surveyContext, PollStatus pollStatus, int pendingTransferCount)
        {
            // Ids, dates and state come from the ContextUserPollState, and only PublicName is read
            // from surveyContext; IsLocal keeps its default of false.
            return new CaseLog()
            {
                PollId = cups.PollId,
                PublicName = surveyContext.Poll.PublicName,
                UserPollStateId = cups.Id,
                CreatedDateTime = cups.CreatedDate ?? DateTime.MinValue,
                CallDate = cups.CreatedDate?.ToLocalTime() ?? DateTime.MinValue,
                PollState = cups.State,
                SyncStatus = pollStatus.PollStatusToSyncStatus(),
                TaskType = cups.TaskType,
                PendingTransferCount = pendingTransferCount,
            };
        }

        public static CaseLog CreateCaseLog(this PollUserPoll pollUserPoll, PollStatus pollStatus, int pendingTransferCount)
        {
            // Here CreatedDateTime is also converted to local time, unlike the other overloads, so
            // it equals CallDate.
            return new CaseLog
            {
                PollId = pollUserPoll.PollId.ToString(),
                PublicName = pollUserPoll.PollTitle,
                UserPollStateId = pollUserPoll.Id,
                CreatedDateTime = pollUserPoll.CreatedDate?.ToLocalTime() ?? DateTime.MinValue,
                CallDate = pollUserPoll.CreatedDate?.ToLocalTime() ?? DateTime.MinValue,
                PollState = pollUserPoll.PollState,
                SyncStatus = pollStatus.PollStatusToSyncStatus(),
                TaskType = pollUserPoll.TaskType,
                PendingTransferCount = pendingTransferCount,
            };
        }

        /// <summary>
        /// Maps New to New, InProgress to InProgress, Completed or NotSynced to Unsynced, Syncing
        /// or Processing to Processing, and any other status to Unknown. The New test stands
        /// outside the else-if chain, but no later branch matches New, so the New value holds.
        /// </summary>
        private static string PollStatusToSyncStatus(this PollStatus pollStatus)
        {
            string localSyncStatus = CaseLog.LOCAL_SYNC_STATUS_UNKNOWN;
            if (pollStatus == PollStatus.New)
            {
                localSyncStatus = CaseLog.LOCAL_SYNC_STATUS_NEW;
            }

            if (pollStatus == PollStatus.InProgress)
            {
                localSyncStatus = CaseLog.LOCAL_SYNC_STATUS_IN_PROGRESS;
            }
            else if (pollStatus == PollStatus.Completed || pollStatus == PollStatus.NotSynced)
            {
                localSyncStatus = CaseLog.LOCAL_SYNC_STATUS_UNSYNCED;
            }
            else if (pollStatus == PollStatus.Syncing || pollStatus == PollStatus.Processing)
            {
                localSyncStatus = CaseLog.LOCAL_SYNC_STATUS_PROCESSING;
            }

            return localSyncStatus;
        }

        public static bool IsCapi(this CaseLog caseLog)
        {
            const string TASK_TYPE_CAPI = "CAPI";
            // A null record or TaskType gives false, and string.Equals is ordinal and
            // case-sensitive, so "capi" does not match.
            return caseLog?.TaskType?.Equals(TASK_TYPE_CAPI) ?? false;
        }

        public static bool IsCati(this CaseLog caseLog)
        {
            const string TASK_TYPE_CATI = "CATI";
            // Same rules as IsCapi, matching "CATI" exactly.
            return caseLog?.TaskType?.Equals(TASK_TYPE_CATI) ?? false;
        }

    }
}
