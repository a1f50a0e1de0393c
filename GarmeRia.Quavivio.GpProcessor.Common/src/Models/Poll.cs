using System;
using System.Collections.Generic;
using GarmeRia.Quavivio.GpProcessor.Common.Client;

namespace GarmeRia.Quavivio.GpProcessor.Common.Models
{
    /// <summary>
    /// The poll as the survey context carries it: identity, task type and default language.
    /// </summary>
    public class Poll
    {
        /// <summary>
        /// The poll id.
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// The poll version.
        /// </summary>
        public long Version { get; set; }

        /// <summary>
        /// The version of the question set.
        /// </summary>
        public long QuestionsVersion { get; set; }

        /// <summary>
        /// The name shown to interviewers.
        /// </summary>
        public string PublicName { get; set; }

        /// <summary>
        /// "CATI" or "CAPI".
        /// </summary>
        public string TaskType { get; set; }

        /// <summary>
        /// The language used when the user's language has no version of a question.
        /// </summary>
        public string DefaultLanguage { get; set; }

        /// <summary>
        /// When the poll closes.
        /// </summary>
        public DateTime? ExpireDate { get; set; }

        /// <summary>
        /// Free settings of the poll, e.g. "AllowManualInput", "EnableOfflineTracking", "TopupText", "Channel".
        /// </summary>
        public Dictionary<string, string> PollMetadata { get; set; }

        /// <summary>
        /// How call-backs of the poll work; null when it has none.
        /// </summary>
        public CallBackSettings CallBackSettings { get; set; }

        /// <summary>
        /// What the end of the poll shows; null when the poll keeps the default.
        /// </summary>
        public EndOfPollSettings EndOfPollSettings { get; set; }
    }
}
