using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GarmeRia.Quavivio.GpProcessor.Common.Client
{
    /// <summary>
    /// One answer (or the open, not yet answered question) of a user poll state.
    /// </summary>
    public class ContextUserResponse
    {
        /// <summary>
        /// The response id.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// The document id; the same value as Id.
        /// </summary>
        public string _id { get; set; }

        /// <summary>
        /// The question answered.
        /// </summary>
        public long PollQuestionInstanceId { get; set; }

        /// <summary>
        /// The question's name.
        /// </summary>
        public string QuestionName { get; set; }

        /// <summary>
        /// The question's text as shown.
        /// </summary>
        public string QuestionText { get; set; }

        /// <summary>
        /// The question's type.
        /// </summary>
        public string QuestionType { get; set; }

        /// <summary>
        /// The answer as given.
        /// </summary>
        public string AnswerText { get; set; }

        /// <summary>
        /// The loop pass the answer belongs to.
        /// </summary>
        public string LoopId { get; set; }

        /// <summary>
        /// The language the question was asked in.
        /// </summary>
        public string Language { get; set; }

        /// <summary>
        /// "Open", "Answered", "Unmatched" or "Removed" (taken back with previous).
        /// </summary>
        public string State { get; set; }

        /// <summary>
        /// The interviewer's notes on the answer.
        /// </summary>
        public string Notes { get; set; }

        /// <summary>
        /// The demographic field the answer fills, if any.
        /// </summary>
        public string DemographicField { get; set; }

        /// <summary>
        /// True when the question is one of the demographic questions a callback asks again to
        /// confirm it reaches the same respondent.
        /// </summary>
        public bool IsCallBackDemographic { get; set; }

        /// <summary>
        /// The options the answer matched.
        /// </summary>
        public List<ResponseMatch> Matches { get; set; } = new List<ResponseMatch>();

        /// <summary>
        /// True once the question is answered.
        /// </summary>
        [JsonIgnore]
        public bool IsCompleted => State == "Answered";

        /// <summary>
        /// Marks the response as answered, the survey ending on it.
        /// </summary>
        public void SetSurveyCompleted()
        {
            State = "Answered";
        }

        /// <summary>
        /// The question's text as shown (QuestionText).
        /// </summary>
        [JsonIgnore]
        public string QuestionContent => QuestionText;

        /// <summary>
        /// When the question was asked.
        /// </summary>
        public DateTime CreatedDate { get; set; }

        /// <summary>
        /// When the response last changed.
        /// </summary>
        public DateTime UpdatedDate { get; set; }
    }
}
