// Stand-in for Android.Gms.Common.GoogleApiAvailability: whether Google Play services are present is set by the host (present by default).
namespace Android.Gms.Common
{
    /// <summary>
    /// Checks for Google Play services.
    /// </summary>
    public class GoogleApiAvailability : Java.Lang.Object
    {
        /// <summary>The shared instance.</summary>
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        /// <summary>The result every check gives (set by the host).</summary>
        public int Availability { get; set; } = ConnectionResult.Success;

        /// <summary>Whether Play services can be used.</summary>
        public int IsGooglePlayServicesAvailable(Android.Content.Context context)
        {
            return Availability;
        }

        /// <summary>Whether the user can fix the problem (by installing or updating).</summary>
        public bool IsUserResolvableError(int errorCode)
        {
            return errorCode == ConnectionResult.ServiceMissing || errorCode == ConnectionResult.ServiceVersionUpdateRequired || errorCode == ConnectionResult.ServiceDisabled;
        }

        /// <summary>The name of an error code.</summary>
        public string GetErrorString(int errorCode)
        {
            switch (errorCode)
            {
                case ConnectionResult.Success:
                    return "SUCCESS";
                case ConnectionResult.ServiceMissing:
                    return "SERVICE_MISSING";
                case ConnectionResult.ServiceVersionUpdateRequired:
                    return "SERVICE_VERSION_UPDATE_REQUIRED";
                case ConnectionResult.ServiceDisabled:
                    return "SERVICE_DISABLED";
                default:
                    return "UNKNOWN_ERROR_CODE(" + errorCode + ")";
            }
        }
    }
}
