namespace GarmeRia.AudioRecording.Android.Models
{
    /// <summary>
    /// Where the recorder writes its files.
    /// </summary>
    public enum RecordingLocation
    {
        /// <summary>At the path the caller gives (the app's recording folder).</summary>
        RecordingDirectory,
    }
}
