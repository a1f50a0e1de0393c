using System;
using System.Diagnostics;
using System.Linq;
using CATI.Tests.Interview;
using CATI.Tests.Support;
using Xunit;
using Font = CATI.Core.Resources.Fonts.CATI.Font;

namespace CATI.Tests.CaseLog
{
    /// <summary>
    /// Interviews in the case log: one left part-way on the device (a call back scheduled for later)
    /// resumed from its details at its question and finished; one finished offline, synced from the
    /// case log with its progress shown. Each on its own server, so the shared one's case log keeps
    /// its seeded entries on the first page.
    /// </summary>
    [Collection(DeviceCollection.Name)]
    public class CaseLogInterviewTests : IDisposable
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);

        /// <summary>Turns the recording service off again.</summary>
        public void Dispose() => InterviewerSession.End();

        [Fact]
        public void AnInterviewLeftPartWayShowsInTheCaseLogAndIsResumedAtItsQuestionAndFinished()
        {
            using var server = new ServerFixture();
            using var host = InterviewerSession.Start(server);
            InterviewerSession.OpenPoll(host, "Household Radio Listening", "Verify # and Start");
            host.Type("Phone Number", "722000201");
            InterviewerSession.TapUntil(host, "Verify # and Start", "Do you listen to the radio?");
            host.Tap("Yes");
            host.WaitFor("Which station do you listen to most?", Wait);

            // The header's actions: Case Information, "Call back later", today.
            InterviewerSession.ScheduleForToday(host, "Call back later", "When would be a good time to call you back?", "Call Back Confirmation", "Verify # and Start", "Household Radio Listening");

            host.Tap(Font.MenuItemCaselog);
            host.WaitFor("CallBack", Wait);
            host.Tap("CallBack");
            host.WaitFor("Case Log Details", Wait);
            host.Tap("Resume");
            InterviewerSession.FinishRadioListening(host, "2");
        }

        [Fact]
        public void AnInterviewFinishedOfflineIsSyncedFromTheCaseLogWithProgressAndThenComesFromTheServer()
        {
            using var server = new ServerFixture();
            int Completes() => InterviewerSession.ServerCaseLogs(server, 101).Count(c => c.GetProperty("pollState").GetString() == "Complete");
            var completes = Completes();
            using var host = InterviewerSession.Start(server);
            InterviewerSession.OpenPoll(host, "Household Radio Listening", "Verify # and Start");
            host.Type("Phone Number", "722000202");
            InterviewerSession.TapUntil(host, "Verify # and Start", "Do you listen to the radio?");

            // The background upload is stopped, so only the case log's reload sends what is pending.
            host.Device.Run(() => new CATI.Droid.DataTransferForegroundService().Stop(host.Device.Activity));
            host.Device.SetOnline(false);
            host.Tap("No");
            host.WaitFor("Any other comments?", Wait);
            host.Tap("Next");
            host.WaitFor("Thank you for your time.", Wait);
            host.Tap("Next");
            host.WaitFor("Survey Finished", Wait);
            host.Tap("My Tasks");
            host.WaitFor("Market Price Check", Wait);
            host.Tap(Font.MenuItemCaselog);
            host.WaitFor("You are offline", Wait);

            // Back online, the case log's reload sends what is pending, a progress dialog per upload.
            host.Device.SetOnline(true);
            var progress = false;
            var total = Stopwatch.StartNew();
            var tapped = TimeSpan.FromSeconds(-2);
            for (var screen = ""; !screen.Contains("Success") && total.Elapsed < Wait; screen = host.Screen())
            {
                progress |= screen.Contains("Syncing Entries") && screen.Contains("Uploading 1 / ");
                if (!progress && total.Elapsed - tapped > TimeSpan.FromSeconds(2))
                {
                    // Taps again while the list was still busy loading and took no reload.
                    host.Tap("\u21BB");
                    tapped = total.Elapsed;
                }
            }
            Assert.True(progress);
            Assert.Equal(completes + 1, Completes());
            host.Tap("OK");
            Assert.Contains("Complete", host.WaitFor(DateTime.Now.ToString("yyyy/MM/dd"), Wait));
        }
    }
}
