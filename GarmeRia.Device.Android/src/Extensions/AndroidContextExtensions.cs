/*
 * Reports whether Google Play Services can be used on the device, returning true only when the
 * availability check gives Success. A problem the user can resolve is logged as a warning with its
 * code and error text. Any other result returns false without a log.
 */
using Android.Content;
using Android.Gms.Common;

namespace GarmeRia.Device.Android.Extensions
{
    public static class AndroidContextExtensions
    {
        public static bool IsGooglePlayServicesInstalled (this Context context)
        {
            var queryResult = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable (context);
            if (queryResult == ConnectionResult.Success) {
                return true;
            } else if (GoogleApiAvailability.Instance.IsUserResolvableError (queryResult)) {
                var errorString = GoogleApiAvailability.Instance.GetErrorString (queryResult);
                string errorMsg = $"There is a problem with Google Play Services on this device: {queryResult} - {errorString}";
                Core.Log.Warning(errorMsg);
            }

            return false;
        }
    }
}
