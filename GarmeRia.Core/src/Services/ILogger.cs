using System;
using System.Collections.Generic;

namespace GarmeRia.Core.Services
{
    /// <summary>
    /// The numeric order runs from least to most severe.
    /// </summary>
    public enum LogSeverity
    {
        Highlight = 0,
        Info = 1,
        Warning = 2,
        Error = 3,
        Critical = 4,
        /// <summary>Nothing is written at this severity.</summary>
        None = 5,
        /// <summary>Same as <see cref="Highlight"/>.</summary>
        Verbose = Highlight,
        /// <summary>Same as <see cref="Highlight"/>.</summary>
        Debug = Highlight,
        /// <summary>Same as <see cref="Highlight"/>.</summary>
        DEBUG = Highlight,
        /// <summary>Same as <see cref="Warning"/>.</summary>
        Warn = Warning
    }

    public interface ILogger
    {
        void Write(LogSeverity severity, string message, Exception ex = null, IDictionary<string, object> extra = null);
        void WriteFormatted(LogSeverity severity, string format, params object[] args);
    }
}
