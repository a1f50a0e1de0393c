/*
 * Checks when DeviceServiceAndroid sends connectivity messages. Starting device events for network
 * connectivity alone sends nothing. Only after StartNetworkEventMessaging do changes of
 * Connectivity.NetworkAccess produce messages, and they stop with StopNetworkEventMessaging.
 * NetworkService reads the current access directly, so it is checked apart from the messages.
 */
using System.Collections.Generic;
using GarmeRia.Device.Android.Services;
using GarmeRia.Device.Services;
using GarmeRia.Device.Services.DeviceEvents;
using GarmeRia.Messaging.Xamarin;
using Xamarin.Essentials;
using Xunit;

namespace CATI.Tests.Devices
{
    /// <summary>
    /// The offline banners rest on the device service: once network events are started, a change
    /// of the device's connectivity reaches the subscribers as a
    /// <see cref="DeviceEventNetworkConnectivityMessage"/>, and none arrives after they stop.
    /// </summary>
    public class NetworkEventsTests
    {
        [Fact]
        public void ConnectivityChangesReachSubscribersWhileEventsRun()
        {
            var messaging = new MessagingServiceXamarin();
            var received = new List<DeviceEventNetworkConnectivityMessage>();
            messaging.Subscribe<DeviceEventNetworkConnectivityMessage>(this, (s, m) => received.Add(m));
            var device = new DeviceServiceAndroid(messaging);
            var network = new NetworkService();
            // Starting from Internet makes the switch to None below an actual change.
            Connectivity.NetworkAccess = NetworkAccess.Internet;

            try
            {
                device.StartDeviceEvents(new[] { DeviceEventType.NetworkConnectivity });
                Connectivity.NetworkAccess = NetworkAccess.None;
                // That change came before messaging was started, so it is not delivered.
                Assert.Empty(received);

                device.StartNetworkEventMessaging();
                Connectivity.NetworkAccess = NetworkAccess.Local;
                Connectivity.NetworkAccess = NetworkAccess.Internet;
                Connectivity.NetworkAccess = NetworkAccess.ConstrainedInternet;

                // Three changes give exactly two messages: Local one without internet, Internet
                // one with it, and the move to ConstrainedInternet none, since Assert.Collection
                // requires exactly two items.
                Assert.Collection(received,
                    m => Assert.False(m.HasInternet),
                    m => { Assert.True(m.HasInternet); Assert.Equal("Internet", m.NetworkAccess); Assert.Equal(new[] { "WiFi" }, m.Profiles); });
                Assert.True(network.HasInternet);

                device.StopNetworkEventMessaging();
                Connectivity.NetworkAccess = NetworkAccess.None;
                Assert.Equal(2, received.Count);
                // After messaging stops, NetworkService still reports None, so it does not depend
                // on the messages.
                Assert.False(network.HasInternet);
            }
            finally
            {
                // Called again in case an assertion failed before the stop above.
                device.StopNetworkEventMessaging();
                Connectivity.NetworkAccess = NetworkAccess.Internet;
            }
        }
    }
}
