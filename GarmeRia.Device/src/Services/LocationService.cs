using System;
using System.Threading;
using System.Threading.Tasks;
using GarmeRia.Device.Extensions;
using GarmeRia.Device.Models;
using GarmeRia.Messaging.Common.Services;

namespace GarmeRia.Device.Services
{
    /// <summary>
    /// The app's location service: asks the platform's <see cref="ILocationRetriever"/> for fixes,
    /// keeps the last fix and the last error, and sends each as a <see cref="LocationMessage"/> or
    /// <see cref="LocationErrorMessage"/> while it runs.
    /// </summary>
    public class LocationService : ILocationService
    {
        private readonly ILocationRetriever _retriever;
        private IMessagingService _msgService;
        private LocationMessage _lastLocation;
        private LocationErrorMessage _lastError;

        /// <summary>
        /// A service over the platform's retriever; messages go through <paramref name="msgService"/>.
        /// </summary>
        public LocationService(ILocationRetriever retriever, IMessagingService msgService)
        {
            _retriever = retriever ?? throw new ArgumentNullException(nameof(retriever));
            _msgService = msgService;
        }

        /// <inheritdoc/>
        public event EventHandler<LocationMessage> LocationMessageHandler;

        /// <inheritdoc/>
        public event EventHandler<LocationErrorMessage> LocationErrorMessageHandler;

        /// <inheritdoc/>
        public bool IsServiceRunning { get; private set; }

        /// <inheritdoc/>
        public bool IsLocationEnabled => _retriever.IsLocationEnabled;

        /// <inheritdoc/>
        public bool OpenLocationSettings()
        {
            return _retriever.OpenLocationSettings();
        }

        /// <summary>
        /// Marks the service running and asks for a first fix, which is sent to the subscribers.
        /// </summary>
        public async Task<bool> StartServiceAsync(IMessagingService msgService = null)
        {
            _msgService = msgService ?? _msgService;
            IsServiceRunning = true;
            await GetLocationAsync();
            return true;
        }

        /// <inheritdoc/>
        public Task<bool> StopServiceAsync()
        {
            IsServiceRunning = false;
            return Task.FromResult(true);
        }

        /// <summary>
        /// Asks the retriever for a fix; a fix is kept and sent as a <see cref="LocationMessage"/>,
        /// a failure as a <see cref="LocationErrorMessage"/>.
        /// </summary>
        public async Task<LocationResponse> GetLocationAsync(LocationAccuracy accuracy = LocationAccuracy.Default, TimeSpan? timeout = null, CancellationToken? cancellationToken = null)
        {
            var response = await _retriever.GetLocationAsync(accuracy, timeout, cancellationToken);

            if (response.IsSuccess())
            {
                _lastLocation = new LocationMessage(DateTime.UtcNow, response.Location);
                LocationMessageHandler?.Invoke(this, _lastLocation);
                _msgService?.Send(_lastLocation);
            }
            else
            {
                _lastError = response.ToLocationErrorEvent();
                LocationErrorMessageHandler?.Invoke(this, _lastError);
                _msgService?.Send(_lastError);
            }

            return response;
        }

        /// <inheritdoc/>
        public LocationErrorMessage GetLastLocationErrorEvent()
        {
            return _lastError;
        }

        /// <inheritdoc/>
        public LocationMessage GetLastLocationEvent()
        {
            return _lastLocation;
        }

        /// <inheritdoc/>
        public async Task<LocationMessage> GetLastLocationEventAsync(TimeSpan? timeout = null, bool requestIfMissing = true, string guid = null)
        {
            if (_lastLocation == null && requestIfMissing)
            {
                await GetLocationAsync(LocationAccuracy.Default, timeout);
            }

            return _lastLocation;
        }
    }
}
