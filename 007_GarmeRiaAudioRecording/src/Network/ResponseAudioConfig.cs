using GarmeRia.Network.Common.Models;

namespace GarmeRia.AudioRecording.Network
{
    /// <summary>
    /// Recording settings from the server, saved as record.config.
    /// </summary>
    public class ResponseAudioConfig : Response
    {
        /// <summary>Audio source name.</summary>
        public string AudioSource { get; set; }
        /// <summary>Samples per second.</summary>
        public int SampleRate { get; set; }
        /// <summary>Bits per second.</summary>
        public int BitRate { get; set; }
        /// <summary>Channels.</summary>
        public int Channels { get; set; }
        /// <summary>Format name.</summary>
        public string Format { get; set; }
    }
}
