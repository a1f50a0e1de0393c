/*
 * Receives position updates from Android's LocationManager and forwards each fix and each provider
 * shutdown to the listeners set on it. Starting asks GetProvider, which subclasses override, for a
 * provider, then registers for updates on a new HandlerThread, so listeners are called on that
 * thread rather than the caller's. The thread field doubles as the running flag: set on start,
 * cleared on stop. Start and stop both do their work at once and return completed tasks.
 */
using System.Threading.Tasks;
using Android.Content;
using Android.Locations;
using Android.OS;
using GarmeRia.Device.Android.Extensions;
using GarmeRia.Device.Models;
using GarmeRia.Device.Services;

namespace GarmeRia.Device.Android.Services
{
    /// <summary>
    /// Position updates from Android's <see cref="LocationManager"/>, received on a thread of their
    /// own and passed on as <see cref="LocationMessage"/>s.
    /// </summary>
    public class LocationServiceLocationManager : Java.Lang.Object, ILocationServiceLocation, global::Android.Locations.ILocationListener
    {
        /// <summary>Minimum time between updates, in milliseconds.</summary>
        private const long UPDATE_LOCATION_PERIOD = 5000L;

        /// <summary>
        /// Fetched once, from the application context, when the object is created.
        /// </summary>
        private readonly LocationManager _locationManager =
            (LocationManager)global::Android.App.Application.Context.GetSystemService(Context.LocationService);
        /// <summary>
        /// The callbacks read these listener fields each time they fire and skip a listener that is
        /// null, so listeners can be swapped or cleared while updates run.
        /// </summary>
        private ILocationListener _locationListener;
        private ILocationErrorListener _errorListener;
        /// <summary>
        /// Null while stopped; IsRunning reads it.
        /// </summary>
        private HandlerThread _thread;

        /// <inheritdoc/>
        public bool IsRunning => _thread != null;

        /// <inheritdoc/>
        public bool IsEnabled => _locationManager.IsLocationEnabled;

        /// <summary>The provider asked for updates.</summary>
        protected virtual string GetProvider()
        {
            // Only enabled providers are considered, so the result is null when location is off or
            // no provider meets the fine accuracy, high power criteria.
            return _locationManager.GetBestProvider(new Criteria { Accuracy = Accuracy.Fine, PowerRequirement = Power.High }, true);
        }

        /// <inheritdoc/>
        public void SetLocationListener(ILocationListener listener)
        {
            _locationListener = listener;
        }

        /// <inheritdoc/>
        public void SetLocationErrorListener(ILocationErrorListener listener)
        {
            _errorListener = listener;
        }

        /// <inheritdoc/>
        public void ClearLocationListener()
        {
            _locationListener = null;
        }

        /// <inheritdoc/>
        public void ClearLocationErrorListener()
        {
            _errorListener = null;
        }

        /// <summary>
        /// Asks the best enabled provider for updates; with location off, reports a
        /// <see cref="LocationError.NotEnabled"/> error and returns false.
        /// </summary>
        public Task<bool> StartLocationListeningAsync()
        {
            var provider = GetProvider();
            // With no provider the failure goes to the error listener instead of throwing, and no
            // thread is started.
            if (string.IsNullOrEmpty(provider))
            {
                _errorListener?.OnLocationError(new LocationErrorMessage(LocationError.NotEnabled, "No location provider is enabled"));
                return Task.FromResult(false);
            }

            // A thread with its own looper receives the callbacks, so the caller's thread needs no
            // looper.
            _thread = new HandlerThread("Location updates");
            _thread.Start();
            // Updates come at most every 5000 ms, and a minimum distance of 0 means they are not
            // held back by how far the device moved.
            _locationManager.RequestLocationUpdates(provider, UPDATE_LOCATION_PERIOD, 0f, this, _thread.Looper);
            return Task.FromResult(true);
        }

        /// <inheritdoc/>
        public Task<bool> StopLocationListeningAsync()
        {
            // Updates are removed before the looper quits; if start never ran, the
            // null-conditional skips the thread.
            _locationManager.RemoveUpdates(this);
            _thread?.Looper.Quit();
            _thread = null;
            return Task.FromResult(true);
        }

        /// <inheritdoc/>
        public void OnLocationChanged(global::Android.Locations.Location location)
        {
            // Runs on the update thread; the Android fix is converted by the ToLocationEvent
            // extension before being handed on.
            _locationListener?.OnLocation(location.ToLocationEvent());
        }

        /// <inheritdoc/>
        public void OnProviderDisabled(string provider)
        {
            // A provider turned off while running is reported as NotEnabled, the same error as
            // having none at start; enabling and status changes are not reported.
            _errorListener?.OnLocationError(new LocationErrorMessage(LocationError.NotEnabled, $"Provider {provider} was disabled"));
        }

        /// <inheritdoc/>
        public void OnProviderEnabled(string provider)
        {
        }

        /// <inheritdoc/>
        public void OnStatusChanged(string provider, Availability status, Bundle extras)
        {
        }
    }
}
