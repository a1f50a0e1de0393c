using System;
using CATI.Tests.Support;
using Xunit;

namespace CATI.Tests.Start
{
    /// <summary>
    /// The start: Android starts MainActivity, which loads CatiApp; the splash page shows the loading
    /// view while the load steps run, and with no token the app ends on the login page.
    /// </summary>
    [Collection(DeviceCollection.Name)]
    public class StartTests
    {
        private readonly ServerFixture _server;

        /// <summary>Uses the collection's server.</summary>
        public StartTests(ServerFixture server) => _server = server;

        [Fact]
        public void WithNoTokenTheSplashLoadsThenTheLoginPageShows()
        {
            using var host = new DeviceHost(_server);

            Assert.Equal("com.garmeria.quaviviointerviewer.MainActivity", host.Device.Activity.GetType().FullName);
            Assert.Equal("CATI.Core.CatiApp", host.Device.Run(() => Xamarin.Forms.Application.Current.GetType().FullName));
            Assert.Equal("SplashPage", host.Device.Run(() => host.Device.Page.GetType().Name));
            Assert.Contains("QuaviVio Interviewer", host.Screen());

            host.WaitFor("Register Now", TimeSpan.FromSeconds(60));
            Assert.Equal("LoginPage", host.Device.Run(() => host.Device.Page.GetType().Name));
        }
    }
}
