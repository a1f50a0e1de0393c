using System.Threading.Tasks;
using GarmeRia.Device.Services.DeviceEvents;
using Plugin.Permissions.Abstractions;

namespace GarmeRia.Device.Services
{
    public enum PopUpTime
    {
        SHORT,
        LONG,
        Short = SHORT,
        Long = LONG
    }

    public interface IDeviceService
    {
        /// <summary>
        /// Closes the app (the load failure dialog's buttons call it).
        /// </summary>
        void QuitApplication();

        void ClearLogs();

        /// <summary>
        /// Present a popup just above the phone's keyboard
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="length"></param>
        void DevicePopup(string msg, PopUpTime length);

        /// <summary>
        /// Retrieve previously recorded logs
        /// </summary>
        /// <param name="tag">Tag to filter data/logs</param>
        /// <param name="lines">Max lines to gather</param>
        /// <returns></returns>
        Task<string> GetLogsAsync(string tag, int lines);

        /// <summary>
        /// Reflects whether network messaging has been started and not yet stopped.
        /// </summary>
        bool ListeningForNetworkEvents { get; }

        void StartNetworkEventMessaging();
        /// <summary>
        /// Takes an array of event types so several can be started in one call.
        /// </summary>
        void StartDeviceEvents(DeviceEventType[] messages);

        DeviceEventType[] GetCurrentListOfActiveDeviceEvents();

        /// <summary>
        /// Takes the same array form as StartDeviceEvents, stopping the listed event types.
        /// </summary>
        void RemoveDeviceEvent(DeviceEventType[] messages);

        void StopNetworkEventMessaging();

        // ReSharper disable InconsistentNaming

        // Clipboard functions
        Task<string> ClipboardGetTextAsync();
        Task ClipboardSetTextAsync(string text);

        // Dialer functions
        Task<bool> LaunchDialerAsync(string phoneNumber);
        Task<bool> MakeCallAsync(string phoneNumber);
        
        // Permissions
        Task<PermissionStatus> GetPermissionStatusAsync(Permission permission);
        /// <summary>
        /// Requests the permissions that are missing and returns a single combined status.
        /// </summary>
        Task<PermissionStatus> GetAndRequestPermissionStatusAsync(Permission[] permissions);
        Task<bool> HasPermissionsAsync(Permission[] permissions);        

        // Phone/GSM States
        Task<DeviceEventPhoneCallStatus> GetPhoneCallStatusAsync();

        bool IsPhoneStateRunning { get; }        

        /// <summary>
        /// Starts sending phone call state messages; IsPhoneStateRunning reports whether this is
        /// active.
        /// </summary>
        Task StartPhoneCallStateMessaging();

        Task StopPhoneCallStateMessaging();

        /// <summary>
        /// Launch a file picker to retrieve a file from the device's storage
        /// </summary>
        /// <returns>File info on success, otherwise null</returns>
        Task<GarmeRia.Device.Models.FileInfo> GetDeviceFileThroughPickerAsync();

        Task<bool> LaunchUriAsync(string uri);

        Task LaunchStoreAsync( string packageId );

        Task LaunchAppSettingsAsync( string package );

        Task LaunchNativeShareAsync(string chooserTitle, string subject, string message, string link);

        /// <summary>
        /// File overload; the mimeType tells the share target how to treat the file.
        /// </summary>
        Task LaunchNativeShareAsync(string chooserTitle, string filePath, string mimeType);
    }
}
