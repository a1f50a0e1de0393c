/*
 * Drives the app on a device host against the collection's shared server: each test starts an
 * interviewer session, opens the radio-listening poll with its own phone number and schedules a
 * callback for today before going to the Calls tab. One test resumes the callback, finishes the
 * interview and checks that the callback leaves the list. The other moves the poll's expiry into
 * the past in the app's database and expects the callback to be refused. Dispose ends the session
 * after each test.
 */
using System;
using System.IO;
using CATI.Core.Resources.Fonts.CATI;
using CATI.Tests.Interview;
using CATI.Tests.Support;
using Xunit;

namespace CATI.Tests.CallBack
{
    /// <summary>
    /// A callback scheduled in an interview, found on the Calls tab and resumed from there.
    /// </summary>
    [Collection(DeviceCollection.Name)]
    public class CallBackJobTests : IDisposable
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);
        private readonly ServerFixture _server;

        /// <summary>Uses the collection's server.</summary>
        public CallBackJobTests(ServerFixture server) => _server = server;

        /// <summary>Turns the recording service off again.</summary>
        public void Dispose() => InterviewerSession.End();

        [Fact]
        public void ScheduledCallbackIsResumedFromTheCallsTabAndFinishedThenLeavesTheList()
        {
            using var host = InterviewerSession.Start(_server);
            InterviewerSession.OpenPoll(host, "Household Radio Listening", "Verify # and Start");
            host.Type("Phone Number", "722000101");
            InterviewerSession.TapUntil(host, "Verify # and Start", "Do you listen to the radio?");

            ScheduleCallbackToday(host);
            OpenTodaysCallback(host);
            InterviewerSession.TapUntil(host, "Resume Survey", "Are you able to take the survey now?");
            host.Tap("Yes");
            // Resuming passes through a verification step with nothing to check, so Continue is
            // tapped until the first question shows again.
            host.WaitFor("no questions present to verify", Wait);
            InterviewerSession.TapUntil(host, "Continue", "Do you listen to the radio?");
            host.Tap("Yes");
            InterviewerSession.FinishRadioListening(host, "3");
            host.Tap("My Tasks");

            // Waits for the task list to load before switching tabs, so the Calls tab is read
            // after the finished interview.
            host.WaitFor("Market Price Check", Wait);
            host.Tap(Font.MenuItemCallback);
            host.WaitFor("CallBackPage", Wait);
            Assert.DoesNotContain("Household Radio Listening", host.Screen());
        }

        [Fact]
        public void CallbackOfAnExpiredPollIsRefused()
        {
            using var host = InterviewerSession.Start(_server);
            InterviewerSession.OpenPoll(host, "Household Radio Listening", "Verify # and Start");
            // This is a different number from the first test's, so each test places its own call
            // on the shared server.
            host.Type("Phone Number", "722000102");
            InterviewerSession.TapUntil(host, "Verify # and Start", "Do you listen to the radio?");
            ScheduleCallbackToday(host);

            // The poll's time span ends before the callback is made.
            using (var db = new SQLite.SQLiteConnection(Path.Combine(host.Device.DataFolder, "files", "Survey.db")))
            {
                // ExpireDate is stored as DateTime ticks; this sets it to one day before now, in
                // UTC.
                db.Execute("update poll set ExpireDate = ? where PollId = 101", DateTime.UtcNow.AddDays(-1).Ticks);
            }
            OpenTodaysCallback(host);
            var screen = host.WaitFor("The time span for this poll has expired. You are unable to perform a call back.", Wait);
            Assert.DoesNotContain("Resume Survey", screen);
        }

        // The server's "Call back later", today, confirmed; then back to the tasks.
        private static void ScheduleCallbackToday(DeviceHost host) =>
            InterviewerSession.ScheduleForToday(host, "Call back later", "When would be a good time to call you back?", "Call Back Confirmation", "Verify # and Start", "Household Radio Listening");

        // The Calls tab, the poll, today's date, the one callback.
        private static void OpenTodaysCallback(DeviceHost host)
        {
            host.Tap(Font.MenuItemCallback);
            host.WaitFor("- Household Radio Listening", Wait);
            host.Tap("Household Radio Listening");
            // The callback list groups callbacks under local-date headings in the current culture,
            // for example "2 November 2026".
            var date = DateTime.Now.ToString("d MMMM yyyy");
            host.WaitFor(date, Wait);
            host.Tap(date);
            var item = host.WaitFor("Call Back Date:", Wait);
            // Cuts the screen text from "ID:" to the end of that line, for example "ID: 42", and
            // taps that entry.
            host.Tap(item.Substring(item.IndexOf("ID:")).Split('\n')[0].Trim());
        }
    }
}
