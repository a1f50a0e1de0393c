/*
 * Extends single-shot retrieval with a running location service that raises events for fixes and
 * errors and keeps the last of each. StartServiceAsync optionally takes a messaging service, and
 * IsServiceRunning reports whether the service is between start and stop. Callers can read the
 * cached last events directly, or await one with a timeout.
 */
using System;
using System.Threading.Tasks;
using GarmeRia.Device.Models;
using GarmeRia.Messaging.Common.Services;

namespace GarmeRia.Device.Services
{
    public interface ILocationService: ILocationRetriever
    {
        event EventHandler<LocationMessage> LocationMessageHandler;
        event EventHandler<LocationErrorMessage> LocationErrorMessageHandler;

        bool IsServiceRunning { get; }

        Task<bool> StartServiceAsync(IMessagingService msgService = null);

        Task<bool> StopServiceAsync();

        LocationErrorMessage GetLastLocationErrorEvent();

        LocationMessage GetLastLocationEvent();

        /// <summary>
        /// The last fix; with none cached and <paramref name="requestIfMissing"/> set, asks for one.
        /// </summary>
        Task<LocationMessage> GetLastLocationEventAsync(TimeSpan? timeout = null, bool requestIfMissing = true, string guid = null);
    }
}
