using System;

namespace GarmeRia.AudioRecording.Android.Models
{
    /// <summary>
    /// Records audio into one file at a time.
    /// </summary>
    public interface IRecorder
    {
        /// <summary>Whether it is recording.</summary>
        bool IsRecording { get; }

        /// <summary>When the recording started, in UTC.</summary>
        DateTime? StartTime { get; }

        /// <summary>MIME type of the file.</summary>
        string GetMemeType();

        /// <summary>Starts recording to the path plus the format's extension; false when it could not start.</summary>
        bool Start(string filePath);

        /// <summary>Stops and returns the file written, or null when nothing was recording.</summary>
        string Stop();
    }
}
