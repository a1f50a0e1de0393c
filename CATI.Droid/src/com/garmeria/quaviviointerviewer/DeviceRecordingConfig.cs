/*
 * Fixed device recording settings, named "HardCoded" at version 1: AAC audio from the
 * voice-recognition source at a very low bit rate, in a 3GPP container.
 */
using Android.Media;
using GarmeRia.AudioRecording.Android.Models;

namespace com.garmeria.quaviviointerviewer
{
    public class DeviceRecordingConfig: IRecordingDeviceConfig
    {
        public string ConfigName => "HardCoded";

        public int ConfigVersion => 1;

        public BitRate GetBitRate()
        {
            return BitRate.VeryLow;
        }

        public AudioEncoder GetAudioEncoder()
        {
            return AudioEncoder.Aac;
        }

        public AudioSource GetAudioSource()
        {
            return AudioSource.VoiceRecognition;
        }

        public string GetFormatExtension()
        {
            // The extension, the MIME type below and the output format all describe 3GPP, so they
            // must be changed together.
            return "3gp";
        }

        public string GetMemeType()
        {
            return "audio/3gpp";
        }

        public OutputFormat GetOutputFormat()
        {
            return OutputFormat.ThreeGpp;
        }
    }
}
