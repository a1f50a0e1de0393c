using Android.Content;
using Android.Locations;
using Android.Provider;
using GarmeRia.Device.Services;

namespace GarmeRia.Device.Android.Services
{
    /// <summary>
    /// Single position fixes on Android; location settings come from the <see cref="LocationManager"/>.
    /// </summary>
    public class LocationRetrieverAndroid : LocationRetrieverBase
    {
        /// <inheritdoc/>
        public override bool IsLocationEnabled =>
            ((LocationManager)global::Android.App.Application.Context.GetSystemService(Context.LocationService)).IsLocationEnabled;

        /// <summary>
        /// Opens the device's location settings screen.
        /// </summary>
        public override bool OpenLocationSettings()
        {
            var intent = new Intent(Settings.ActionLocationSourceSettings);
            intent.AddFlags(ActivityFlags.NewTask);
            global::Android.App.Application.Context.StartActivity(intent);
            return true;
        }
    }
}
