using System;
using System.Threading;
using System.Threading.Tasks;
using GarmeRia.Device.Models;

namespace GarmeRia.Device.Services
{
    /// <summary>
    /// Retrieve location based off a singular shot of the device's long and lat
    /// </summary>
    public interface ILocationRetriever
    {
        /// <summary>
        /// Request device to open up location\gps settings screen
        /// </summary>
        /// <returns>True on success, otherwise false</returns>
        bool OpenLocationSettings();

        /// <summary>
        /// Whether location is switched on in the device's settings
        /// </summary>
        bool IsLocationEnabled { get; }

        /// <summary>
        /// Takes a single location retrieval from the device's location services
        /// </summary>
        /// <param name="accuracy">Desired accuracy</param>
        /// <param name="timeout">How long to wait for a fix</param>
        /// <param name="cancellationToken">Cancels the wait</param>
        /// <returns>Location response, if SUCCESS read location value for retrieved value, else some type of error happened</returns>
        Task<LocationResponse> GetLocationAsync(LocationAccuracy accuracy = LocationAccuracy.Default, TimeSpan? timeout = null, CancellationToken? cancellationToken = null);
    }
}
