/*
 * Converts an Android Location into the app's Location model and wraps it in a LocationMessage.
 * ToLocationEvent calls GetGarmeRiaLocation, which copies accuracy, latitude and longitude and
 * takes its timestamp from GetLocationTimeUtc. The message is stamped with that time and tagged
 * with the Android provider name.
 */
using System;

namespace GarmeRia.Device.Android.Extensions
{
    using Device = GarmeRia.Device.Models;

    public static class AndroidLocationExtensions
    {
        public static Device.LocationMessage ToLocationEvent(this global::Android.Locations.Location andLoc, DateTime? received = null)
        {
            var loc = andLoc.GetGarmeRiaLocation(received);

            var evt = new Device.LocationMessage(loc.Time ?? DateTime.UtcNow, loc, andLoc?.Provider);

            return evt;
        }

        public static DateTime GetLocationTimeUtc(this global::Android.Locations.Location andLoc, DateTime? startTime)
        {
            // The location's elapsed-realtime nanoseconds are cut to whole milliseconds and added
            // as ticks to startTime in UTC. For example, 5,000,000,000 ns becomes 5000 ms, or
            // 50,000,000 ticks. Without a startTime, the current UTC time is used instead.
            if (startTime != null)
            {
                var timeAsMilli = andLoc.ElapsedRealtimeNanos / 1000000;
                var locationTime = startTime.Value.ToUniversalTime();
                var det = locationTime.Ticks + timeAsMilli * TimeSpan.TicksPerMillisecond;
                return new System.DateTime(det);
            }

            return DateTime.UtcNow;
        }

        public static Device.Location GetGarmeRiaLocation(this global::Android.Locations.Location andLoc, DateTime? recieved = null)
        {
            var accuracy = andLoc.Accuracy;
            var latitude = andLoc.Latitude;
            var longitude = andLoc.Longitude;
            var time = andLoc.GetLocationTimeUtc(recieved);
            var loc = new Device.Location
            {
                AccuracyMeters = accuracy,
                Latitude = latitude,
                Longitude = longitude,
                Time = time
            };

            return loc;
        }
    }
}
