namespace GarmeRia.AudioRecording
{
    /// <summary>
    /// Entry point of the shared recording library; the platform part calls Init once at start.
    /// </summary>
    public static class GarmeRiaAudioRecording
    {
        /// <summary>
        /// Starts a fresh recording log for this run of the app.
        /// </summary>
        public static void Init()
        {
            Services.RecordingLogger.Clear();
        }
    }
}
