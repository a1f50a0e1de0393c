namespace GarmeRia.AudioRecording.Models
{
    /// <summary>
    /// What a survey's audio-record action asks of the call recorder.
    /// </summary>
    public enum SurveyRecordingAction
    {
        /// <summary>Start recording the call.</summary>
        Start,

        /// <summary>Stop recording the call.</summary>
        Stop
    }
}
