// Stand-in for Xamarin.Essentials.GeolocationRequest.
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

        /// <summary>The accuracy asked for.</summary>
        public GeolocationAccuracy DesiredAccuracy { get; }
    }
}
