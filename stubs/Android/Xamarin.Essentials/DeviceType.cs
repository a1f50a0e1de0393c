// Stand-in for Xamarin.Essentials.DeviceType.
namespace Xamarin.Essentials
{
    /// <summary>
    /// Physical or virtual device.
    /// </summary>
    public enum DeviceType
    {
        /// <summary>Unknown.</summary>
        Unknown = 0,
        /// <summary>Physical.</summary>
        Physical = 1,
        /// <summary>Virtual.</summary>
        Virtual = 2,
    }
}
