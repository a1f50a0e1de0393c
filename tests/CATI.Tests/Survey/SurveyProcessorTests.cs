/*
 * Runs the survey processor on an in-memory context, with no storage or network: the processor
 * gets only the action executer. Start deserializes a four-question poll, starts it in English
 * with the demographic Age=30 and returns the first outbound message. Each test then walks through
 * answers with ProcessSurveyAnswerAsync, passing the message last returned each time.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GarmeRia.Package.Survey.Models;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Quavivio.GpProcessor.Common.Client;
using GarmeRia.Quavivio.GpProcessor.Impl;
using Newtonsoft.Json;
using Xunit;

namespace CATI.Tests.Survey
{
    /// <summary>
    /// Every test calls Start, so each one gets its own processor and context and no answers carry
    /// over between tests.
    /// </summary>
    public class SurveyProcessorTests
    {
        // Q1 skips to Q3 when answered 2; Q3 ends the survey when answered "stop".
        private const string ContextJson = """
        {
          "Poll": { "Id": 7, "Version": 1, "TaskType": "CATI", "DefaultLanguage": "en" },
          "Questions": [
            { "PollQuestionInstanceId": 101, "Name": "Q1", "QuestionType": "SingleChoice", "Order": 1,
              "LanguageQuestions": [ { "Language": "en", "Text": "Pick", "Answers": [ { "Category": "1" }, { "Category": "2" } ] } ],
              "SkipRules": [ { "Condition": "Q1 = 2", "GoTo": "Q3" } ] },
            { "PollQuestionInstanceId": 102, "Name": "Q2", "QuestionType": "OpenEnded", "Order": 2,
              "LanguageQuestions": [ { "Language": "en", "Text": "You picked #Q1#" } ] },
            { "PollQuestionInstanceId": 103, "Name": "Q3", "QuestionType": "OpenEnded", "Order": 3,
              "LanguageQuestions": [ { "Language": "en", "Text": "Why" } ],
              "SkipRules": [ { "Condition": "Q3 = stop", "GoTo": "END" } ] },
            { "PollQuestionInstanceId": 104, "Name": "Q4", "QuestionType": "OpenEnded", "Order": 4,
              "LanguageQuestions": [ { "Language": "en", "Text": "Last" } ] }
          ]
        }
        """;

        private static (SurveyProcessor, QuavivioSurveyContext, OutboundQuaviVioMessage) Start()
        {
            var processor = new SurveyProcessor(new QuavivioProcessorActionExecuter());
            var context = JsonConvert.DeserializeObject<QuavivioSurveyContext>(ContextJson);
            var pollUserPoll = processor.CreateGenericPollUserPoll(context.Poll, "guid", "en");
            // The Age demographic is what PathProcessor reads in the path-expression test.
            var first = processor.StartSurvey(pollUserPoll, context, "254700000000", new Dictionary<string, string> { { "Age", "30" } }, null);
            return (processor, context, first);
        }

        [Fact]
        public async Task AnswerFollowsSkipRuleAndPreviousTakesItBack()
        {
            var (processor, context, first) = Start();
            Assert.Equal("Q1", first.QuestionName);

            // Answer "2" meets Q1's skip rule, so Q2 is passed over.
            var skipped = await processor.ProcessSurveyAnswerAsync(context, first, "2");
            Assert.Equal("Q3", skipped.QuestionName);

            // Going back returns Q1 with its earlier answer "2" still held as the current
            // response.
            var back = await processor.PreviousSurveyQuestionAsync(context);
            Assert.Equal("Q1", back.QuestionName);
            Assert.Equal("2", context.UserPollState.CurrentUserResponse.AnswerText);

            var next = await processor.ProcessSurveyAnswerAsync(context, back, "1");
            Assert.Equal("Q2", next.QuestionName);
            // The #Q1# placeholder in Q2's text is replaced by Q1's new answer, "1".
            Assert.Equal("You picked 1", next.Message.Text);

            var q3 = await processor.ProcessSurveyAnswerAsync(context, next, "fine");
            // "stop" meets Q3's rule to go to END, which gives the thank-you message and marks the
            // state Completed.
            var end = await processor.ProcessSurveyAnswerAsync(context, q3, "stop");
            Assert.Equal(ResponseType.ThankYouMsg, end.ResponseType);
            Assert.Equal("Completed", context.UserPollState.State);
            Assert.Equal(4, processor.GetUserResponses(context).Count);
        }

        [Fact]
        public async Task ProgressCountsAnsweredQuestions()
        {
            var (processor, context, first) = Start();
            Assert.Equal(0, first.Progress);

            var second = await processor.ProcessSurveyAnswerAsync(context, first, "1");
            // One of four questions answered: 1 / 4 × 100 = 25.
            Assert.Equal(25, second.Progress);
            Assert.Equal("4", second.Message.MetaData["LOI"]);
            Assert.Equal("1", second.Message.MetaData["ResponseCount"]);
        }

        [Fact]
        public async Task PathExpressionReadsAnswersAndDemographics()
        {
            var (processor, context, first) = Start();
            await processor.ProcessSurveyAnswerAsync(context, first, "2");

            Assert.Equal("2", PathProcessor.EvaluateExpression(context, "Q1"));
            // An unanswered or unknown name gives an empty string rather than an error.
            Assert.Equal("", PathProcessor.EvaluateExpression(context, "Q9"));
            Assert.Equal("True", PathProcessor.EvaluateExpression(context, "Age >= 18 and Q1 = 2"));
            // Both sides are false: 30 < 18 is false, and Q1 is 2.
            Assert.Equal("False", PathProcessor.EvaluateExpression(context, "Age < 18 or Q1 != 2"));
            // Age = 30 holds, so the result is True whatever Q1 > 10 gives.
            Assert.Equal("True", PathProcessor.EvaluateExpression(context, "Q1 > 10 or Age = 30"));
        }
    }
}
