/*
 * Watches Xamarin.Essentials connectivity changes and sends a
 * DeviceEventNetworkConnectivityMessage only when internet reachability or the set of connection
 * profiles differs from the last snapshot. The constructor takes the current state as the
 * baseline, and StartEvent and StopEvent attach and detach the handler. Each change event runs
 * both comparisons, and each comparison updates its own snapshot before the stored state is sent.
 */
using System.Collections.Generic;
using System.Linq;
using GarmeRia.Core;
using GarmeRia.Messaging.Common.Model;
using GarmeRia.Messaging.Common.Services;
using Xamarin.Essentials;

namespace GarmeRia.Device.Services.DeviceEvents
{
    public class DeviceEventNetworkConnectivity : IDeviceEvent
    {
        private readonly IMessagingService _msgService;
        private bool _hasInternetConnection;
        private IEnumerable<ConnectionProfile> _connectionProfiles;


        public DeviceEventNetworkConnectivity(IMessagingService msgService)
        {
            _msgService = msgService;
            _hasInternetConnection = HasInternetConnection( Connectivity.NetworkAccess );
            // ToList materialises the profiles once, so the later Count and Contains calls don't
            // re-read the platform sequence. A null sequence stays null, and ProfilesHaveChanged
            // handles that case.
            _connectionProfiles = Connectivity.ConnectionProfiles?.ToList();            
        }

        public void StartEvent()
        {
            // Calling this twice subscribes twice. The second handler then sees the snapshots
            // already updated and sends nothing, but StopEvent must be called once for each start.
            Connectivity.ConnectivityChanged += ConnectivityHasChanged;
        }

        public void StopEvent()
        {
            Connectivity.ConnectivityChanged -= ConnectivityHasChanged;
        }

        private void ConnectivityHasChanged(object sender, ConnectivityChangedEventArgs eventArgs)
        {
            // Both checks are stored in variables before the OR test, so both snapshots update
            // even when the first check already reports a change.
            var hasInternetConnectionChanged = InternetConnectionHasChanged(eventArgs.NetworkAccess);
            var profileHasChanged = ProfilesHaveChanged(eventArgs.ConnectionProfiles);

            if (hasInternetConnectionChanged || profileHasChanged)
            {
                // Sends the stored snapshot, which the checks above have just brought in line with
                // eventArgs. NetworkAccess travels as its enum name.
                _msgService.Send(
                    new DeviceEventNetworkConnectivityMessage(_hasInternetConnection,
                        eventArgs.NetworkAccess.ToString(),
                        _connectionProfiles.Select(p => p.ToString())));
            }
        }


        /// <summary>
        /// Reports only a flip in reachability and records the new value. For example, Internet
        /// followed by ConstrainedInternet maps to true both times, so no change is reported.
        /// </summary>
        private bool InternetConnectionHasChanged(NetworkAccess networkAccess)
        {
            var hasInternet = HasInternetConnection(networkAccess);

            if (hasInternet != _hasInternetConnection)
            {
                _hasInternetConnection = hasInternet;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Order is ignored. The sequences are compared by count, then by whether each new profile
        /// appears in the old one. For example, old [WiFi, Cellular] and new [WiFi, WiFi] have
        /// equal counts and every new entry is found, so they count as unchanged.
        /// </summary>
        private bool ProfilesHaveChanged(IEnumerable<ConnectionProfile> profiles)
        {
            var hasChanged = false;

            // Both are null
            if (profiles == null && _connectionProfiles == null)
            {
                hasChanged = false;
            } 
            // Old is not null, new is null
            else if (profiles == null && _connectionProfiles != null)
            {
                hasChanged = true;
            }
            // Old is null, new is not null
            else if (profiles != null && _connectionProfiles == null)
            {
                hasChanged = true;
            }
            // Different length
            else if (profiles.Count() != _connectionProfiles.Count())
            {
                hasChanged = true;
            }
            // Compare through enumerator
            else
            {
                foreach (var profile in profiles)
                {
                    if (!_connectionProfiles.Contains(profile))
                    {
                        hasChanged = true;
                        break;
                    }
                }
            }

            if (hasChanged)
            {
                // Only a detected change replaces the snapshot, and a null sequence becomes a null
                // snapshot.
                _connectionProfiles = profiles?.ToList();
            }
            return hasChanged;
        }

        /// <summary>
        /// ConstrainedInternet counts as internet, while Local, None and Unknown do not. Any other
        /// value is logged as an error and treated as no internet. Every call logs the access level
        /// at info.
        /// </summary>
        internal static bool HasInternetConnection(NetworkAccess networkAccess)
        {
            Log.Info( $"NetworkAccess {networkAccess}" );

            switch (networkAccess)
            {
                case NetworkAccess.None:
                case NetworkAccess.Unknown:
                case NetworkAccess.Local:
                    return false;
                case NetworkAccess.ConstrainedInternet:
                case NetworkAccess.Internet:
                    return true;
                default:
                    Log.Error( $"NetworkAccess not accounted for {networkAccess}" );
                    return false;
            }
        }
    }
}
