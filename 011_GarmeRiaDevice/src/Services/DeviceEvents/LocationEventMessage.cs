namespace GarmeRia.Device.Services.DeviceEvents
{
    /// <summary>
    /// Wraps a location event for sending through messaging.
    /// </summary>
    public class LocationEventMessage: DeviceEventMessage
    {
        public LocationEvent LocationEvent { get; }

        public LocationEventMessage(LocationEvent locationEvent)
        {
            LocationEvent = locationEvent;
        }

        /// <summary>
        /// Copy constructor; shares the same LocationEvent instance rather than cloning it.
        /// </summary>
        public LocationEventMessage(LocationEventMessage locationEventMessage)
        {
            LocationEvent = locationEventMessage.LocationEvent;
        }
    }
}
