using Android.Locations;

namespace GarmeRia.Device.Android.Services
{
    /// <summary>
    /// Position updates from the fused provider (GPS, Wi-Fi and cell combined), used when Google
    /// Play services are on the device.
    /// </summary>
    public class LocationServiceLocationServicesFused : LocationServiceLocationManager
    {
        /// <summary>The fused provider, while location is switched on.</summary>
        protected override string GetProvider()
        {
            return IsEnabled ? LocationManager.FusedProvider : null;
        }
    }
}
