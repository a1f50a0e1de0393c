using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace GarmeRia.Quavivio.GpProcessor.Common.Client
{
    /// <summary>
    /// One interview of a poll: the respondent's answers and where the interview stands.
    /// </summary>
    public class ContextUserPollState
    {
        /// <summary>
        /// The interview id.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// The poll id.
        /// </summary>
        public string PollId { get; set; }

        /// <summary>
        /// The poll version.
        /// </summary>
        public long PollVersion { get; set; }

        /// <summary>
        /// "CATI" or "CAPI".
        /// </summary>
        public string TaskType { get; set; }

        /// <summary>
        /// The respondent's guid.
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// The interviewer.
        /// </summary>
        public string EnumeratorId { get; set; }

        /// <summary>
        /// The respondent's number.
        /// </summary>
        public string MobileNumber { get; set; }

        /// <summary>
        /// The language the survey is asked in.
        /// </summary>
        public string Language { get; set; }

        /// <summary>
        /// "Running" while the interview goes on, then its outcome (e.g. "Completed", "CallBack").
        /// </summary>
        public string State { get; set; }

        /// <summary>
        /// When the interview started.
        /// </summary>
        public DateTime? CreatedDate { get; set; }

        /// <summary>
        /// When the interview closes, for a dynamic recipient list.
        /// </summary>
        public DateTime? ExpireDate { get; set; }

        /// <summary>
        /// The dynamic recipient list; 0 for none.
        /// </summary>
        public long DRLId { get; set; }

        /// <summary>
        /// True when the interview was taken offline.
        /// </summary>
        public bool? IsOffline { get; set; }

        /// <summary>
        /// When answers were last queued for upload.
        /// </summary>
        public DateTime? LastSync { get; set; }

        /// <summary>
        /// Free settings of the interview, e.g. "SampleItem".
        /// </summary>
        public Dictionary<string, string> Metadata { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Data the app keeps with the interview, e.g. "CallRecordData".
        /// </summary>
        public Dictionary<string, object> ClientData { get; set; } = new Dictionary<string, object>();

        /// <summary>
        /// What was known of the respondent before the interview.
        /// </summary>
        public Dictionary<string, string> UserExistingDemographics { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Demographics gathered during the interview.
        /// </summary>
        public Dictionary<string, string> UserPollStateDemographics { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Every answer given, in order, including those taken back.
        /// </summary>
        public List<ContextUserResponse> Responses { get; set; } = new List<ContextUserResponse>();

        /// <summary>
        /// The question now shown.
        /// </summary>
        public ContextUserResponse CurrentUserResponse { get; set; }

        /// <summary>
        /// The loop pass in progress, if any.
        /// </summary>
        public ContextQuestionLoop QuestionLoop { get; set; }

        /// <summary>
        /// Call-backs, appointments and revisits of this interview.
        /// </summary>
        public List<ReContact> ReContacts { get; set; }

        /// <summary>
        /// The answers that stand: those not taken back with previous.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<ContextUserResponse> ActiveResponses => Responses.Where(r => r.State != "Removed");

        /// <summary>
        /// The standing answers and then the shown question: the first not completed.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<ContextUserResponse> Answers => CurrentUserResponse == null || Responses.Contains(CurrentUserResponse) ? ActiveResponses : ActiveResponses.Append(CurrentUserResponse);
    }
}
