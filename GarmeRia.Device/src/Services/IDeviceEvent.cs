namespace GarmeRia.Device.Services
{
    /// <summary>
    /// Implementations subscribe in StartEvent and unsubscribe in StopEvent; calls should be
    /// paired.
    /// </summary>
    internal interface IDeviceEvent
    {
        /// <summary>
        /// Starts the device event, starts listening to data. Call <see cref="StopEvent"/> to close data stream
        /// To re-use an event call this function again
        /// </summary>
        void StartEvent();

        /// <summary>
        /// Stops the device event, should stop the event from monitoring
        /// </summary>
        void StopEvent();
    }
}
