using System;
using System.Collections.Generic;

namespace GarmeRia.AudioRecording.Models
{
    /// <summary>
    /// One call recording of an interview, kept in the survey's client data.
    /// </summary>
    public class CallRecordData
    {
        /// <summary>The interview.</summary>
        public string UserPollStateId { get; set; }
        /// <summary>The upload id (the file name without extension).</summary>
        public string UploadData { get; set; }
        /// <summary>Folder of the file.</summary>
        public string FileDir { get; set; }
        /// <summary>File name.</summary>
        public string FileName { get; set; }
        /// <summary>MIME type.</summary>
        public string MemeType { get; set; }
        /// <summary>When recording started.</summary>
        public DateTime? RecordingStartedAtUtc { get; set; }
        /// <summary>Phone model.</summary>
        public string DeviceModel { get; set; }
        /// <summary>OS version.</summary>
        public string DeviceVersion { get; set; }
        /// <summary>Phone maker.</summary>
        public string DeviceManufacturer { get; set; }
        /// <summary>The start.</summary>
        public RecordingAction StartAction { get; set; }
        /// <summary>The stop.</summary>
        public RecordingAction StopAction { get; set; }
        /// <summary>Audio device facts.</summary>
        public IDictionary<string, object> PlatformData { get; set; }
        /// <summary>The recording log at the time.</summary>
        public List<string> RecordingLogs { get; set; }
    }
}
