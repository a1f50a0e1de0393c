/*
 * Reports internet availability by passing the current Essentials network access to the
 * connectivity check in the network event class.
 */
using GarmeRia.Device.Services.DeviceEvents;
using Xamarin.Essentials;

namespace GarmeRia.Device.Services
{
    public class NetworkService
    {
        public bool HasInternet => DeviceEventNetworkConnectivity.HasInternetConnection(Connectivity.NetworkAccess);
    }
}
