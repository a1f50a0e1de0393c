// Stand-in for Xamarin.Essentials.GeolocationRequest.
using System;

namespace Xamarin.Essentials
{
    /// <summary>
    /// A request for the position.
    /// </summary>
    public class GeolocationRequest
    {
        /// <summary>A request with an accuracy.</summary>
        public GeolocationRequest(GeolocationAccuracy accuracy)
        {
            DesiredAccuracy = accuracy;
        }

        /// <summary>A request with an accuracy and the time to wait for a fix.</summary>
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
        {
            DesiredAccuracy = accuracy;
            Timeout = timeout;
        }

        /// <summary>The time to wait for a fix.</summary>
        public TimeSpan Timeout { get; }

        /// <summary>The accuracy asked for.</summary>
        public GeolocationAccuracy DesiredAccuracy { get; }
    }
}
