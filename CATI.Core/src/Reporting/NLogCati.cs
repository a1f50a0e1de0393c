/*
 * Routes the app's logging interface to NLog, configured from an embedded XML resource. Initialize
 * must run first, because until then Write only prints to the console. Each Write maps the app
 * severity to an NLog level. It then builds one event holding the message, any exception and a
 * property set that merges CatiApp's app-wide LogDataCati extras with the caller's extras, and
 * logs that event.
 */
using GarmeRia.Core;
using GarmeRia.Core.Extensions;
using GarmeRia.Core.Reporting;
using GarmeRia.Core.Services;
using System;
using System.Collections.Generic;
using System.Xml;
using NLog;
using Xamarin.Forms;
using NLog.Common;
using NLog.Targets;

namespace CATI.Core.Reporting
{
    public class NLogCati : GarmeRia.Core.Services.ILogger
    {
        public static string LOG_DIR => "Logs";

        /// <summary>
        /// Debug maps to NLog Trace, not Debug; GetLevel handles severities that are missing from
        /// this map.
        /// </summary>
        private static readonly Dictionary<LogSeverity, LogLevel> _map = new Dictionary<LogSeverity, LogLevel>
        {
            { LogSeverity.Critical, LogLevel.Fatal },
            { LogSeverity.Error, LogLevel.Error },
            { LogSeverity.Warn, LogLevel.Warn },
            { LogSeverity.Info, LogLevel.Info },
            { LogSeverity.Debug, LogLevel.Trace }
        };

        private NLog.Logger _nLogger = null;

        public void Initialize(string configResPath)
        {
            // The configuration is read from an embedded resource, and configResPath must name a
            // manifest resource, otherwise the stream is null and the StreamReader throws.
            LogManager.Configuration = new NLog.Config.XmlLoggingConfiguration(new System.IO.StreamReader(AssemblyHelpers.GetAssemblyForResource(configResPath).GetManifestResourceStream(configResPath)), null);
            _nLogger = LogManager.GetCurrentClassLogger();
        }

        public void Write(LogSeverity severity, string message, Exception ex = null, IDictionary<string, object> extra = null)
        {
            if (null == _nLogger)
            {
                // _nLogger is null in this branch, so it formats as an empty string inside the
                // message.
                Console.Write(string.Format("{0}.{1} called and {2} is null: {3}", nameof(NLogCati), nameof(Write), _nLogger, message));
            }
            else
            {
                var level = GetLevel(severity);

                var logEvent = new NLog.LogEventBuilder(_nLogger, level)
                    .Message(message);

                if (null != ex)
                {
                    logEvent.Exception(ex);
                }

                // GetLogExtras always returns a dictionary, possibly empty, so properties are
                // always attached.
                var logExtras = GetLogExtras(extra);
                if (null != logExtras)
                {
                    logEvent.Properties(logExtras);
                }

                logEvent.Log();
            }
        }

        public void WriteFormatted(LogSeverity severity, string format, params object[] args)
        {
            // string.Format throws FormatException when the format refers to more arguments than
            // were passed.
            string message = string.Format(format, args);
            Write(severity, message);
        }

        private LogLevel GetLevel(LogSeverity severity)
        {
            // An unmapped severity is reported at Critical and downgraded to Warn instead of
            // throwing.
            if (!_map.ContainsKey(severity))
            {
                Log.Write(LogSeverity.Critical, $"{nameof(NLogCati)}.{nameof(GetLevel)} does not have map for {severity}.");
                return LogLevel.Warn;
            }

            return _map[severity];
        }

        private Dictionary<string, object> GetLogExtras(IDictionary<string, object> addExtras = null)
        {
            // App-wide extras are copied first and per-call extras second, so a per-call value
            // replaces an app-wide one that has the same key.
            var logExtra = new Dictionary<string, object>();
            // When the current application is not a CatiApp, or its LogData is not a LogDataCati,
            // only the per-call extras are used.
            var app = Application.Current as CatiApp;
            if (null != app)
            {
                var catiLogData = app.LogData as LogDataCati;
                if (null != catiLogData)
                {
                    if (null != catiLogData?.ExtraData?.Keys)
                    {
                        foreach (var key in catiLogData?.ExtraData?.Keys)
                        {
                            logExtra[key] = catiLogData.ExtraData[key];
                        }
                    }
                }
            }

            if ((addExtras?.Count ?? 0) > 0)
            {
                foreach (var key in addExtras.Keys)
                {
                    logExtra[key] = addExtras[key];
                }
            }

            return logExtra;
        }
    }
}
