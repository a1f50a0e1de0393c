// Stand-in for Xamarin.Essentials.Connectivity: the network state is set by the host; a change raises ConnectivityChanged.
using System;
using System.Collections.Generic;

namespace Xamarin.Essentials
{
    /// <summary>
    /// The device's network state.
    /// </summary>
    public static class Connectivity
    {
        private static NetworkAccess _networkAccess = NetworkAccess.Internet;
        private static IEnumerable<ConnectionProfile> _connectionProfiles = new[] { ConnectionProfile.WiFi };

        /// <summary>Raised when the access or the profiles change.</summary>
        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        /// <summary>The network access (set by the host).</summary>
        public static NetworkAccess NetworkAccess
        {
            get => _networkAccess;
            set
            {
                _networkAccess = value;
                ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(_networkAccess, _connectionProfiles));
            }
        }

        /// <summary>The active connections (set by the host).</summary>
        public static IEnumerable<ConnectionProfile> ConnectionProfiles
        {
            get => _connectionProfiles;
            set
            {
                _connectionProfiles = value;
                ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(_networkAccess, _connectionProfiles));
            }
        }
    }
}
