using System.Threading.Tasks;

namespace GarmeRia.Device.Android.Services
{
    /// <summary>
    /// A source of continuous position updates (a platform location provider); fixes and errors go
    /// to the listeners set on it.
    /// </summary>
    public interface ILocationServiceLocation
    {
        /// <summary>Whether updates are being received.</summary>
        bool IsRunning { get; }

        /// <summary>Whether location is switched on in the device's settings.</summary>
        bool IsEnabled { get; }

        /// <summary>Sets who receives the fixes.</summary>
        void SetLocationListener(ILocationListener listener);

        /// <summary>Sets who receives the errors.</summary>
        void SetLocationErrorListener(ILocationErrorListener listener);

        /// <summary>Stops sending fixes to the listener.</summary>
        void ClearLocationListener();

        /// <summary>Stops sending errors to the listener.</summary>
        void ClearLocationErrorListener();

        /// <summary>Starts receiving updates; false when they cannot be started.</summary>
        Task<bool> StartLocationListeningAsync();

        /// <summary>Stops receiving updates.</summary>
        Task<bool> StopLocationListeningAsync();
    }
}
