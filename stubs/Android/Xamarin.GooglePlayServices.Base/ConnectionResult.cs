// Stand-in for Android.Gms.Common.ConnectionResult: the result codes.
namespace Android.Gms.Common
{
    /// <summary>
    /// Result codes of a Play services check.
    /// </summary>
    public static class ConnectionResult
    {
        /// <summary>Play services are usable.</summary>
        public const int Success = 0;
        /// <summary>Not installed.</summary>
        public const int ServiceMissing = 1;
        /// <summary>Too old.</summary>
        public const int ServiceVersionUpdateRequired = 2;
        /// <summary>Disabled.</summary>
        public const int ServiceDisabled = 3;
    }
}
