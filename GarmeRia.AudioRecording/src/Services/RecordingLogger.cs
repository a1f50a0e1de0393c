using System;
using System.Collections.Generic;

namespace GarmeRia.AudioRecording.Services
{
    /// <summary>
    /// Keeps the recording steps of this run, so they can be stored with each call record.
    /// </summary>
    public static class RecordingLogger
    {
        private static readonly List<string> _logs = new List<string>();

        /// <summary>Adds a line with the time, level and exception message.</summary>
        public static void AddToLog(string message, string level = "info", Exception ex = null)
        {
            var line = $"{DateTime.UtcNow:O} [{level}] {message}" + (ex == null ? string.Empty : $" ({ex.Message})");
            lock (_logs)
            {
                _logs.Add(line);
            }
        }

        /// <summary>A copy of the lines so far.</summary>
        public static List<string> GetLogs()
        {
            lock (_logs)
            {
                return new List<string>(_logs);
            }
        }

        /// <summary>Removes all lines.</summary>
        public static void Clear()
        {
            lock (_logs)
            {
                _logs.Clear();
            }
        }
    }
}
