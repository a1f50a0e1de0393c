// Stand-in for Xamarin.Essentials.Geolocation: the position is set by the host; with none set, location is not enabled.
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// The device's position.
    /// </summary>
    public static class Geolocation
    {
        /// <summary>The current position (set by the host), or null when location is off.</summary>
        public static Location Position { get; set; }

        /// <summary>The current position; throws <see cref="FeatureNotEnabledException"/> when location is off.</summary>
        public static Task<Location> GetLocationAsync(GeolocationRequest request)
        {
            if (Position == null)
            {
                throw new FeatureNotEnabledException("Location services are not enabled on device.");
            }

            return Task.FromResult(Position);
        }

        /// <summary>The current position; a cancelled token throws <see cref="TaskCanceledException"/>.</summary>
        public static Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken)
        {
            if (cancelToken.IsCancellationRequested)
            {
                throw new TaskCanceledException();
            }

            return GetLocationAsync(request);
        }
    }
}
