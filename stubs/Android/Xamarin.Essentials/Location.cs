// Stand-in for Xamarin.Essentials.Location.
using System;

namespace Xamarin.Essentials
{
    /// <summary>
    /// A position.
    /// </summary>
    public class Location
    {
        /// <summary>Latitude in degrees.</summary>
        public double Latitude { get; set; }
        /// <summary>Longitude in degrees.</summary>
        public double Longitude { get; set; }
        /// <summary>Accuracy in metres.</summary>
        public double? Accuracy { get; set; }
        /// <summary>When the position was taken.</summary>
        public DateTimeOffset Timestamp { get; set; }
    }
}
