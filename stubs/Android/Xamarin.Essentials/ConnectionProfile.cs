// Stand-in for Xamarin.Essentials.ConnectionProfile.
namespace Xamarin.Essentials
{
    /// <summary>
    /// A kind of network connection.
    /// </summary>
    public enum ConnectionProfile
    {
        /// <summary>Unknown.</summary>
        Unknown = 0,
        /// <summary>Bluetooth.</summary>
        Bluetooth = 1,
        /// <summary>Cellular.</summary>
        Cellular = 2,
        /// <summary>Ethernet.</summary>
        Ethernet = 3,
        /// <summary>Wi-Fi.</summary>
        WiFi = 4,
    }
}
