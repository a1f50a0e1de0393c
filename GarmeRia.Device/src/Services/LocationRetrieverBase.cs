/*
 * Turns a one-shot Xamarin.Essentials geolocation query into a LocationResponse that holds either
 * a converted location or an error code. Callers therefore get error codes, not Essentials
 * exceptions, when location is unsupported, disabled or not permitted. The app's accuracy levels
 * map onto Essentials accuracy, and the optional timeout and cancellation token pass through to
 * the request. Platform subclasses supply whether location is enabled and how to open the location
 * settings.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Location = GarmeRia.Device.Models.Location;
using GarmeRia.Device.Extensions;
using GarmeRia.Core;

namespace GarmeRia.Device.Services
{
    /// <summary>
    /// Location is set only when Error is Success; for every other error it stays null.
    /// </summary>
    public class LocationResponse
    {
        public Location Location { get; set; }
        public LocationError Error { get; set; }
    }

    public abstract class LocationRetrieverBase : ILocationRetriever
    {
        public abstract bool OpenLocationSettings();

        /// <summary>
        /// Whether location is switched on in the device's settings.
        /// </summary>
        public abstract bool IsLocationEnabled { get; }

        public async Task<LocationResponse> GetLocationAsync(LocationAccuracy accuracy = LocationAccuracy.Default, TimeSpan? timeout = null, CancellationToken? cancellationToken = null)
        {
            var a = GetGeolocationAccuracy(accuracy);
            // Without a timeout, the GeolocationRequest keeps its own default timeout.
            var request = timeout.HasValue ? new GeolocationRequest(a, timeout.Value) : new GeolocationRequest(a);

            // Exceptions other than the three caught below propagate to the caller.
            try
            {
                var location = await Geolocation.GetLocationAsync(request, cancellationToken ?? CancellationToken.None);

                // No fix in time gives a null result, which is no location.
                if (location == null)
                    return new LocationResponse { Error = LocationError.TimedOut };

                // On Success, Location comes from an extension on the Essentials result.
                return new LocationResponse { Location = location.GetGarmeRiaLocation(), Error = LocationError.Success };
            }
            catch (FeatureNotSupportedException)
            {
                return new LocationResponse { Error = LocationError.NotSupported };
            }
            catch (FeatureNotEnabledException)
            {
                return new LocationResponse { Error = LocationError.NotEnabled };
            }
            catch (PermissionException)
            {
                return new LocationResponse { Error = LocationError.PermissionNotSet };
            }
        }

        /// <summary>
        /// Worst maps to Essentials Lowest, and any value outside the listed cases falls back to
        /// Default.
        /// </summary>
        private GeolocationAccuracy GetGeolocationAccuracy(LocationAccuracy accuracy)
        {
            switch (accuracy)
            {
                case LocationAccuracy.Best:
                    return GeolocationAccuracy.Best;
                case LocationAccuracy.High:
                    return GeolocationAccuracy.High;
                case LocationAccuracy.Medium:
                    return GeolocationAccuracy.Medium;
                case LocationAccuracy.Low:
                    return GeolocationAccuracy.Low;
                case LocationAccuracy.Worst:
                    return GeolocationAccuracy.Lowest;
                case LocationAccuracy.Default:
                    return GeolocationAccuracy.Default;
                default:
                    return GeolocationAccuracy.Default;
            }
        }
    }
}
