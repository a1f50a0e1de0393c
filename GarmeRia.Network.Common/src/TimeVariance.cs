using System;
using System.Text;

namespace GarmeRia.Network.Common
{
    /// <summary>
    /// One measurement of the server's clock against the device's: the local times a request left
    /// and its reply came back, the server's time in between, and what they say about the offset.
    /// </summary>
    public class TimeVariance
    {
        public DateTime RequestTimeUtc { get; set; }
        public DateTime ServerTimeUtc { get; set; }
        public DateTime ResponseTimeUtc { get; set; }

        /// <summary>
        /// True when the server's time lies outside the round trip, so the two clocks disagree by
        /// more than the network delay can explain.
        /// </summary>
        public bool OutOfBounds { get; set; }

        /// <summary>
        /// How far the server's clock is ahead of the device's (negative when behind), measured
        /// from the middle of the round trip.
        /// </summary>
        public TimeSpan Uncertainty { get; set; }

        public static bool CalculateOutOfBounds(DateTime requestUtc, DateTime responseUtc, DateTime serverUtc)
        {
            return serverUtc < requestUtc || serverUtc > responseUtc;
        }

        public static TimeSpan CalculateTimeOffset(DateTime requestUtc, DateTime responseUtc, DateTime serverUtc)
        {
            var middle = requestUtc + TimeSpan.FromTicks((responseUtc - requestUtc).Ticks / 2);
            return serverUtc - middle;
        }

        /// <summary>
        /// The measurement as text, one value per line (or per separator), times in dateFormat.
        /// </summary>
        public string ToPrettyString(char separator, string dateFormat)
        {
            var sb = new StringBuilder();
            sb.Append("Request: ").Append(RequestTimeUtc.ToString(dateFormat)).Append(separator);
            sb.Append("Server: ").Append(ServerTimeUtc.ToString(dateFormat)).Append(separator);
            sb.Append("Response: ").Append(ResponseTimeUtc.ToString(dateFormat)).Append(separator);
            sb.Append("Offset: ").Append(Uncertainty).Append(separator);
            sb.Append("Out of bounds: ").Append(OutOfBounds);
            return sb.ToString();
        }
    }
}
