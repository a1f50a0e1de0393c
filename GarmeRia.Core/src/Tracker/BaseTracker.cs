using System.Collections.Generic;
using System.Linq;

using GarmeRia.Core;

namespace GarmeRia.Tracker.Common
{
    /// <summary>
    /// The tracker used when no tracking service is installed: events only go to the log.
    /// </summary>
    public class BaseTracker : ITracker
    {
        /// <inheritdoc/>
        public virtual void TrackEvent(string eventName, IDictionary<string, string> keyValues)
        {
            var values = keyValues == null ? string.Empty : string.Join(", ", keyValues.Select(kv => kv.Key + "=" + kv.Value));
            Log.Info($"Track {eventName} {values}");
        }

        /// <inheritdoc/>
        public virtual string GetSdkVersion()
        {
            return null;
        }
    }
}
