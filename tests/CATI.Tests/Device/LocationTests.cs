/*
 * Checks that location fixes and failures reach subscribers as messages from two services.
 * LocationService works over LocationRetrieverAndroid and is driven by Geolocation.Position as the
 * test sets it. LocationServiceAndroid is driven by locations reported to the process-wide
 * LocationManager. Each test subscribes before starting a service, because messages are sent
 * during start, and keeps the last message of each type so it can be matched by reference against
 * the service's last-event getters. Geolocation.Position and IsLocationEnabled are shared, so
 * finally blocks put them back.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Locations;
using GarmeRia.Device.Android.Services;
using GarmeRia.Device.Models;
using GarmeRia.Device.Services;
using GarmeRia.Messaging.Xamarin;
using Xamarin.Essentials;
using Xunit;

namespace CATI.Tests.Devices
{
    /// <summary>
    /// Interviews that use GPS read fixes as <see cref="LocationMessage"/>s and failures as
    /// <see cref="LocationErrorMessage"/>s, both from the app's <see cref="LocationService"/> (over
    /// the platform retriever) and from the Android service's continuous updates.
    /// </summary>
    public class LocationTests
    {
        [Fact]
        public async Task LocationServiceSendsFixOrErrorFromRetriever()
        {
            var messaging = new MessagingServiceXamarin();
            LocationMessage fix = null;
            LocationErrorMessage error = null;
            messaging.Subscribe<LocationMessage>(this, (s, m) => fix = m);
            messaging.Subscribe<LocationErrorMessage>(this, (s, m) => error = m);
            var service = new LocationService(new LocationRetrieverAndroid(), null);

            try
            {
                // With a position set, the fix message has arrived by the time the awaited start
                // completes, so fix is not null below.
                Geolocation.Position = new Xamarin.Essentials.Location { Latitude = -1.29, Longitude = 36.82, Accuracy = 8, Timestamp = DateTimeOffset.UtcNow };
                Assert.True(await service.StartServiceAsync(messaging));
                Assert.True(service.IsServiceRunning);
                Assert.Equal(36.82, fix.Location.Longitude);
                Assert.Same(fix, service.GetLastLocationEvent());
                Assert.Null(error);

                // With no position, the request gives NotEnabled both in the response and as an
                // error message, while the earlier fix stays the last location event.
                Geolocation.Position = null;
                var response = await service.GetLocationAsync(GarmeRia.Device.Services.LocationAccuracy.Best);
                Assert.Equal(LocationError.NotEnabled, response.Error);
                Assert.Equal(LocationError.NotEnabled, error.Error);
                Assert.Same(error, service.GetLastLocationErrorEvent());
                Assert.Same(fix, await service.GetLastLocationEventAsync());
            }
            finally
            {
                Geolocation.Position = null;
            }
        }

        [Fact]
        public async Task AndroidServiceSendsReportedFixesAndFailsWhenLocationIsOff()
        {
            var messaging = new MessagingServiceXamarin();
            // Starts at zero; each fix releases it once, so Wait below blocks up to 5000 ms for
            // the first fix, whichever thread delivers it.
            var fixes = new SemaphoreSlim(0);
            LocationMessage fix = null;
            LocationErrorMessage error = null;
            messaging.Subscribe<LocationMessage>(this, (s, m) => { fix = m; fixes.Release(); });
            messaging.Subscribe<LocationErrorMessage>(this, (s, m) => error = m);
            var manager = (LocationManager)Android.App.Application.Context.GetSystemService(Context.LocationService);
            var service = new LocationServiceAndroid();
            // The manager is the process-wide one; a device test may have left location off.
            manager.IsLocationEnabled = true;

            try
            {
                Assert.True(await service.StartServiceAsync(messaging));
                Assert.True(service.IsServiceRunning);
                // The provider name "fused" is carried through to the message's Provider.
                manager.ReportLocation(new Android.Locations.Location("fused") { Latitude = 0.51, Longitude = 35.27, Accuracy = 12 });
                Assert.True(fixes.Wait(5000));
                Assert.Equal(0.51, fix.Location.Latitude);
                Assert.Equal("fused", fix.Provider);
                Assert.Same(fix, service.GetLastLocationEvent());

                Assert.True(await service.StopServiceAsync());
                Assert.False(service.IsServiceRunning);
                // Once the service has stopped, turning location off makes a new start return
                // false and send a NotEnabled error.
                manager.IsLocationEnabled = false;
                Assert.False(service.IsLocationEnabled);
                Assert.False(await service.StartServiceAsync(messaging));
                Assert.Equal(LocationError.NotEnabled, error.Error);
            }
            finally
            {
                // Location is turned back on before stopping; the stop result is ignored, since
                // the service may already be stopped.
                manager.IsLocationEnabled = true;
                await service.StopServiceAsync();
            }
        }
    }
}
