using System;
using System.Threading.Tasks;
using GarmeRia.Messaging.Common.Services;

namespace GarmeRia.Device.Services
{
    public interface ILocationService: ILocationRetriever
    {
        event EventHandler<LocationEvent> LocationEventHandler;
        event EventHandler<LocationErrorEvent> LocationErrorEventHandler;

        bool IsServiceRunning { get; }

        /// <summary>
        /// The messaging service is optional; without one, updates go only through the events
        /// above.
        /// </summary>
        Task<bool> StartServiceAsync(IMessagingService msgService = null);

        Task<bool> StopServiceAsync();

        /// <summary>
        /// Returns the last cached result without querying the device; the async form can fetch.
        /// </summary>
        LocationErrorEvent GetLastLocationErrorEvent();

        LocationEvent GetLastLocationEvent();

        Task<LocationEvent> GetLastLocationEventAsync();
    }
}
