namespace GarmeRia.Device.Services
{
    /// <summary>
    /// Accuracy level of the device's location service
    /// </summary>
    public enum LocationAccuracy
    {
        /// <summary>
        /// Best available location
        /// </summary>
        Best,

        /// <summary>
        /// Within 100 meters
        /// </summary>
        High,

        /// <summary>
        /// Accuracy value not gaurenteed
        /// </summary>
        Medium,

        /// <summary>
        /// within one kilometer; may use cell towers and wifi.
        /// Note: This setting prevents the use of GPS.        
        /// </summary>
        Low,

        /// <summary>
        /// Inaccurate location, within 3000 meters.
        /// </summary>
        Worst,

        /// <summary>
        /// Recommended level of location acquiring
        /// </summary>
        Default
    }
}
