using System;
using System.Collections.Generic;

namespace GarmeRia.AudioRecording.Models
{
    /// <summary>
    /// How a call was recorded: the microphone used, the devices present and why it stopped.
    /// </summary>
    public class CallInfo
    {
        /// <summary>Id of the input device that recorded, -1 when unknown.</summary>
        public int inputId { get; set; }
        /// <summary>When recording started.</summary>
        public DateTime? startTimeUtc { get; set; }
        /// <summary>The devices present.</summary>
        public List<AudioInputOutput> inputOutput { get; set; }
        /// <summary>What stopped the recording.</summary>
        public string stopTrigger { get; set; }
    }
}
