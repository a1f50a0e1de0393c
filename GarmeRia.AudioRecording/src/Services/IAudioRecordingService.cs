using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GarmeRia.AudioRecording.Services
{
    /// <summary>
    /// Records the audio of a call into a file.
    /// </summary>
    public interface IAudioRecordingService
    {
        /// <summary>Whether a recording is running.</summary>
        bool IsRecording { get; }

        /// <summary>Whether recording goes through the accessibility service (which the user must turn on).</summary>
        bool UsesAccessibilityService { get; }

        /// <summary>Whether the app may record now.</summary>
        bool CanRecord();

        /// <summary>The MIME type of the files written.</summary>
        string GetMemeType();

        /// <summary>When the running (or last) recording started, in UTC.</summary>
        DateTime? GetStartTime();

        /// <summary>Facts about the audio devices ("Devices", "ActiveIds", "Reason").</summary>
        IDictionary<string, object> GetPlatformData();

        /// <summary>Asks the user for the recording permission.</summary>
        Task RequestRecordAccessAsync();

        /// <summary>Sets data kept with the recording.</summary>
        void SetExtraData(IDictionary<string, string> extraData);

        /// <summary>The data kept with the recording.</summary>
        IDictionary<string, string> GetExtraData();

        /// <summary>The path of the last file written.</summary>
        string GetRecentRecordingPath();

        /// <summary>Starts recording to the path (the extension is added by the recorder).</summary>
        bool StartRecord(string filePath, IDictionary<string, string> extraData);

        /// <summary>Stops recording and returns the path of the file written, or null.</summary>
        string StopRecord();
    }
}
