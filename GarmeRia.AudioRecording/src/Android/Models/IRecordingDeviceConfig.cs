using Android.Media;

namespace GarmeRia.AudioRecording.Android.Models
{
    /// <summary>
    /// How a phone records: source, container, encoder and bit rate.
    /// </summary>
    public interface IRecordingDeviceConfig
    {
        /// <summary>Name of the profile.</summary>
        string ConfigName { get; }

        /// <summary>Version of the profile.</summary>
        int ConfigVersion { get; }

        /// <summary>Bit rate.</summary>
        BitRate GetBitRate();

        /// <summary>Encoder.</summary>
        AudioEncoder GetAudioEncoder();

        /// <summary>Source.</summary>
        AudioSource GetAudioSource();

        /// <summary>File extension without the dot.</summary>
        string GetFormatExtension();

        /// <summary>MIME type.</summary>
        string GetMemeType();

        /// <summary>Container.</summary>
        OutputFormat GetOutputFormat();
    }
}
