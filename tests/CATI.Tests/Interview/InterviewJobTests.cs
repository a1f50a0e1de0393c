using System;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using CATI.Tests.Support;
using Xunit;

namespace CATI.Tests.Interview
{
    /// <summary>
    /// Interviews from the task list: the phone number, its lookup and eligibility, the dialler,
    /// the questions with their skip rules, the finished view, and the upload.
    /// </summary>
    [Collection(DeviceCollection.Name)]
    public class InterviewJobTests : IDisposable
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);
        private readonly ServerFixture _server;

        /// <summary>Uses the collection's server.</summary>
        public InterviewJobTests(ServerFixture server) => _server = server;

        /// <summary>
        /// The seeded server whose radio poll tracks offline use and is due for a check at once
        /// (a warning interval of 0 minutes), without the flag that only warns.
        /// </summary>
        public class OfflineTrackingServer : ServerFixture
        {
            /// <summary>Starts it.</summary>
            public OfflineTrackingServer() : base(seed => seed["polls"][0]["context"]["poll"]["PollMetadata"] = new JsonObject
            {
                ["EnableOfflineTracking"] = "true",
                ["EnumeratorWarningIntrval"] = "0",
            })
            {
            }
        }

        /// <summary>The seeded server whose radio poll has no questions.</summary>
        public class NoQuestionsServer : ServerFixture
        {
            /// <summary>Starts it.</summary>
            public NoQuestionsServer() : base(seed => seed["polls"][0]["context"]["questions"] = new JsonArray())
            {
            }
        }

        /// <summary>Turns the recording service off again.</summary>
        public void Dispose() => InterviewerSession.End();

        /// <summary>
        /// Leaving the app and coming back starts the upload service again; the server then holds
        /// one more completed case.
        /// </summary>
        private static void RestartAndAwaitUpload(DeviceHost host, Func<int> completes, int before)
        {
            host.Device.Run(() => host.Device.Activity.PerformStop());
            host.Device.Run(() => host.Device.Activity.PerformStart());
            for (var i = 0; i < 300 && completes() == before; i++)
            {
                Thread.Sleep(100);
            }
            Assert.Equal(before + 1, completes());
        }

        [Fact]
        public void CatiInterviewTakesTheSkipRuleAndTheServerHoldsTheCompletedAnswers()
        {
            int Completes() => InterviewerSession.ServerCaseLogs(_server, 101).Count(c => c.GetProperty("pollState").GetString() == "Complete");
            var completes = Completes();
            using var host = InterviewerSession.Start(_server);
            InterviewerSession.OpenPoll(host, "Household Radio Listening", "Verify # and Start");

            host.Type("Phone Number", "711000003");
            InterviewerSession.TapUntil(host, "Verify # and Start", "Do you listen to the radio?");
            lock (Android.Content.Context.StartedActivities)
            {
                Assert.Contains(Android.Content.Context.StartedActivities, i => i.Action == Android.Content.Intent.ActionCall && i.Data.ToString() == "tel:+254711000003");
            }

            host.Tap("No");
            var screen = host.WaitFor("Any other comments?", Wait);
            Assert.DoesNotContain("Which station", screen);
            host.Type("Answer", "Nothing more");
            host.Tap("Next");
            host.WaitFor("Thank you for your time.", Wait);
            host.Tap("Next");
            host.WaitFor("Survey Finished", Wait);

            RestartAndAwaitUpload(host, Completes, completes);
        }

        [Fact]
        public void NumbersTheServerRefusesShowTheirTextAndStartNoInterview()
        {
            using var host = InterviewerSession.Start(_server);
            var screen = InterviewerSession.OpenPoll(host, "Household Radio Listening", "Verify # and Start");
            Assert.Contains("[ Verify # and Start ] (disabled)", screen);

            // +254711000001 has already completed the poll.
            host.Type("Phone Number", "711000001");
            InterviewerSession.TapUntil(host, "Verify # and Start", "This user has already completed this survey, please try another.");
            host.Tap("OK");

            // Too short for a mobile number.
            host.Type("Phone Number", "123");
            screen = InterviewerSession.TapUntil(host, "Verify # and Start", "Invalid mobile number. Please verify that 254123 is correct and try again.");
            Assert.DoesNotContain("Do you listen to the radio?", screen);
        }

        [Fact]
        public void ExpiredPollThatTracksOfflineUseMustBeRefreshedBeforeAnInterview()
        {
            using var server = new OfflineTrackingServer();
            using var host = InterviewerSession.Start(server);
            var screen = InterviewerSession.OpenPoll(host, "Household Radio Listening", "must be refreshed periodically and has expired");
            Assert.DoesNotContain("Would you like to refresh the survey now?", screen);
        }

        [Fact]
        public void PollWithoutAFirstQuestionShowsTheUnexpectedError()
        {
            using var server = new NoQuestionsServer();
            using var host = InterviewerSession.Start(server);
            InterviewerSession.OpenPoll(host, "Household Radio Listening", "Verify # and Start");
            host.Type("Phone Number", "711000003");
            var screen = InterviewerSession.TapUntil(host, "Verify # and Start", "An unexpected error has occurred, please try again later.");
            Assert.DoesNotContain("(busy)", screen);
        }

        [Fact]
        public void CapiInterviewNeedsTheLocationThenEndsByTheSkipRule()
        {
            int Completes() => InterviewerSession.ServerCaseLogs(_server, 102).Count(c => c.GetProperty("pollState").GetString() == "Complete");
            var completes = Completes();
            using var host = InterviewerSession.Start(_server);
            InterviewerSession.OpenPoll(host, "Market Price Check", "Ready to start a new interview?");

            // Location off: no interview. One tap: a second, while the app is still answering the
            // first, shows the prompt again (hidden for a moment) after it was found.
            host.Tap("Start");
            var screen = host.WaitFor("Your location services are not on. Would you like to go to the location settings to turn them on?", Wait);
            Assert.DoesNotContain("Record the market's location.", screen);
            host.Tap("No");

            host.Device.SetLocation(-1.2864, 36.8172);
            InterviewerSession.TapUntil(host, "Start", "Record the market's location.");
            host.Tap("Next");
            host.WaitFor("Is the market open today?", Wait);
            host.Tap("No");
            host.WaitFor("Survey Finished", Wait);

            RestartAndAwaitUpload(host, Completes, completes);
        }
    }
}
