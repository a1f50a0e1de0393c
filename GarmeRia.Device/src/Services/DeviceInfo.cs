namespace GarmeRia.Device.Services
{
    /// <summary>
    /// The device details added to the log data: operating system, its version, maker and model.
    /// </summary>
    public class DeviceInfo
    {
        /// <summary>The operating system.</summary>
        public string OS { get; set; }

        /// <summary>The operating system's version.</summary>
        public string Version { get; set; }

        /// <summary>The maker.</summary>
        public string Manufacturer { get; set; }

        /// <summary>The model.</summary>
        public string Model { get; set; }
    }
}
