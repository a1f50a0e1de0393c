// Stand-in for Xamarin.Essentials.ConnectivityChangedEventArgs.
using System;
using System.Collections.Generic;

namespace Xamarin.Essentials
{
    /// <summary>
    /// The network state after a change.
    /// </summary>
    public class ConnectivityChangedEventArgs : EventArgs
    {
        /// <summary>A change to the given state.</summary>
        public ConnectivityChangedEventArgs(NetworkAccess access, IEnumerable<ConnectionProfile> connectionProfiles)
        {
            NetworkAccess = access;
            ConnectionProfiles = connectionProfiles;
        }

        /// <summary>The network access.</summary>
        public NetworkAccess NetworkAccess { get; }

        /// <summary>The active connections.</summary>
        public IEnumerable<ConnectionProfile> ConnectionProfiles { get; }
    }
}
