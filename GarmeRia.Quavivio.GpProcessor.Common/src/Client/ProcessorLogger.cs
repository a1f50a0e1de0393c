using System.Diagnostics;

namespace GarmeRia.Quavivio.GpProcessor.Common.Client
{
    /// <summary>
    /// Writes the processor's log lines to the trace listeners.
    /// </summary>
    public class ProcessorLogger
    {
        /// <summary>
        /// Writes message, formatted with args when there are any.
        /// </summary>
        public void Log(string message, LogSeverity severity = LogSeverity.Info, params object[] args)
        {
            Trace.WriteLine((args.Length > 0 ? string.Format(message, args) : message), severity.ToString());
        }
    }
}
