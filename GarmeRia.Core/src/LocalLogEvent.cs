using System;
using System.Diagnostics;

namespace GarmeRia.Core
{
    /// <summary>
    /// A timed event made by <see cref="Log.LocalEvent"/>: logs its name and duration when disposed.
    /// </summary>
    public class LocalLogEvent : IDisposable
    {
        private readonly string _name;
        private readonly Stopwatch _watch = Stopwatch.StartNew();

        /// <summary>Starts the event <paramref name="name"/>.</summary>
        public LocalLogEvent(string name)
        {
            _name = name;
        }

        /// <summary>Logs the event with the time since it started.</summary>
        public void Dispose()
        {
            Log.Info($"{_name} took {_watch.ElapsedMilliseconds} ms");
        }
    }
}
