// Stand-in for Xamarin.Essentials.NetworkAccess.
namespace Xamarin.Essentials
{
    /// <summary>
    /// How far the network reaches.
    /// </summary>
    public enum NetworkAccess
    {
        /// <summary>Unknown.</summary>
        Unknown = 0,
        /// <summary>No network.</summary>
        None = 1,
        /// <summary>Local network only.</summary>
        Local = 2,
        /// <summary>Limited internet.</summary>
        ConstrainedInternet = 3,
        /// <summary>Internet.</summary>
        Internet = 4,
    }
}
