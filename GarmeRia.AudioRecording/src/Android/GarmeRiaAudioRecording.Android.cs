using GarmeRia.AudioRecording;

namespace GarmeRia.AudioRecording.Android
{
    /// <summary>
    /// Platform entry point; it only forwards to the shared GarmeRiaAudioRecording.Init, so host
    /// apps call this once instead of the shared one.
    /// </summary>
    public static class GarmeRiaAudioRecordingAndroid
    {
        public static void Init()
        {
            GarmeRiaAudioRecording.Init();
        }
    }
}
