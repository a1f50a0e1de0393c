namespace GarmeRia.Device.Services
{
    /// <summary>
    /// Potentital issues with location service on device
    /// </summary>
    public enum LocationError
    {
        /// <summary>
        /// No issues detected
        /// </summary>
        Success,

        /// <summary>
        /// Device does not support location services (GPS, Cell Towers, Wifi Geolocation, etc) 
        /// </summary>
        NotSupported,

        /// <summary>
        /// Device does not have location services available
        /// </summary>
        NotEnabled,

        /// <summary>
        /// Application has not been
        /// </summary>
        PermissionNotSet,

        /// <summary>The name the interview screens use for <see cref="NotSupported"/>.</summary>
        NoSupport = NotSupported,

        /// <summary>The name the interview screens use for <see cref="NotEnabled"/>.</summary>
        NotSetup = NotEnabled,

        /// <summary>The name the interview screens use for <see cref="PermissionNotSet"/>.</summary>
        NoPermissions = PermissionNotSet,

        /// <summary>The wait for a fix was cancelled before one came.</summary>
        NoData,

        /// <summary>The location service could not be started.</summary>
        ServiceDisabled,

        /// <summary>No fix came in time.</summary>
        TimedOut,

        /// <summary>No location service is available.</summary>
        NoService,

        /// <summary>Any other failure.</summary>
        Unknown,

        /// <summary>The app may not use the location service.</summary>
        Unauthorized,

        /// <summary>The name the profile screen uses for <see cref="Success"/>.</summary>
        None = Success,

        /// <summary>The name the profile screen uses for <see cref="PermissionNotSet"/>.</summary>
        PermissionDenied = PermissionNotSet,

        /// <summary>The name the profile screen uses for <see cref="NotSupported"/>.</summary>
        Uri = NotSupported,

        /// <summary>The name the profile screen uses for <see cref="NotEnabled"/>.</summary>
        IsServiceOff = NotEnabled,

        /// <summary>The name the profile screen uses for <see cref="ServiceDisabled"/>.</summary>
        ServiceConnError = ServiceDisabled,

        /// <summary>The name the profile screen uses for <see cref="NoService"/>.</summary>
        Unavailable = NoService,

        /// <summary>The name the profile screen uses for <see cref="Unknown"/>.</summary>
        Other = Unknown,

        /// <summary>The name the profile screen uses for <see cref="TimedOut"/>.</summary>
        DoorNumberError = TimedOut
    }
}
