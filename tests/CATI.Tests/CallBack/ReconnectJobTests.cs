using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using CATI.Core.Resources.Fonts.CATI;
using CATI.Tests.Interview;
using CATI.Tests.Support;
using Xunit;

namespace CATI.Tests.CallBack
{
    /// <summary>
    /// A revisit (appointment) scheduled in a face-to-face interview, found on the Calls tab and
    /// resumed from there; one whose poll has ended is cleared before the list shows.
    /// </summary>
    [Collection(DeviceCollection.Name)]
    public class ReconnectJobTests : IClassFixture<ReconnectJobTests.AppDispositionsServer>, IDisposable
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);

        /// <summary>
        /// The seeded server with no dispositions of its own for poll 102 (the app's list for
        /// face-to-face interviews then offers the appointment); its own, so the finished interview
        /// leaves the shared server's cases as seeded.
        /// </summary>
        public class AppDispositionsServer : ServerFixture
        {
            /// <summary>Starts it.</summary>
            public AppDispositionsServer() : base(seed => seed["polls"][1]["context"]["pollDispositions"] = new JsonArray())
            {
            }
        }

        private readonly AppDispositionsServer _server;

        /// <summary>Uses the class's server.</summary>
        public ReconnectJobTests(AppDispositionsServer server) => _server = server;

        /// <summary>Turns the recording service off again.</summary>
        public void Dispose() => InterviewerSession.End();

        [Fact]
        public void AppointmentIsResumedFromTheCallsTabAndFinishedThenLeavesTheList()
        {
            using var host = InterviewerSession.Start(_server);
            // The footer's badge of today's appointments.
            bool FooterCountsOne() => host.Screen().Split('\n').Any(line => line.Trim() == "1");
            host.Device.SetLocation(-1.2864, 36.8172);
            ScheduleAppointment(host);
            for (var i = 0; i < 100 && !FooterCountsOne(); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(FooterCountsOne());

            host.Tap(Font.MenuItemCallback);
            host.WaitFor("- Market Price Check", Wait);
            host.Tap("Market Price Check");
            var item = host.WaitFor("ID:", Wait);
            host.Tap(item.Substring(item.IndexOf("ID:")).Split('\n')[0].Trim());
            host.WaitFor("Verify the address and press the \"Resume Survey\" button below.", Wait);
            host.Tap("Resume Survey");
            host.WaitFor("Is the market open today?", Wait);
            host.Tap("Yes");
            host.WaitFor("Which goods are on sale?", Wait);
            host.Tap("Maize");
            host.WaitFor("Survey saved.", Wait);
            host.Tap("Next");
            host.WaitFor("Survey Finished", Wait);
            host.Tap("My Tasks");

            host.WaitFor("Market Price Check", Wait);
            host.Tap(Font.MenuItemCallback);
            host.WaitFor("There are currently no call backs available for you.", Wait);
            Assert.DoesNotContain("Market Price Check", host.Screen());
            Assert.False(FooterCountsOne());
        }

        [Fact]
        public void ExpiredAppointmentIsClearedWithItsSavedInterviewBeforeTheListShows()
        {
            using var host = InterviewerSession.Start(_server);
            host.Device.SetLocation(-1.2864, 36.8172);
            ScheduleAppointment(host);
            ScheduleAppointment(host);

            // The first one's poll ends before the list is opened.
            var files = Path.Combine(host.Device.DataFolder, "files");
            using (var db = new SQLite.SQLiteConnection(Path.Combine(files, "Cati.db")))
            {
                db.Execute("update reconnect set expires_datetime_utc = ? where id = (select min(id) from reconnect)", DateTime.UtcNow.AddMinutes(-1).Ticks);
            }
            host.Tap(Font.MenuItemCallback);
            host.WaitFor("- Market Price Check", Wait);
            host.Tap("Market Price Check");
            var list = host.WaitFor("ID:", Wait);
            Assert.Single(list.Split('\n'), line => line.Contains("ID:"));
            Assert.Single(Directory.GetFiles(Path.Combine(files, "Callbacks")));
        }

        // A face-to-face interview of poll 102 past its location question, then the header's action
        // button: Case Information, the app's "Schedule Appointment", today, confirmed; then back to the tasks.
        private static void ScheduleAppointment(DeviceHost host)
        {
            InterviewerSession.OpenPoll(host, "Market Price Check", "Ready to start a new interview?");
            InterviewerSession.TapUntil(host, "Start", "Record the market's location.");
            host.Tap("Next");
            host.WaitFor("Is the market open today?", Wait);
            InterviewerSession.ScheduleForToday(host, "Schedule Appointment", "When would be a good time for me to return?", "Appointment Confirmation", "Ready to start a new interview?", "Market Price Check");
        }
    }
}
