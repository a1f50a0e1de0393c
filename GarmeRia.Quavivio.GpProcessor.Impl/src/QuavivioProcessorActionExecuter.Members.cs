using GarmeRia.Quavivio.GpProcessor.Common.Client;
using GarmeRia.Quavivio.GpProcessor.Common.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GarmeRia.Quavivio.GpProcessor.Impl
{
    /// <summary>
    /// The members the executer's text and progress rules call on (its state name, logger,
    /// demographics and loop fields), and the outbound message built from them.
    /// </summary>
    public partial class QuavivioProcessorActionExecuter
    {
        /// <summary>
        /// The state of a response that holds an answer.
        /// </summary>
        public const string Answered_State = "Answered";

        /// <summary>
        /// Where the executer logs.
        /// </summary>
        public ProcessorLogger Logger { get; set; } = new ProcessorLogger();

        /// <summary>
        /// The message that shows question in the user's language with the progress so far. For a
        /// null question it is the end of the survey: ResponseType ThankYouMsg and progress 100.
        /// </summary>
        public OutboundQuaviVioMessage BuildMessage(QuavivioSurveyContext context, QuestionModel question)
        {
            if (question == null)
            {
                return new OutboundQuaviVioMessage { ResponseType = ResponseType.ThankYouMsg, Culture = context.UserPollState.Language, Progress = 100 };
            }

            var languageQuestion = GetLanguageQuestion(context, question);
            var message = new OutboundQuaviVioMessage
            {
                PollQuestionInstanceId = question.PollQuestionInstanceId,
                QuestionName = question.Name,
                QuestionType = question.QuestionType,
                FormType = question.QuestionType,
                ResponseType = question.QuestionType == ResponseType.QuestionText ? ResponseType.QuestionText : ResponseType.Question,
                Culture = languageQuestion?.Language,
                Answers = languageQuestion?.Answers ?? new List<Answer>(),
            };
            message.Message.Text = UpdateText(context, languageQuestion?.Text);
            message.Progress = GetProgress(context, message);
            return message;
        }

        /// <summary>
        /// The demographics known before the interview, overwritten by those gathered in it.
        /// </summary>
        public Dictionary<string, string> GetAllUserDemographics(Dictionary<string, string> existing, Dictionary<string, string> gathered)
        {
            var all = new Dictionary<string, string>(existing ?? new Dictionary<string, string>(), StringComparer.OrdinalIgnoreCase);
            foreach (var pair in gathered ?? new Dictionary<string, string>())
            {
                all[pair.Key] = pair.Value;
            }
            return all;
        }

        /// <summary>
        /// text with each #name# of a demographic replaced by its value.
        /// </summary>
        public string BuildDemographicQuestionText(string text, Dictionary<string, string> demographics)
        {
            foreach (var pair in demographics)
            {
                text = text.Replace("#" + pair.Key + "#", pair.Value ?? "", StringComparison.OrdinalIgnoreCase);
            }
            return text;
        }

        /// <summary>
        /// The loop fields an option gives: the categories chosen in the standing answers to its
        /// question. Empty when that question has no answer.
        /// </summary>
        public IEnumerable<string> GetFieldsFromLoopActionOption(QuavivioSurveyContext context, LoopActionOption option)
        {
            return context.UserPollState.ActiveResponses
                .Where(r => r.State == Answered_State && r.QuestionName != null && r.QuestionName == option.QuestionName)
                .SelectMany(r => r.Matches ?? new List<ResponseMatch>())
                .Select(m => m.Category)
                .Distinct();
        }
    }
}
