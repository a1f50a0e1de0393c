using GarmeRia.Device.Services;
using GarmeRia.Network.Common.Models;

namespace GarmeRia.AudioRecording.Network
{
    /// <summary>
    /// Asks the server for the call-recording settings that fit this device; the device's
    /// platform, manufacturer, model and OS version go as query parameters.
    /// </summary>
    public class RequestAudioConfig : Request<ResponseAudioConfig>
    {
        public const RequestType TYPE = RequestType.Get;
        public const string PATH = "api/config/audioconfig";

        /// <summary>
        /// Builds the request from the device's description.
        /// </summary>
        public RequestAudioConfig(IDeviceInfo deviceInfo) : base(TYPE, PATH)
        {
            AddParameter("platform", deviceInfo.Platform);
            AddParameter("manufacturer", deviceInfo.Manufacturer);
            AddParameter("model", deviceInfo.Model);
            AddParameter("osVersion", deviceInfo.OsVersion);
        }
    }
}
