using System;
using System.Collections.Generic;

namespace GarmeRia.Quavivio.GpProcessor.Common.Client
{
    /// <summary>
    /// What the processor sends to the interview page: the question to show next.
    /// </summary>
    public class OutboundQuaviVioMessage
    {
        /// <summary>
        /// The question shown; 0 at the end of the survey.
        /// </summary>
        public long PollQuestionInstanceId { get; set; }

        /// <summary>
        /// The question's name.
        /// </summary>
        public string QuestionName { get; set; }

        /// <summary>
        /// The question's type.
        /// </summary>
        public string QuestionType { get; set; }

        /// <summary>
        /// One of the ResponseType values.
        /// </summary>
        public string ResponseType { get; set; }

        /// <summary>
        /// The form the view shows the question in.
        /// </summary>
        public string FormType { get; set; }

        /// <summary>
        /// The language of the text and options.
        /// </summary>
        public string Culture { get; set; }

        /// <summary>
        /// The text and metadata.
        /// </summary>
        public OutboundMessageContent Message { get; set; } = new OutboundMessageContent();

        /// <summary>
        /// The options of the question in Culture.
        /// </summary>
        public List<Answer> Answers { get; set; } = new List<Answer>();

        /// <summary>
        /// Completion from 0 to 100.
        /// </summary>
        public double Progress { get; set; }

        /// <summary>
        /// For a call-back: the day the respondent asked for.
        /// </summary>
        public DateTime PreferredCallday { get; set; }

        /// <summary>
        /// For a call-back: the hour the respondent asked for.
        /// </summary>
        public int? ResponseTime { get; set; }
    }
}
