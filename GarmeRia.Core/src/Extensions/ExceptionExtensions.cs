using System;
using System.Runtime.ExceptionServices;

namespace GarmeRia.Core.Extensions
{
    /// <summary>
    /// Handling of exceptions that the app survives in a release build.
    /// </summary>
    public static class ExceptionExtensions
    {
        /// <summary>
        /// Logs the exception; a debug build then throws it again with its first stack trace, so
        /// that the fault shows up while developing.
        /// </summary>
        public static void RethrowIfDebug(this Exception ex)
        {
            Log.Error(ex.Message, ex);
#if DEBUG
            ExceptionDispatchInfo.Capture(ex).Throw();
#endif
        }
    }
}
