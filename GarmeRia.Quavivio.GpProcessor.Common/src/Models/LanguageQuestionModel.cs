using System.Collections.Generic;
using GarmeRia.Quavivio.GpProcessor.Common.Client;

namespace GarmeRia.Quavivio.GpProcessor.Common.Models
{
    /// <summary>
    /// A question in one language: its text, its options and its actions.
    /// </summary>
    public class LanguageQuestionModel
    {
        /// <summary>
        /// The language (culture) of this version, e.g. "en".
        /// </summary>
        public string Language { get; set; }

        /// <summary>
        /// The question text; may hold #tags# and {fields}.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// The options the respondent can choose.
        /// </summary>
        public List<Answer> Answers { get; set; } = new List<Answer>();

        /// <summary>
        /// The loops of the question.
        /// </summary>
        public List<LoopAction> LoopActions { get; set; } = new List<LoopAction>();

        /// <summary>
        /// The settings of a Maxdiff question.
        /// </summary>
        public List<MaxdiffAction> MaxdiffActions { get; set; }

        /// <summary>
        /// The settings of a Conjoint question.
        /// </summary>
        public List<ConjointAction> ConjointActions { get; set; }
    }
}
