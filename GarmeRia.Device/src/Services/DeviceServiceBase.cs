/*
 * Provides the platform-neutral part of IDeviceService. It keeps a registry of device event
 * objects built by DeviceEventFactory, plus one flag that decides whether those events run. It
 * also wraps Xamarin.Essentials and Plugin.Permissions calls for the clipboard, file picking,
 * sharing, launching URIs and store pages, dialing and permission checks. Events can be registered
 * before or after StartNetworkEventMessaging: registering starts an event at once only while the
 * flag is set, and StartNetworkEventMessaging starts everything registered so far. Platform
 * subclasses supply logs, popups, quitting, app settings and phone call state.
 */
using System.Collections.Generic;
using GarmeRia.Messaging.Common.Services;
using System.Threading.Tasks;
using GarmeRia.Core;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Essentials;
using System.Linq;
using GarmeRia.Device.Services.DeviceEvents;
using GarmeRia.Device.Models;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;

namespace GarmeRia.Device.Services
{
    public abstract class DeviceServiceBase : IDeviceService
    {
        private readonly IMessagingService _msgService;
        private readonly DeviceEventFactory _deviceEventFactory;

        /// <summary>
        /// One entry per event type, added by StartDeviceEvents and removed by RemoveDeviceEvent.
        /// Being in this registry does not mean an event is started; that also depends on
        /// ListeningForNetworkEvents.
        /// </summary>
        private Dictionary<DeviceEventType, IDeviceEvent> _deviceEvents = new Dictionary<DeviceEventType, IDeviceEvent>();

        public DeviceServiceBase(IMessagingService msgService)
        {
            _msgService = msgService ?? throw new System.ArgumentNullException(nameof(msgService));
            _deviceEventFactory = new DeviceEventFactory(_msgService);
        }

        /// <summary>
        /// A single start flag for every registered event, not only network ones. The start and
        /// stop methods set and clear it, and the add and remove methods read it so that registered
        /// events stay in step with it.
        /// </summary>
        public bool ListeningForNetworkEvents { get; private set; } = false;

        public void StartNetworkEventMessaging()
        {
            // A second call while already listening does nothing, so no event is started twice.
            if (ListeningForNetworkEvents) return;

            foreach(var e in _deviceEvents.Values)
            {
                e.StartEvent();
            }

            ListeningForNetworkEvents = true;
        }

        /// <summary>
        /// Registers each requested type at most once. A type that is already registered, or
        /// repeated later in the same array, is skipped with an info log. A new event starts at
        /// once only while listening is on; otherwise it waits for StartNetworkEventMessaging. Null
        /// input is ignored.
        /// </summary>
        public void StartDeviceEvents(DeviceEventType[] messages)
        {
            if (null == messages)
                return;

            foreach(var  m in messages)
            {
                if(_deviceEvents.ContainsKey(m))
                {
                    Log.Info($"{m} already started else-where");
                    continue;
                }

                var e = _deviceEventFactory.GetDeviceEvent(m);

                if(ListeningForNetworkEvents)
                {
                    e.StartEvent();
                }

                _deviceEvents.Add(m, e);
            }

            // Warns once per call, after the loop, when types were passed while listening is off.
            if(!ListeningForNetworkEvents)
            {
                Log.Warning("Registered for DeviceMessageType but the services are not started.  Call StartNetworkEventMessaging() to start the services.");
            }
        }

        public DeviceEventType[] GetCurrentListOfActiveDeviceEvents()
        {
            return _deviceEvents.Keys.ToArray();
        }

        /// <summary>
        /// Unregisters each listed type and stops it first only while listening is on, since events
        /// are started only in that state. Types that are not registered are logged and skipped.
        /// Null input is ignored.
        /// </summary>
        public void RemoveDeviceEvent(DeviceEventType[] messages)
        {
            if (null == messages)
                return;

            foreach (var m in messages)
            {
                if (!_deviceEvents.ContainsKey(m))
                {
                    Log.Info($"{m} not in the set of running messages");
                    continue;
                }

                if (ListeningForNetworkEvents)
                {
                    _deviceEvents[m].StopEvent();
                }

                _deviceEvents.Remove(m);
            }

            // Listening stays on even with an empty registry, so events added later start
            // immediately; the warning marks that state.
            if (ListeningForNetworkEvents && _deviceEvents.Count <= 0)
            {
                Log.Warning("All DeviceMessageTypes have been removed but the class is still set to listen for items when they are added");
            }
        }

        /// <summary>
        /// Does nothing when not listening. Events stay registered after stopping, so a later
        /// StartNetworkEventMessaging starts all of them again.
        /// </summary>
        public void StopNetworkEventMessaging()
        {
            if (!ListeningForNetworkEvents) return;

            ListeningForNetworkEvents = false;

            foreach (var e in _deviceEvents.Values)
            {
                e.StopEvent();
            }
        }

        public async Task<string> ClipboardGetTextAsync()
        {
            return await Clipboard.GetTextAsync();
        }

        public Task ClipboardSetTextAsync(string text)
        {
            return Clipboard.SetTextAsync(text);
        }

        /// <summary>
        /// Returns null when the picker result is null or when any exception is thrown and logged.
        /// On success the FileInfo holds the read stream opened here, and nothing in this method
        /// closes it.
        /// </summary>
        public async Task<FileInfo> GetDeviceFileThroughPickerAsync()
        {
            FileInfo fileInfo = null;

            try
            {
                var result = await FilePicker.PickAsync();
                if (null != result)
                {
                    fileInfo = new FileInfo(result.FileName, result.FullPath);
                    fileInfo.ContentType = result.ContentType;
                    fileInfo.Stream = await result.OpenReadAsync();
                }
            }
            catch (System.Exception e)
            {
                Log.Error("Error while using the FilePicker",e);
            }

            return fileInfo;
        }

        public Task LaunchNativeShareAsync(string chooserTitle, string subject, string message, string link = null)
        {
            return Share.RequestAsync(new ShareTextRequest
            {
                Title = chooserTitle,
                Subject = subject,
                Text = message,
                Uri = (string.IsNullOrEmpty(link) ? null : link ) 
                
            });
        }

        public Task LaunchNativeShareAsync(string chooserTitle, string filePath, string mimeType)
        {
            var file = new ShareFile(filePath, mimeType);

            return Share.RequestAsync(new ShareFileRequest
            {
                Title = chooserTitle,
                File = file
            });
        }

        public abstract void QuitApplication();
        public abstract void ClearLogs();
        public abstract void DevicePopup(string msg, PopUpTime length);
        public abstract Task<string> GetLogsAsync(string tag, int lines);
        public abstract Task LaunchAppSettingsAsync(string package);

        /// <summary>
        /// Checks CanOpenAsync first, so a URI that cannot be opened is logged and reported as
        /// false without trying to open it.
        /// </summary>
        public async Task<bool> LaunchUriAsync(string uri)
        {
            if (! await Launcher.CanOpenAsync(uri))
            {
                Log.Error($"Unable to open uri {uri}");
                return false;
            }
            return await Launcher.TryOpenAsync(uri);
        }

        /// <summary>
        /// On Android it tries the market: scheme first and, if that fails, falls back to the Play
        /// Store web page. Every other platform gets the itms-apps review URL. The outcome of the
        /// last attempt is not returned.
        /// </summary>
        public async Task LaunchStoreAsync(string packageId)
        {
            if(Xamarin.Forms.Device.RuntimePlatform == GarmeRiaDevice.Android)
            {
                var uri = "market://details?id=" + packageId;

                if (!await Launcher.TryOpenAsync(uri))
                {
                    uri = "https://play.google.com/store/apps/details?id=" + packageId;
                    await Launcher.TryOpenAsync(uri);
                }
            }
            else
            {
                var uri = "itms-apps://itunes.apple.com/app/id" + packageId + "?action=write-review";
                await Launcher.TryOpenAsync(uri);
            }
        }

        public abstract Task<DeviceEventPhoneCallStatus> GetPhoneCallStatusAsync();

        public abstract bool IsPhoneStateRunning { get; }

        /// <summary>
        /// By default only delegates to LaunchDialerAsync.
        /// </summary>
        public virtual async Task<bool> MakeCallAsync(string phoneNumber)
        {
            return await LaunchDialerAsync(phoneNumber);
        }

        public virtual async Task<bool> LaunchDialerAsync(string phoneNumber)
        {
            bool success = false;
            string dial = phoneNumber.Trim();

            // Always ensures a leading plus: " 123 " is trimmed to "123", becomes "+123" and then
            // the URI "tel:+123". A number that already starts with + is left as it is.
            if (!dial.StartsWith("+"))
            {
                dial = "+" + dial;
            }

            var uri = "tel:" + dial;

            try
            {
                Log.Info("Calling " + dial);
                if(await Launcher.CanOpenAsync(uri))
                {
                    success = await Launcher.TryOpenAsync(uri);
                }    

                // When tel: cannot be opened or fails, falls back to the Essentials PhoneDialer
                // and counts that as success unless it throws. The catch blocks below turn its
                // exceptions into false.
                if (!success)
                {
                    PhoneDialer.Open(dial);
                    success = true;
                }
            }
            catch (System.ArgumentNullException ane)
            {
                Log.Error("Number '" + dial + "' was null or white space", ane);
                success = false;
            }
            catch (FeatureNotSupportedException fnse)
            {
                Log.Error("Phone Dialer is not supported", fnse);
                success = false;
            }
            catch (System.Exception e)
            {
                Log.Error("Unexpected Exception while using the phone dialoer", e);
                success = false;
            }

            return success;
        }

        public abstract Task StartPhoneCallStateMessaging();

        public abstract Task StopPhoneCallStateMessaging();

        public async Task<PermissionStatus> GetPermissionStatusAsync(Permission permission)
        {
            return await CrossPermissions.Current.CheckPermissionStatusAsync(permission);
        }

        /// <summary>
        /// Checks each permission, collects those not yet granted and requests them all in one
        /// call. Returns the first non-granted result in request order. Returns Granted when
        /// nothing needed asking, when every result is granted, or when a requested permission is
        /// missing from the results.
        /// </summary>
        public async Task<PermissionStatus> GetAndRequestPermissionStatusAsync(Permission[] permissions)
        {
            var showRational = Xamarin.Forms.Device.RuntimePlatform == GarmeRiaDevice.Android;
            List<Permission> requestPermissions = new List< Permission>();

            foreach (var p in permissions)
            {
                if (await GetPermissionStatusAsync(p) == PermissionStatus.Granted)
                    continue;

                requestPermissions.Add(p);

                if(showRational)
                    await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(p);
            }

            if (requestPermissions.Count > 0)
            {
                var results = await CrossPermissions.Current.RequestPermissionsAsync(requestPermissions.ToArray());

                foreach (var p in requestPermissions)
                {
                    // Example: asking for Camera and Storage with Camera already granted requests
                    // only Storage; if Storage comes back Denied, the method returns Denied.
                    if (results.ContainsKey(p) && results[p] != PermissionStatus.Granted)
                        return results[p];
                }
            }

            return PermissionStatus.Granted;
        }

        /// <summary>
        /// Stops at the first failing permission and logs it. Contacts also passes when its status
        /// is Unknown, while every other permission must be Granted. An empty array gives true.
        /// Unlike GetAndRequestPermissionStatusAsync, this never prompts the user.
        /// </summary>
        public async Task<bool> HasPermissionsAsync(Permission[] permissions)
        {
            bool ret = true;

            foreach (var p in permissions)
            {
                var status = await GetPermissionStatusAsync(p);

                if (p != Permission.Contacts)
                {
                    ret = status == PermissionStatus.Granted;
                }
                else
                {
                    ret = status == PermissionStatus.Granted || status == PermissionStatus.Unknown;
                }

                if (!ret)
                {
                    Log.Warning($"Permission that failed: {p} {status}");
                    break;
                }
            }

            return ret;
        }
    }
}
