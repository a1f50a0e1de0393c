/*
 * Records one user's copy of a poll, built either empty or from a Poll. It also holds string
 * constants for state names and a sample-exchange label. The Poll constructor fills only
 * poll-level fields, so the user, language, state, amount and top-up fields are left for the
 * caller or a deserializer.
 */
using System;

namespace GarmeRia.Package.Survey.Models
{
    public class PollUserPoll
    {
        /// <summary>
        /// Each state value is a single PascalCase word without spaces, so matching it with
        /// ordinary string comparison is exact and case-sensitive.
        /// </summary>
        public const string STATE_RUNNING = "Running";
        public const string STATE_COMPLETED = "Completed";

        public const string STATE_PARTIAL = "PartialComplete";

        public const string STATE_NO_CONTACT_REVISIT = "NoContactRevisit";
        public const string STATE_NO_CONTACT_END = "NoContactEnded";

        public const string STATE_INELIGIBLE = "Ineligible";
        public const string STATE_INELIGIBLE_TOPUP = "IneligibleTopUp";

        public const string STATE_UNMATCHED_REJECTED = "UnmatchedRejected";

        public const string STATE_REFUSAL = "Refusal";

        public const string STATE_CALLBACK = "CallBack";

        public const string STATE_NONWORKINGNUMBER = "NonWorkingNumber";

        public const string STATE_CALL_DROPPED = "CallDropped";

        public const string STATE_NO_ANSWER = "NoAnswer";

        public const string STATE_DECLINED = "Declined";

        public const string STATE_QUOTAREACHED = "QuotaReached";

        public const string STATE_EXPIRED = "Expired";

        public const string STATE_MINEXCEEDREJECTED = "MinExceedRejected";

        public const string STATE_REJECTED = "Rejected";

        public const string STATE_LANGUAGE_PROBLEM = "LanguageProblem";

        public const string STATE_REFUSED_HOUSEHOLDS = "RefusedHouseholds";

        public const string STATE_REFUSED_TO_TAKE_PART = "RefusedToTakePart";

        public const string STATE_REFUSAL_PROXY_RESPONDENT_SELECTION = "RefusalProxyRespondentSelection";

        public const string STATE_REFUSAL_PROXY = "RefusalProxy";

        public const string STATE_REFUSAL_INTERVIEW = "RefusalInterview";

        public const string STATE_CONSENT_REFUSED = "ConsentRefused";

        public const string STATE_OTHER_NONRESPONSE = "OtherNonResponse";

        public const string STATE_LOST_INTERVIEW = "LostInterview";

        public const string STATE_FULL_INTERVIEW_DELETED = "FullInterviewDeleted";

        public const string STATE_PARTIAL_INTERVIEW_DELETED = "PartialInterviewDeleted";

        public const string STATE_FULL_INTERVIEW_QUALITY = "FullInterviewQuality";

        public const string STATE_PARTIAL_INTERVIEW_QUALITY = "PartialInterviewQuality";

        public const string STATE_FAILED_QUALITY_CONTROL = "FailedQualityControl";

        public const string STATE_ADDRESS_DELETED_QUALITY_CONTROL = "AddressDeletedQualityControl";

        public const string STATE_OTHER_UNKNOWN_ELIGIBILITY = "OtherUnknownEligibility";

        public const string STATE_UNKNOWN_ELIGIBILITY = "UnknownEligibility";

        public const string STATE_SUSPENDED_INTERVIEW = "SuspendedInterview";

        public const string STATE_APPOINTMENT_MADE = "AppointmentMade";

        public const string STATE_OTHER_SPECIFY = "OtherSpecify";
        /// <summary>
        /// Unlike the state constants, this value contains a space.
        /// </summary>
        public const string SAMPLE_EXCHANGE = "Sample Exchange";


        /// <summary>
        /// Leaves every property null or zero, ready for deserialization or manual filling.
        /// </summary>
        public PollUserPoll()
        {
        }

        /// <summary>
        /// Maps Poll.Title to ClientTitle and ExpireDate to ExpireTime, while Id, PollTitle and all
        /// user-level fields stay unset. A null poll throws NullReferenceException on the first
        /// property read.
        /// </summary>
        public PollUserPoll(Poll poll)
        {
            PollId = poll.PollId;
            PollVersion = poll.PollVersion;
            QuestionsVersion = poll.QuestionsVersion;
            ClientTitle = poll.Title;
            TaskType = poll.TaskType;
            ExpireTime = poll.ExpireDate;
        }

        /// <summary>
        /// A string key, separate from the numeric PollId.
        /// </summary>
        public string Id { get; set; }
        public long PollId { get; set; }
        public int PollVersion { get; set; }
        public long QuestionsVersion { get; set; }
        public string ClientTitle { get; set; }
        public string TaskType { get; set; }
        public DateTime? ExpireTime { get; set; }
        public string PollTitle { get; set; }
        public DateTime? CreatedDate { get; set; }
        public long UserId { get; set; }
        public long DynamicRecipientListId { get; set; }
        public string Language { get; set; }
        public string UserGuid { get; set; }
        /// <summary>
        /// A free string that nothing here checks against the STATE_ constants.
        /// </summary>
        public string PollState { get; set; }
        public int QuestionCount { get; set; }
        public double Amount { get; set; }
        public string Currency { get; set; }
        public int AppInstallQuestions { get; set; }

        public string TopUpText { get; set; }
        public string TopupState { get; set; }
        public string ProjectCategory { get; set; }
    }
}
