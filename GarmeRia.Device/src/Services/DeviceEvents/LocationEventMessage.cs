/*
 * Wraps a LocationMessage so it can be sent as a device event message.
 */
using GarmeRia.Device.Models;

namespace GarmeRia.Device.Services.DeviceEvents
{
    public class LocationEventMessage: DeviceEventMessage
    {
        public LocationMessage LocationEvent { get; }

        public LocationEventMessage(LocationMessage locationEvent)
        {
            LocationEvent = locationEvent;
        }

        /// <summary>
        /// Takes the other wrapper's LocationMessage reference, so both wrappers share one
        /// instance.
        /// </summary>
        public LocationEventMessage(LocationEventMessage locationEventMessage)
        {
            LocationEvent = locationEventMessage.LocationEvent;
        }
    }
}
