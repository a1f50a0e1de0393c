// Stand-in for Xamarin.Essentials.GeolocationAccuracy.
namespace Xamarin.Essentials
{
    /// <summary>
    /// Accuracy of a position request.
    /// </summary>
    public enum GeolocationAccuracy
    {
        /// <summary>Default (medium).</summary>
        Default = 0,
        /// <summary>Lowest.</summary>
        Lowest = 1,
        /// <summary>Low.</summary>
        Low = 2,
        /// <summary>Medium.</summary>
        Medium = 3,
        /// <summary>High.</summary>
        High = 4,
        /// <summary>Best.</summary>
        Best = 5,
    }
}
