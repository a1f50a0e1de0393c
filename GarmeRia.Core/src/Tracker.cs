/*
 * Static facade over an ITracker, built the same way as Log. A base tracker is created on first
 * use unless SetTracker installed another, and TrackEvent passes the event name and key/values to
 * it.
 */
using GarmeRia.Tracker.Common;
using System.Collections.Generic;

namespace GarmeRia.Core
{
    public static class Tracker
    {
        private static ITracker _trackerObject;
        public static ITracker TracknigObject
        {
            get
            {
                if(_trackerObject == null)
                {
                    _trackerObject = new BaseTracker(); // using base tracker w/ no tracker service
                }
                return _trackerObject;
            }

            private set { _trackerObject = value; }
        }

        public static void SetTracker(ITracker tracker)
        {
            TracknigObject = tracker;
        }

        public static void TrackEvent(string eventName, IDictionary<string, string> keyValues)
        {
            TracknigObject.TrackEvent(eventName, keyValues);
        }

        public static string GetSdkVersion()
        {
            // The getter never returns null, so the fallback text appears only when the tracker's
            // GetSdkVersion itself returns null.
            return TracknigObject?.GetSdkVersion()??"TrackingObject Not Set";
        }
    }
}
