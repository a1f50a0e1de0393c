namespace GarmeRia.Core.Storage
{
    /// <summary>
    /// The device's description attached to every log entry.
    /// </summary>
    public class DeviceInfo
    {
        /// <summary>
        /// The operating system's name.
        /// </summary>
        public string OS { get; set; }

        /// <summary>
        /// The operating system's version.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// The device maker.
        /// </summary>
        public string Manufacturer { get; set; }

        /// <summary>
        /// The device model.
        /// </summary>
        public string Model { get; set; }
    }
}
