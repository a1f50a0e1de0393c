using System;
using System.Linq;
using System.Threading;
using CATI.Tests.Interview;
using CATI.Tests.Support;
using GarmeRia.KeyValueStorage.Common;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Quavivio.GpProcessor.Common.Client;
using Xamarin.Forms;
using Xunit;

namespace CATI.Tests.Tasks
{
    /// <summary>
    /// The upgrade dialog of the task list, offered after the first load when the version check of the
    /// start found a newer version on the server: with nothing pending, Update Now opens the download
    /// link; the hourly reminder opens it again, and with an upload pending it offers Sync, which sends it.
    /// </summary>
    [Collection(DeviceCollection.Name)]
    public class UpgradeDialogTests : IClassFixture<UpgradeDialogTests.NewerVersionServer>
    {
        /// <summary>The seeded server whose latest app version is newer than the app's (641).</summary>
        public class NewerVersionServer : ServerFixture
        {
            /// <summary>Starts it.</summary>
            public NewerVersionServer() : base(seed => seed["appVersion"]["version"] = 700)
            {
            }
        }

        private readonly ServerFixture _server;

        /// <summary>Uses the class's server.</summary>
        public UpgradeDialogTests(NewerVersionServer server) => _server = server;

        // The interview's state in the server's case log of poll 101, or null.
        private string ServerState(string userPollStateId) => InterviewerSession.ServerCaseLogs(_server, 101)
            .Where(l => l.GetProperty("userPollStateId").GetString() == userPollStateId).Select(l => l.GetProperty("pollState").GetString()).SingleOrDefault();

        [Fact]
        public void TheVersionCheckAndTheReminderOfferTheDialogWhoseUpdateOpensTheLinkAndWhoseSyncSendsThePending()
        {
            using var host = new DeviceHost(_server);
            SignIn.ToTasks(host);
            host.WaitFor("Old version of the application", SignIn.Wait);
            host.Tap("Update Now");
            host.WaitFor("Household Radio Listening", SignIn.Wait);
            lock (Xamarin.Essentials.Launcher.Launched)
            {
                Assert.Contains("https://www.interviewer-downloads.example/interviewer-application", Xamarin.Essentials.Launcher.Launched);
            }

            // A finished interview's poll state waits to be sent (a refusal: the server's counts stay as
            // seeded); the background upload is stopped, so only Sync sends it.
            var app = (CATI.Core.CatiApp)Application.Current;
            var id = "upg-" + Guid.NewGuid().ToString("N");
            host.Device.Run(() => new CATI.Droid.DataTransferForegroundService().Stop(host.Device.Activity));
            app.Ioc.Get<SurveySyncController>().QueueUpdate(new ContextUserPollState { Id = id, PollId = "101", PollVersion = 3, State = "Refusal", TaskType = "CATI", CreatedDate = DateTime.UtcNow, MobileNumber = "+254711000098" });

            // The hourly reminder, its hour over (its acknowledgement moved back) when the app comes back
            // to the front, opens the dialog again: now it offers Sync, whose progress ends in "Finished".
            app.Ioc.Get<IKeyValueStorage>().PutDateTime("UpgradeReminderAcknowledgedAt", DateTime.UtcNow.AddHours(-1).AddSeconds(1));
            app.PausePeriodicStatusChecks();
            app.ResumePeriodicForegroundChecks();
            host.WaitFor("make sure your entries are all synced", SignIn.Wait);
            Assert.Null(ServerState(id));
            var toasts = Android.Widget.Toast.Shown.Count;
            bool Finished()
            {
                lock (Android.Widget.Toast.Shown)
                {
                    return Android.Widget.Toast.Shown.Skip(toasts).Any(t => t.Text == "Finished");
                }
            }

            host.Tap("Sync");
            for (var i = 0; i < 300 && !Finished(); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(Finished());
            Assert.Equal("Refusal", ServerState(id));
            Assert.DoesNotContain("make sure your entries are all synced", host.Screen());
        }
    }
}
