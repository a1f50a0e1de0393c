/*
 * Runs device location tracking on top of one backend shared by every instance: the fused Play
 * Services provider when available, otherwise Android's LocationManager. Starting the service
 * attaches this instance as the backend's location and error listener. Each callback caches the
 * latest fix or error in static fields, raises the matching event and forwards the message to the
 * messaging service. Callers can read the cached values directly, or ask for a location on demand
 * when none is cached yet.
 */
using System;
using System.Threading.Tasks;
using GarmeRia.Device.Android.Extensions;
using GarmeRia.Device.Extensions;
using GarmeRia.Device.Services;
using Android.Content;
using GarmeRia.Messaging.Common.Services;

namespace GarmeRia.Device.Android.Services
{
    using Device = GarmeRia.Device.Models;

    public class LocationServiceAndroid
        : LocationRetrieverAndroid, ILocationService, ILocationListener, ILocationErrorListener
    {
        /// <summary>
        /// Guards the one-time choice of backend in the constructor.
        /// </summary>
        private static object _locationServiceLock = new object();
        /// <summary>
        /// The latest error and fix are static, so every instance sees the same values.
        /// </summary>
        private static Device.LocationErrorMessage _locationErrorEvent = null;
        private static Device.LocationMessage _locationEvent = null;
        private static ILocationServiceLocation _locationServiceLocation;
        private IMessagingService _msgService;
        public bool IsServiceRunning => _locationServiceLocation?.IsRunning ?? false;
        public override bool IsLocationEnabled => _locationServiceLocation?.IsEnabled ?? false;
        public event EventHandler<Device.LocationMessage> LocationMessageHandler;
        public event EventHandler<Device.LocationErrorMessage> LocationErrorMessageHandler;
        public LocationServiceAndroid()
        {
            lock (_locationServiceLock)
            {
                // Ensure that only one real implementation of ILocationServiceLocation is instanciated.
                if (_locationServiceLocation == null)
                {
                    // The Play Services check picks the backend once per process, though
                    // StartServiceAsync may still replace it later.
                    if (global::Android.App.Application.Context.IsGooglePlayServicesInstalled())
                    {
                        Core.Log.Info($"Using {nameof(LocationServiceLocationServicesFused)}");
                        _locationServiceLocation = new LocationServiceLocationServicesFused();
                    }
                    else
                    {
                        Core.Log.Info($"Using {nameof(LocationServiceLocationManager)}");
                        _locationServiceLocation = new LocationServiceLocationManager();
                    }
                }
            }
        }
        public async Task<bool> StartServiceAsync(IMessagingService msgService = null)
        {
            if (IsServiceRunning)
            {
                return true;
            }

            var success = true;
            // A null argument keeps the messaging service from an earlier start.
            _msgService = msgService ?? _msgService;
            _locationServiceLocation.SetLocationListener(this);
            _locationServiceLocation.SetLocationErrorListener(this);
            success = await _locationServiceLocation.StartLocationListeningAsync();
            // Only a failed fused backend is replaced. The retry runs against LocationManager,
            // which is not fused, so the recursion happens at most once and its result is returned
            // as it is.
            if (!success && _locationServiceLocation is LocationServiceLocationServicesFused)
            {
                // Cannot get GPServicesLocation to start, so we will switch to the native implementation and start it up.
                Core.Log.Error($"Switching from {nameof(LocationServiceLocationServicesFused)} to {nameof(LocationServiceLocationManager)} because StartLocationListeningAsync failed.");
                _locationServiceLocation = new LocationServiceLocationManager();
                return await StartServiceAsync(msgService);
            }

            return success;
        }

        public async Task<bool> StopServiceAsync()
        {
            if (!IsServiceRunning)
            {
                return true;
            }

            bool success;
            success = await _locationServiceLocation.StopLocationListeningAsync();
            // Listeners are detached only after a successful stop, so if the stop fails this
            // instance keeps receiving callbacks.
            if (success)
            {
                _locationServiceLocation.ClearLocationErrorListener();
                _locationServiceLocation.ClearLocationListener();
            }

            return success;
        }

        public Device.LocationErrorMessage GetLastLocationErrorEvent()
        {
            return _locationErrorEvent;
        }
        public Device.LocationMessage GetLastLocationEvent()
        {
            return _locationEvent;
        }

        public async Task<Device.LocationMessage> GetLastLocationEventAsync(TimeSpan? timeout,
            bool requestIfMissing = true, string guid = null)
        {
            if (string.IsNullOrEmpty(guid))
            {
                guid = Guid.NewGuid().ToString();
            }

            // A new request is made only when no fix is cached, and a cached fix is returned
            // whatever its age. On failure the error is stored and null is returned, because no
            // fix was cached.
            if ((_locationEvent == null) && requestIfMissing)
            {
                var resp =
                    await GetLocationAsync(LocationAccuracy.Default, timeout, cancellationToken: null);
                if (resp.IsSuccess())
                {
                    _locationEvent = resp.ToLocationEvent();
                }
                else
                {
                    _locationErrorEvent = resp.ToLocationErrorEvent();
                }
            }

            return _locationEvent;
        }
        public void OnLocation(Device.LocationMessage location)
        {
            // Stores, raises and sends in that order. Sending is skipped while no messaging
            // service has been supplied.
            _locationEvent = location;
            LocationMessageHandler?.Invoke(this, location);
            _msgService?.Send(message: location);
        }

        public void OnLocationError(Device.LocationErrorMessage error)
        {
            Core.Log.Warning("LocationError " + error.Error.ToString());
            _locationErrorEvent = error;
            LocationErrorMessageHandler?.Invoke(this, error);
            _msgService?.Send(message: error);
        }
    }
}
