/*
 * Formats log messages and writes them to the console. LogSeverityExtensions turns a severity into
 * a label and builds the final text: a "Label: " header, the message with any extra key/value
 * pairs, and the exception's property dump as a footer. LoggerConsole writes that text with
 * Console.WriteLine and swallows any failure, so a log call does not throw to its caller.
 */
using System;
using System.Collections.Generic;
using System.Text;
using GarmeRia.Core.Extensions;

namespace GarmeRia.Core.Services
{
    public static class LogSeverityExtensions
    {
        /// <summary>
        /// None has no entry and maps to "Unknown". Aliases such as Debug share Highlight's entry
        /// because they have the same value.
        /// </summary>
        private readonly static Dictionary<LogSeverity, string> _severityMap = new Dictionary<LogSeverity, string>()
        {
            { LogSeverity.Critical, "Critical" },
            { LogSeverity.Error, "Error" },
            { LogSeverity.Warning, "Warn" },
            { LogSeverity.Info, "Info" },
            { LogSeverity.Highlight, "Verbose" }
        };
        public static string GetDisplayString(this LogSeverity severity)
        {
            if (_severityMap.ContainsKey(severity))
            {
                return _severityMap[severity];
            }
            return "Unknown";
        }

        public static string GetMessage(this LogSeverity severity, string message, Exception ex, IDictionary<string, object> extra)
        {
            string header = GetMessageHeader(severity);

            var message_builder = new StringBuilder()
                                        .Append(message);
            if (extra != null)
            {
                // Extras come out as ":\n\t; k1 v1; k2 v2". A null value makes ToString throw, and
                // LoggerConsole's catch then drops the whole line.
                message_builder.Append(":\n\t");
                foreach (var k in extra.Keys)
                {
                    message_builder.Append("; ")
                        .Append(k)
                        .Append(" ")
                        .Append(extra[k].ToString());
                }
            }

            string footer = GetMessageFooter(ex);
            return header + message_builder.ToString() + footer;
        }

        public static string GetMessgeFormatted(this LogSeverity severity, string format, params object[] args)
        {
            string header = GetMessageHeader(severity);
            // The header is added in front of the format string, so its text goes through
            // string.Format too; the labels hold no braces.
            return string.Format(header + format, args);
        }

        public static string GetMessageHeader(LogSeverity severity)
        {
            return GetDisplayString(severity) + ": ";
        }

        public static string GetMessageFooter(Exception ex)
        {
            return ex != null ? "\n" + ex.GetDetails() : string.Empty;
        }
    }

    public class LoggerConsole : ILogger
    {
        protected string _key;
        public void SetLogKey(string key)
        {
            _key = key;
        }

        public virtual void Write(LogSeverity severity, string message, Exception ex = null, IDictionary<string, object> extra = null)
        {
            try
            {
                // Called through the static class, with severity passed as the extension target.
                Console.WriteLine(LogSeverityExtensions.GetMessage(severity, message, ex, extra));
            }
            catch
            {
                // ignored
            }
        }

        public virtual void WriteFormatted(LogSeverity severity, string format, params object[] args)
        {
            try
            {
                Console.WriteLine(LogSeverityExtensions.GetMessgeFormatted(severity, format, args));
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Puts the key from SetLogKey in front of the label, as in "app-Warn: ", or returns only
        /// the label when no key is set.
        /// </summary>
        public string GetMessageHeader(LogSeverity severity)
        {
            if (!string.IsNullOrEmpty(_key))
            {
                return _key + "-" + LogSeverityExtensions.GetDisplayString(severity) + ": ";
            }
            else
            {
                return LogSeverityExtensions.GetDisplayString(severity) + ": ";
            }
        }
    }
}
