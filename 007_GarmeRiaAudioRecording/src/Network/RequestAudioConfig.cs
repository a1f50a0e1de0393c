using GarmeRia.Device.Services;
using GarmeRia.Network.Common.Models;

namespace GarmeRia.AudioRecording.Network
{
    /// <summary>
    /// Asks for the recording settings for this phone.
    /// </summary>
    public class RequestAudioConfig : Request<ResponseAudioConfig>
    {
        /// <summary>Request type.</summary>
        public const RequestType TYPE = RequestType.DataRead;

        /// <summary>Path.</summary>
        public const string PATH = "api/config/audioconfig";

        /// <summary>A request naming the phone's maker, model and OS version.</summary>
        public RequestAudioConfig(IDeviceInfo deviceInfo) : base(TYPE, PATH)
        {
            AddParameter("manufacturer", deviceInfo?.Manufacturer ?? string.Empty);
            AddParameter("model", deviceInfo?.Model ?? string.Empty);
            AddParameter("osVersion", deviceInfo?.OsVersion ?? string.Empty);
        }
    }
}
