/*
 * Kinds of device event that can be requested. Network connectivity is the only kind.
 */
namespace GarmeRia.Device.Services.DeviceEvents
{
    public enum DeviceEventType
    {
        NetworkConnectivity = 0
    }
}
