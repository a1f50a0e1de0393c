/*
 * Holds one geographic fix, with latitude and longitude always present and accuracy, altitude and
 * time optional.
 */
using System;

namespace GarmeRia.Device.Models
{
    public class Location
    {
        public Location()
        {
        }

        /// <summary>
        /// Copies only latitude, longitude and accuracy, so the source's Time and Altitude are left
        /// null on the copy. A null source throws.
        /// </summary>
        public Location(Location l) : this(l.Latitude, l.Longitude, l.AccuracyMeters)
        {
        }

        public Location( double latitude, double longitude, double? accuracyMeters = null)
        {
            Latitude = latitude;
            Longitude = longitude;
            AccuracyMeters = accuracyMeters;
        }

        public double? AccuracyMeters { get; set; }

        /// <summary>
        /// Height above sea level in metres, when the provider reports it.
        /// </summary>
        public double? Altitude { get; set; }
        public DateTime? Time { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }

        /// <summary>
        /// Builds the text with the current culture. For example, latitude 1.5, longitude 2.5 and
        /// accuracy 10 with no time give "1.5, 2.5 (10)". A set Time is prefixed as "{time} - ".
        /// </summary>
        public override string ToString()
        {
            var str = $"{Latitude}, {Longitude}";

            if ( Time.HasValue )
            {
                str = $"{Time.Value} - {str}";
            }

            if ( AccuracyMeters.HasValue )
            {
                str += $" ({AccuracyMeters.Value})";
            }

            return str;
        }
    }
}
