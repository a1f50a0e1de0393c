/*
 * Adapts the app's accessibility service singleton to the location interfaces. Each query fetches
 * the current instance through the LocationService property and forwards the call, returning null,
 * false or "not running" when no instance exists. Starting and stopping use static calls instead,
 * so they work even before an instance exists.
 */
using Android.App;
using Android.Content;
using Android.Nfc;
using com.garmeria.quaviviointerviewer;
using GarmeRia.Core;
using GarmeRia.Device.Services;
using GarmeRia.Messaging.Common.Services;
using System;
using System.Threading.Tasks;

namespace CATI.Droid.Services
{
    /// <summary>
    /// The abstraction of the Android service that provides the device location
    /// </summary>
    public class AppLocationServiceAbstraction : ILocationService, ILocationRetriever
    {
        /// <summary>
        /// Read again on every access, so callers always reach whichever instance exists at that
        /// moment. It may be null.
        /// </summary>
        private AppAccessibilityService LocationService { get => AppAccessibilityService.GetInstance(); }

        public event EventHandler<LocationEvent> LocationEventHandler;
        public event EventHandler<LocationErrorEvent> LocationErrorEventHandler;


        /// <summary>
        /// Reports false rather than throwing when the instance is missing.
        /// </summary>
        public bool IsServiceRunning => LocationService?.IsLocationServiceRunning ?? false;

        public LocationErrorEvent GetLastLocationErrorEvent()
        {
            if (LocationService != null) return LocationService.GetLastLocationErrorEvent();
            return null;
        }

        public LocationEvent GetLastLocationEvent()
        {
            if (LocationService != null) return LocationService.GetLastLocationEvent();
            return null;
        }

        public async Task<LocationEvent> GetLastLocationEventAsync()
        {
            if (LocationService != null) return await LocationService.GetLasLocationEventAsync();
            return null;
        }

        public async Task<LocationResponse> GetLocationAsync(LocationAccuracy accuracy = LocationAccuracy.High)
        {
            // Unlike the other forwarders, this one logs an error when the service is missing
            // before it returns null.
            if (LocationService != null) return await LocationService.GetLasLocationAsync(accuracy);
            Log.Error("Requesting AppLocationServiceAbstraction.GetLocationAsync but the service is not available");
            return null;
        }

        public bool OpenLocationSettings()
        {
            if (LocationService != null) return LocationService.OpenLocationSettings();
            return false;
        }

        public async Task<bool> StartServiceAsync(IMessagingService msgService = null)
        {
            // Task.Delay(0) completes at once, so the start request runs synchronously. The method
            // returns true whatever the start call does.
            await Task.Delay(0);
            AppAccessibilityService.StartLocationAsService(msgService);
            return true;
        }

        public async Task<bool> StopServiceAsync()
        {
            await Task.Delay(0);
            // Same pattern as StartServiceAsync: it runs synchronously and always returns true.
            AppAccessibilityService.StopLocationAsService();
            return true;
        }
    }
}
