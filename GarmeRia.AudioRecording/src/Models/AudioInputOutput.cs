namespace GarmeRia.AudioRecording.Models
{
    /// <summary>
    /// An audio device of the phone, as sent to the server with the call info.
    /// </summary>
    public class AudioInputOutput
    {
        /// <summary>Device id.</summary>
        public int id { get; set; }
        /// <summary>Direction.</summary>
        public InputType inputType { get; set; }
        /// <summary>Platform type code.</summary>
        public int sourceId { get; set; }
        /// <summary>Readable type.</summary>
        public string sourceString { get; set; }
        /// <summary>Device address.</summary>
        public string address { get; set; }
        /// <summary>Product name.</summary>
        public string product { get; set; }
        /// <summary>Formatted product name.</summary>
        public string productFormatted { get; set; }
        /// <summary>Whether the device was seen in use by the recording.</summary>
        public bool useDetected { get; set; }
    }
}
