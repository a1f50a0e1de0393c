/*
 * Runs the survey processor and the question views together without a device. Loop plays the
 * interview page's part: it takes answers from the shown view model, passes them to
 * SurveyProcessor and builds the view for the question that comes back. The test taps buttons and
 * fills entries in those views. It checks that an option's skip rule jumps ahead and that Previous
 * goes back and fills a typed answer in again. Test platform services are set up first so
 * Xamarin.Forms views can be built.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Survey.Subviews;
using GarmeRia.Quavivio.GpProcessor.Common.Client;
using GarmeRia.Quavivio.GpProcessor.Impl;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

namespace CATI.Tests.Interview
{
    public class SurveyQuestionViewTests
    {
        // Receives the answers of the shown question view and shows the processor's next question,
        // as the interview page's answer loop does.
        private sealed class Loop : IReceieveQuestionAnswer
        {
            private readonly SurveyProcessor _processor = new SurveyProcessor(new QuavivioProcessorActionExecuter());
            private readonly QuavivioSurveyContext _context;
            private OutboundQuaviVioMessage _current;

            /// <summary>
            /// Walks up from the output folder to the one holding CATI.sln; if none is found, root
            /// becomes null and the loop throws.
            /// </summary>
            public Loop()
            {
                var root = new DirectoryInfo(AppContext.BaseDirectory);
                while (!File.Exists(Path.Combine(root.FullName, "CATI.sln")))
                {
                    root = root.Parent;
                }
                // The first poll's context from the server's seed file gives this test the same
                // questions and skip rules as the seeded server.
                var seed = JObject.Parse(File.ReadAllText(Path.Combine(root.FullName, "stubs", "Server", "seed.json")));
                _context = seed["polls"][0]["context"].ToObject<QuavivioSurveyContext>();
                var pollUserPoll = _processor.CreateGenericPollUserPoll(_context.Poll, "guid", "en");
                // Shows the first question; there is no preset answer yet.
                Show(_processor.StartSurvey(pollUserPoll, _context, "254700000000", new Dictionary<string, string>(), null), null);
            }

            public View View { get; private set; }

            public string Question => _current.QuestionName;

            public Action<string, IDictionary<string, string>> ReceiveAnswer =>
                (answer, meta) => Show(_processor.ProcessSurveyAnswerAsync(_context, _current, answer, meta).Result, null);

            /// <summary>
            /// The current response's answer text is passed as the preset, so the earlier
            /// question's entry shows what was typed.
            /// </summary>
            public Action ReceivePreviousRequest =>
                () => Show(_processor.PreviousSurveyQuestionAsync(_context).Result, _context.UserPollState.CurrentUserResponse?.AnswerText);

            /// <summary>
            /// No dialog or close request comes up in this flow, so these do nothing.
            /// </summary>
            public Action<string> CloseSurvey => _ => { };

            public void AppUserDialog(string title, string message, string ok, Action okAction, Action closeAction)
            {
            }

            public void AppUserDialog(string title, string message, string yes, Action yesAction, string no, Action noAction, Action closeAction)
            {
            }

            public void Tap(string text)
            {
                // Expects a ScrollView around a StackLayout; Single throws unless exactly one
                // button has this text.
                var button = ((StackLayout)((ScrollView)View).Content).Children.OfType<Button>().Single(b => b.Text == text);
                // Runs the button's command with its parameter, as a real tap does.
                button.Command.Execute(button.CommandParameter);
            }

            /// <summary>
            /// Single throws unless the question shows exactly one entry.
            /// </summary>
            public Entry Entry => ((StackLayout)((ScrollView)View).Content).Children.OfType<Entry>().Single();

            private void Show(OutboundQuaviVioMessage message, string preset)
            {
                _current = message;
                // GetView returns the view with its view model; Loop then sets itself as the view
                // model's answer receiver, so answers and Previous come back to ReceiveAnswer and
                // ReceivePreviousRequest.
                var (view, viewModel) = new SurveyViewFactory().GetView(_context, message, preset, 400, 800);
                ((ISendQuestionAnswer)viewModel).AnswerReceiver = this;
                View = view;
            }
        }

        [Fact]
        public void AnswerOptionTakesTheSkipRuleAndPreviousGoesBack()
        {
            Support.TestPlatformServices.Init();
            var loop = new Loop();
            Assert.Equal("Q1", loop.Question);
            var texts = ((StackLayout)((ScrollView)loop.View).Content).Children.OfType<Button>().Select(b => b.Text);
            // An option question shows its options in order, then Previous, and no Next.
            Assert.Equal(new[] { "Yes", "No", "Previous" }, texts);

            // "No" sends category 2, whose skip rule goes to the open question Q4.
            loop.Tap("No");
            Assert.Equal("Q4", loop.Question);
            // Typed but never sent: Previous below leaves Q4 without answering it.
            loop.Entry.Text = "Sometimes";

            loop.Tap("Previous");
            Assert.Equal("Q1", loop.Question);
            loop.Tap("Yes");
            Assert.Equal("Q2", loop.Question);
            // Tapping an option sends it straight away and moves to Q3.
            loop.Tap("Classic FM");
            Assert.Equal("Q3", loop.Question);

            // A typed answer is sent with Next; going back shows it again in the entry.
            loop.Entry.Text = "4";
            loop.Tap("Next");
            Assert.Equal("Q4", loop.Question);
            loop.Tap("Previous");
            Assert.Equal("Q3", loop.Question);
            Assert.Equal("4", loop.Entry.Text);
        }
    }
}
