/*
 * Writes log messages to Android's logcat. Write and WriteFormatted turn severity, message,
 * exception and extra data into text through the severity helpers, then WriteAndroid picks the
 * logcat level. Severity None is dropped at each step. Any exception while formatting or writing
 * is caught and discarded, so these calls don't throw to the caller.
 */
using GarmeRia.Core;
using GarmeRia.Core.Services;
using System;
using System.Collections.Generic;

namespace GarmeRia.Device.Android.Services
{
    public class LoggerConsoleAndroid : LoggerConsole
    {
        /// <summary>
        /// Falls back to the "GarmeRia" tag when _key is null or empty.
        /// </summary>
        private string _tag
        {
            get
            {
                if (!string.IsNullOrEmpty(_key))
                {
                    return _key;
                }

                return "GarmeRia";
            }
        }

        public override void Write(LogSeverity severity, string message, Exception ex = null, IDictionary<string, object> extra = null)
        {
            if (severity == LogSeverity.None) { return; }

            try
            {
                var msg = severity.GetMessage(message, ex, extra);
                WriteAndroid(severity, msg);
            }
            catch
            {
                // squash attempting to write a log message
            }
        }

        public override void WriteFormatted(LogSeverity severity, string format, params object[] args)
        {
            if (severity == LogSeverity.None) { return; }

            try
            {
                var msg = severity.GetMessgeFormatted(format, args);
                WriteAndroid(severity, msg);
            }
            catch
            {
                // squash attempting to write a log message
            }
        }

        private void WriteAndroid(LogSeverity severity, string msg)
        {
            if (severity == LogSeverity.None) { return; }

            // Critical and Error both go to logcat's error level. An unlisted severity logs an
            // error note naming it, then writes the message at warning level.
            switch (severity)
            {
                case LogSeverity.Critical:
                case LogSeverity.Error:
                    global::Android.Util.Log.Error(_tag, msg);
                    break;
                case LogSeverity.Warning:
                    global::Android.Util.Log.Warn(_tag, msg);
                    break;
                case LogSeverity.Info:
                    global::Android.Util.Log.Info(_tag, msg);
                    break;
                case LogSeverity.Verbose:
                    global::Android.Util.Log.Verbose(_tag, msg);
                    break;
                default:
                    global::Android.Util.Log.Error(_tag, $"LogSeverity of {severity} is not accounted for!!!");
                    global::Android.Util.Log.Warn(_tag, msg);
                    break;
            }
        }
    }
}
