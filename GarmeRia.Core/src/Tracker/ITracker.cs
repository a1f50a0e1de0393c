using System.Collections.Generic;

namespace GarmeRia.Tracker.Common
{
    /// <summary>
    /// A usage-event tracking service, installed through <see cref="GarmeRia.Core.Tracker.SetTracker"/>.
    /// </summary>
    public interface ITracker
    {
        /// <summary>Records the event <paramref name="eventName"/> with its values.</summary>
        void TrackEvent(string eventName, IDictionary<string, string> keyValues);

        /// <summary>The version of the tracking service's SDK, or null when there is none.</summary>
        string GetSdkVersion();
    }
}
