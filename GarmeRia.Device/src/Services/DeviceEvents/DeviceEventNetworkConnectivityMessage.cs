/*
 * Carries one connectivity change: whether internet is reachable, the NetworkAccess name and the
 * profile names.
 */
using System.Collections.Generic;
using System.Linq;

namespace GarmeRia.Device.Services.DeviceEvents
{
    public class DeviceEventNetworkConnectivityMessage: DeviceEventMessage
    {
        public bool HasInternet { get; }
        public string NetworkAccess { get; }
        public IList<string> Profiles { get; }

        public DeviceEventNetworkConnectivityMessage(bool hasInternet, string networkAccess, IEnumerable<string> profiles)
        {
            HasInternet = hasInternet;
            NetworkAccess = networkAccess;
            // ToList copies the names, so later changes to the source don't alter the message. A
            // null sequence throws.
            Profiles = profiles.ToList();
        }
    }
}
