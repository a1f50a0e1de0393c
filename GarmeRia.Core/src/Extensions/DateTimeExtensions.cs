using System;
using System.Globalization;

namespace GarmeRia.Core.Extensions
{
    /// <summary>
    /// Formats times for timing lines in the log.
    /// </summary>
    public static class DateTimeExtensions
    {
        /// <summary>
        /// The time of day to the millisecond, e.g. "14:03:07.125".
        /// </summary>
        public static string ToTimingString(this DateTime time)
        {
            return time.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The date and the time of day to the millisecond, e.g. "2024-05-01 14:03:07.125".
        /// </summary>
        public static string ToLongTimingString(this DateTime time)
        {
            return time.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }
    }
}
