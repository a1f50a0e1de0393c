using GarmeRia.Quavivio.GpProcessor.Common.Client;

namespace GarmeRia.Package.Survey.Services
{
    /// <summary>
    /// The address LocVox found, or why there is none.
    /// </summary>
    public class LocVoxAddressResult
    {
        /// <summary>
        /// The address; null when none was found.
        /// </summary>
        public MobileAddressInfo MobileAddressInfo { get; set; }

        /// <summary>
        /// Why no address was found; null when one was.
        /// </summary>
        public string ErrorMessage { get; set; }
    }
}
