using System.Collections.Generic;

namespace GarmeRia.Core.Reporting
{
    /// <summary>
    /// App-wide context (app, user, session …) that loggers attach to every log entry.
    /// </summary>
    public abstract class LogData
    {
        /// <summary>The context values by name.</summary>
        protected Dictionary<string, object> Extra { get; } = new Dictionary<string, object>();

        /// <summary>A message describing the context.</summary>
        public string Msg { get; set; }

        /// <summary>Sets the context value <paramref name="key"/>, replacing an earlier one.</summary>
        public void AddExtraData(string key, object value)
        {
            Extra[key] = value;
        }

        /// <summary>The message describing the context.</summary>
        public abstract string GetMessage();
    }
}
