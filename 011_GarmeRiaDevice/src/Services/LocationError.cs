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
        PermissionNotSet
    }
}
