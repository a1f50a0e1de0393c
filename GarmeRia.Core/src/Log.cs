/*
 * Static logging facade that forwards calls to one shared ILogger. That logger is a console logger
 * created on first use, unless SetLogger installed another. Highlight, Developer and both Info
 * overloads discard their input. Warning, Error, Critical, the helpers built on them, and the
 * generic Write methods reach the logger. FindLogger searches through a LoggerMultiLog, including
 * nested ones, for a logger of a given type.
 */
using System;
using System.Collections.Generic;
using System.Text;

using GarmeRia.Core.Models;
using GarmeRia.Core.Services;

namespace GarmeRia.Core
{
    public static class Log
    {
        private static ILogger _logObject;
        public static ILogger LogObject
        {
            get
            {
                // Lazy default. After SetLogger(null), the next read creates a fresh console
                // logger.
                if (_logObject == null)
                {
                    _logObject = new LoggerConsole();
                }
                return _logObject;
            }

            private set { _logObject = value; }
        }

        public static void SetLogger(ILogger logger)
        {
            LogObject = logger;
        }
        /// <summary>
        /// Searches depth-first in list order and returns the first match or null. A LoggerMultiLog
        /// is never returned itself, even when T matches it, because its branch returns before the
        /// type test.
        /// </summary>
        public static ILogger FindLogger<T>(this ILogger logger) where T : ILogger
        {
            if (logger is LoggerMultiLog)
            {
                foreach (ILogger l in (logger as LoggerMultiLog)._loggers)
                {
                    ILogger foundLogger = l.FindLogger<T>();
                    if (foundLogger != null)
                    {
                        return foundLogger;
                    }
                }
                return null;
            }
            else if (logger is T)
            {
                return logger;
            }
            return null;
        }

        /// <summary>
        /// For all versions
        /// </summary>
        /// <param name="severity"></param>
        /// <param name="message"></param>
        /// <param name="ex"></param>
        /// <param name="extra"></param>
        public static void Write(LogSeverity severity, string message, Exception ex = null, IDictionary<string, object> extra = null)
        {
            LogObject.Write(severity, message, ex, extra);
        }

        public static void WriteFormatted(LogSeverity severity, string format, params object[] args)
        {
            LogObject.WriteFormatted(severity, format, args);
        }

        /// <summary>
        /// Prod version does nothing
        /// </summary>
        /// <param name="message"></param>
        public static void Highlight(string message)
        {
            NoLog();
        }

        public static void Developer(string message)
        {
            NoLog();
        }

        public static void Info(string message)
        {
            NoLog();
        }

        public static void Info(string message, Exception ex)
        {
            NoLog();
        }

        public static void Warning(string message)
        {
            // The getter never yields null, so the ?. here never skips the write.
            LogObject?.Write(LogSeverity.Warning, message);
        }

        public static void Warning(string message, Exception ex)
        {
            LogObject?.Write(LogSeverity.Warning, message, ex);
        }

        public static void Error(string message)
        {
            LogObject?.Write(LogSeverity.Error, message);
        }

        public static void Error(string message, Exception ex)
        {
            LogObject?.Write(LogSeverity.Error, message, ex);
        }

        public static void Critical(string message)
        {
            LogObject?.Write(LogSeverity.Critical, message);
        }

        public static void Critical(string message, Exception ex)
        {
            LogObject?.Write(LogSeverity.Critical, message, ex);
        }

        public static void NotImplemented(string methodName)
        {
            // Logged at Critical severity. "Sync" gives "Sync not implemented yet", and the
            // two-argument overload gives "Svc.Sync not implemented yet".
            Critical(methodName + " not implemented yet");
        }

        public static void NotImplemented(string className, string methodName)
        {
            NotImplemented(className + "." + methodName);
        }

        /// <summary>
        /// Logs work that runs where it slows the app (e.g. blocking I/O on the UI thread).
        /// </summary>
        public static void PerformanceError(string message)
        {
            Error("Performance: " + message);
        }

        /// <summary>
        /// Logs <paramref name="message"/> as an error and throws it as an exception.
        /// </summary>
        public static void ThowAndLog(string message)
        {
            var ex = new InvalidOperationException(message);
            // Logged before the throw, so the message is recorded even if a caller catches the
            // exception.
            Error(message, ex);
            throw ex;
        }

        /// <summary>
        /// Starts a timed event; disposing the result logs its name with the time it took.
        /// </summary>
        public static IDisposable LocalEvent(string name)
        {
            return new LocalLogEvent(name);
        }

        public static void SurveyProgrammingError(string errorMsg, long pollId, long pollVersion, long? questionId = null, string questionName = null, Exception ex = null)
        {
            SurveyError(true, errorMsg, pollId, pollVersion, questionId, questionName, ex);

        }

        /// <summary>
        /// Log a survey error
        /// </summary>
        /// <param name="errorMsg"></param>
        /// <param name="ex"></param>
        public static void SurveyError(string errorMsg, long pollId, long pollVersion, long? questionId = null, string questionName = null, Exception ex = null)
        {
            SurveyError(false, errorMsg, pollId, pollVersion, questionId, questionName, ex);
        }

        private static void SurveyError(bool isProgrammingError, string errorMsg, long pollId, long pollVersion, long? questionId = null, string questionName = null, Exception ex = null)
        {
            var errorDescription = new StringBuilder();

            // With pollId 12, version 3 and question 7 named "Age", the text is "Programming
            // Error: 12-3 question 7 (Age) - msg". Without a question it is "Survey Error: 12-3 -
            // msg".
            errorDescription.Append(isProgrammingError ? "Programming Error: " : "Survey Error: ");
            errorDescription.Append($"{pollId}-{pollVersion} ");
            if (questionId.HasValue)
            {
                errorDescription.Append($@"question {questionId} ({questionName}) ");
            }
            errorDescription.Append(@"- " + errorMsg);

            // Without an exception the text is logged as a Warning; with one it is logged as an
            // Error carrying the exception.
            if (ex == null)
            {
                Warning(errorDescription.ToString());
            }
            else
            {
                Error(errorDescription.ToString(), ex);
            }
        }

        /// <summary>
        /// No Log
        /// </summary>
        private static void NoLog()
        {
            // do nothing
        }
    }
}
