using System.IO;
using CATI.Tests.Support;
using Xunit;

namespace CATI.Tests.Tasks
{
    /// <summary>
    /// The upgrade dialog of the task list, opened from the version link (the saved debug setting
    /// ShowUpgradeLink offers it; the version check of the start would offer it for a newer version):
    /// with nothing pending to sync, Update Now opens the download link on the device.
    /// </summary>
    [Collection(DeviceCollection.Name)]
    public class UpgradeDialogTests
    {
        private readonly ServerFixture _server;

        /// <summary>Uses the collection's server.</summary>
        public UpgradeDialogTests(ServerFixture server) => _server = server;

        [Fact]
        public void UpdateNowOpensTheDownloadLink()
        {
            var folder = SignIn.FolderWithDebugSettings("{\"ShowUpgradeLink\":true}");
            try
            {
                using var host = new DeviceHost(_server, folder);
                SignIn.ToTasks(host);
                host.Tap("Fox - A 2.7.0.1");
                host.WaitFor("Old version of the application", SignIn.Wait);
                host.Tap("Update Now");

                host.WaitFor("Household Radio Listening", SignIn.Wait);
                lock (Xamarin.Essentials.Launcher.Launched)
                {
                    Assert.Contains("https://www.interviewer-downloads.example/interviewer-application", Xamarin.Essentials.Launcher.Launched);
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
