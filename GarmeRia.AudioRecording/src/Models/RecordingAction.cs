namespace GarmeRia.AudioRecording.Models
{
    /// <summary>
    /// A start or stop of a recording and whether it worked.
    /// </summary>
    public class RecordingAction
    {
        /// <summary>"Start" or "Stop".</summary>
        public string Action { get; set; }
        /// <summary>Whether it worked.</summary>
        public bool Success { get; set; }
        /// <summary>Why, when it did not.</summary>
        public string Message { get; set; }
    }
}
