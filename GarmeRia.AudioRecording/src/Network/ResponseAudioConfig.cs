using GarmeRia.Network.Common.Models;

namespace GarmeRia.AudioRecording.Network
{
    /// <summary>
    /// The call-recording settings the app saves as record.config for the recording service.
    /// </summary>
    public class ResponseAudioConfig : Response
    {
        /// <summary>
        /// The audio source to record from, e.g. VoiceCommunication.
        /// </summary>
        public string AudioSource { get; set; }

        /// <summary>
        /// Samples per second.
        /// </summary>
        public int SampleRate { get; set; }

        /// <summary>
        /// Encoding bit rate in bits per second.
        /// </summary>
        public int BitRate { get; set; }

        /// <summary>
        /// Number of audio channels.
        /// </summary>
        public int Channels { get; set; }

        /// <summary>
        /// The audio format, e.g. aac.
        /// </summary>
        public string Format { get; set; }
    }
}
