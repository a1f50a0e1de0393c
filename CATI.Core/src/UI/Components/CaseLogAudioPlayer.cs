using GarmeRia.AudioRecording.Services;
using GarmeRia.Device.Services;

namespace CATI.Core.UI.Components
{
    /// <summary>
    /// The player of one recording of a case log entry: the media service that plays it, the
    /// device it plays on, and the recording's address.
    /// </summary>
    public class CaseLogAudioPlayer
    {
        /// <summary>
        /// A player for the recording at <paramref name="uri"/>.
        /// </summary>
        public CaseLogAudioPlayer(IMediaService mediaService, IDeviceService deviceService, string uri)
        {
            MediaService = mediaService;
            DeviceService = deviceService;
            Uri = uri;
        }

        /// <summary>The service that plays the recording.</summary>
        public IMediaService MediaService { get; }

        /// <summary>The device the recording plays on.</summary>
        public IDeviceService DeviceService { get; }

        /// <summary>The recording's address.</summary>
        public string Uri { get; }

        /// <summary>
        /// Whether the screen showing the player is on display; cleared when it goes away.
        /// </summary>
        public bool IsApearing { get; set; }
    }
}
