// Stand-in for the Android.Locations part of Mono.Android: positions are set by the host and passed to the listeners on their loopers.
using System.Collections.Generic;

namespace Android.Locations
{
    /// <summary>
    /// A position fix.
    /// </summary>
    public class Location : Java.Lang.Object
    {
        /// <summary>A fix from a provider.</summary>
        public Location(string provider)
        {
            Provider = provider;
        }

        /// <summary>The provider.</summary>
        public string Provider { get; }
        /// <summary>Latitude in degrees.</summary>
        public double Latitude { get; set; }
        /// <summary>Longitude in degrees.</summary>
        public double Longitude { get; set; }
        /// <summary>Accuracy in metres.</summary>
        public float Accuracy { get; set; }
        /// <summary>Time of the fix in nanoseconds since boot.</summary>
        public long ElapsedRealtimeNanos { get; set; }
    }

    /// <summary>Accuracy requirements.</summary>
    public enum Accuracy
    {
        /// <summary>None.</summary>
        NoRequirement = 0,
        /// <summary>Fine.</summary>
        Fine = 1,
        /// <summary>Coarse.</summary>
        Coarse = 2,
    }

    /// <summary>Power requirements.</summary>
    public enum Power
    {
        /// <summary>None.</summary>
        NoRequirement = 0,
        /// <summary>Low.</summary>
        Low = 1,
        /// <summary>Medium.</summary>
        Medium = 2,
        /// <summary>High.</summary>
        High = 3,
    }

    /// <summary>Provider availability.</summary>
    public enum Availability
    {
        /// <summary>Out of service.</summary>
        OutOfService = 0,
        /// <summary>Temporarily unavailable.</summary>
        TemporarilyUnavailable = 1,
        /// <summary>Available.</summary>
        Available = 2,
    }

    /// <summary>
    /// What a provider must offer.
    /// </summary>
    public class Criteria : Java.Lang.Object
    {
        /// <summary>Overall accuracy.</summary>
        public Accuracy Accuracy { get; set; }
        /// <summary>Horizontal accuracy.</summary>
        public Accuracy HorizontalAccuracy { get; set; }
        /// <summary>Vertical accuracy.</summary>
        public Accuracy VerticalAccuracy { get; set; }
        /// <summary>Speed accuracy.</summary>
        public Accuracy SpeedAccuracy { get; set; }
        /// <summary>Bearing accuracy.</summary>
        public Accuracy BearingAccuracy { get; set; }
        /// <summary>Power use.</summary>
        public Power PowerRequirement { get; set; }
        /// <summary>Needs altitude.</summary>
        public bool AltitudeRequired { get; set; }
        /// <summary>Needs bearing.</summary>
        public bool BearingRequired { get; set; }
        /// <summary>Needs speed.</summary>
        public bool SpeedRequired { get; set; }
        /// <summary>May cost money.</summary>
        public bool CostAllowed { get; set; }
    }

    /// <summary>
    /// Hears position fixes.
    /// </summary>
    public interface ILocationListener
    {
        /// <summary>Called with a new fix.</summary>
        void OnLocationChanged(Location location);
        /// <summary>Called when a provider is turned off.</summary>
        void OnProviderDisabled(string provider);
        /// <summary>Called when a provider is turned on.</summary>
        void OnProviderEnabled(string provider);
        /// <summary>Called when a provider's availability changes.</summary>
        void OnStatusChanged(string provider, Availability status, Android.OS.Bundle extras);
    }

    /// <summary>
    /// The device's location providers; the host sets whether location is on and reports fixes.
    /// </summary>
    public class LocationManager : Java.Lang.Object
    {
        /// <summary>Satellite provider.</summary>
        public const string GpsProvider = "gps";
        /// <summary>Fused provider (satellite, Wi-Fi and cell combined).</summary>
        public const string FusedProvider = "fused";
        /// <summary>Network provider.</summary>
        public const string NetworkProvider = "network";

        private readonly Dictionary<ILocationListener, Android.OS.Handler> _listeners = new Dictionary<ILocationListener, Android.OS.Handler>();

        /// <summary>Whether location is on (set by the host).</summary>
        public bool IsLocationEnabled { get; set; } = true;

        /// <summary>The provider that best meets the criteria: satellite for fine accuracy, else network.</summary>
        public string GetBestProvider(Criteria criteria, bool enabledOnly)
        {
            if (enabledOnly && !IsLocationEnabled)
            {
                return null;
            }

            return criteria.Accuracy == Accuracy.Fine ? GpsProvider : NetworkProvider;
        }

        /// <summary>Sends fixes to a listener on a looper.</summary>
        public void RequestLocationUpdates(string provider, long minTimeMs, float minDistanceM, ILocationListener listener, Android.OS.Looper looper)
        {
            lock (_listeners)
            {
                _listeners[listener] = new Android.OS.Handler(looper);
            }
        }

        /// <summary>Stops sending fixes to a listener.</summary>
        public void RemoveUpdates(ILocationListener listener)
        {
            lock (_listeners)
            {
                _listeners.Remove(listener);
            }
        }

        /// <summary>Reports a fix (called by the host) to every listener while location is on.</summary>
        public void ReportLocation(Location location)
        {
            if (!IsLocationEnabled)
            {
                return;
            }

            lock (_listeners)
            {
                foreach (var entry in _listeners)
                {
                    var listener = entry.Key;
                    entry.Value.Post(() => listener.OnLocationChanged(location));
                }
            }
        }
    }
}

namespace Android.Nfc
{
    /// <summary>
    /// Stand-in marker: the code names this namespace in a using directive but takes no type from it.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}
