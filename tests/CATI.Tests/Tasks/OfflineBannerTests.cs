using CATI.Tests.Support;
using Xunit;

namespace CATI.Tests.Tasks
{
    /// <summary>
    /// Network monitoring: the device's connectivity events show and hide the offline banner, and
    /// the banner's link opens the case log.
    /// </summary>
    [Collection(DeviceCollection.Name)]
    public class OfflineBannerTests
    {
        private const string Banner = "You are offline; your progress is not being synced.";
        private readonly ServerFixture _server;

        /// <summary>Uses the collection's server.</summary>
        public OfflineBannerTests(ServerFixture server) => _server = server;

        [Fact]
        public void TheBannerFollowsTheNetworkAndItsLinkOpensTheCaseLog()
        {
            using var host = new DeviceHost(_server);
            Assert.DoesNotContain(Banner, SignIn.ToTasks(host));

            host.Device.SetOnline(false);
            host.WaitFor(Banner, SignIn.Wait);
            host.Tap("progress");
            var screen = host.WaitFor("== CaseLogPage", SignIn.Wait);
            Assert.Contains(Banner, screen);
            Assert.Equal("CaseLogPage", host.Device.Run(() => host.Device.Page.GetType().Name));

            host.Device.SetOnline(true);
            for (var i = 0; i < 50 && host.Screen().Contains(Banner); i++)
            {
                System.Threading.Thread.Sleep(100);
            }
            Assert.DoesNotContain(Banner, host.Screen());
        }
    }
}
