using System;

namespace GarmeRia.AudioRecording.Android.Models
{
    /// <summary>
    /// Log Item class.  Primarily used to send back
    /// log messages to external applications via a callback.
    ///
    /// Use this in conjunction with GarmeRia.Core.Log
    /// </summary>
    public class LogItem
    {
        /// <summary>
        /// Level is a free string, not an enum, so callers can pass the level name as written.
        /// </summary>
        public string Message { get; set; }
        public DateTime Date { get; set; }
        public string Level { get; set; }
        /// <summary>
        /// ExceptionMessage is kept separately so a callback can show the text without handling the
        /// Exception object.
        /// </summary>
        public string? ExceptionMessage { get; set; }
        public Exception? ErrorException { get; set; }
    }
}
