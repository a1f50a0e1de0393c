using System.Collections.Generic;

namespace GarmeRia.Quavivio.GpProcessor.Common.Models
{
    /// <summary>
    /// One question of the survey, with its text and options per language and its skip rules.
    /// </summary>
    public class QuestionModel
    {
        /// <summary>
        /// The question id.
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// The id of this question within the poll; answers refer to it.
        /// </summary>
        public long PollQuestionInstanceId { get; set; }

        /// <summary>
        /// The question's name, used by tags (#Name#) and path expressions.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The kind of question, e.g. "SingleChoice", "OpenEnded", "QuestionText", "Maxdiff".
        /// </summary>
        public string QuestionType { get; set; }

        /// <summary>
        /// The position of the question in the survey.
        /// </summary>
        public int Order { get; set; }

        /// <summary>
        /// True when the question repeats by the loop actions of its language question.
        /// </summary>
        public bool IsLoopMerge { get; set; }

        /// <summary>
        /// The group the question belongs to.
        /// </summary>
        public QuestionGroupModel QuestionGroup { get; set; }

        /// <summary>
        /// The question's text and options, one per language.
        /// </summary>
        public List<LanguageQuestionModel> LanguageQuestions { get; set; } = new List<LanguageQuestionModel>();

        /// <summary>
        /// Checked in order after the question is answered; the first that holds chooses the next question.
        /// </summary>
        public List<SkipRule> SkipRules { get; set; } = new List<SkipRule>();
    }
}
