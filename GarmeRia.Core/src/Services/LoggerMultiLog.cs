/*
 * Sends each log call to a list of loggers on a thread-pool task, so the caller returns before any
 * of them runs. Each call walks the list in order. The first logger that throws stops the rest for
 * that message, and the error is swallowed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GarmeRia.Core.Services
{
    public class LoggerMultiLog : ILogger
    {
        public List<ILogger> _loggers = new List<ILogger>();

        public void Add(ILogger logger)
        {
            // Duplicates are rejected by Equals, so a logger added twice writes once.
            if (!_loggers.Contains(logger))
            {
                _loggers.Add(logger);
            }
        }

        public bool Remove(ILogger logger)
        {
            if (_loggers.Contains(logger))
            {
                _loggers.Remove(logger);
            }
            // Returns true whether or not the logger was in the list.
            return true;
        }

        public void Write(LogSeverity severity, string message, Exception ex = null, IDictionary<string, object> extra = null)
        {
            // Not awaited. Each call runs as its own task, so separate messages can reach the
            // loggers in any order.
            Task.Run(() =>
            {
                try
                {
                    foreach (var l in _loggers)
                    {
                        l.Write(severity, message, ex, extra);
                    }
                }
                catch
                {
                    // ignored
                }
            });
        }

        public void WriteFormatted(LogSeverity severity, string format, params object[] args)
        {
            Task.Run(() =>
            {
                try
                {
                    foreach (var l in _loggers)
                    {
                        l.WriteFormatted(severity, format, args);
                    }
                }
                catch
                {
                    // ignored
                }
            });
        }
    }
}
