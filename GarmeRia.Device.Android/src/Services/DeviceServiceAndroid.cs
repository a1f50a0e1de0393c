/*
 * Implements the device service on Android: quitting the app, toasts, logcat access, opening app
 * settings, placing calls and tracking phone call state. Audio and telephony system services are
 * fetched from the application context on first use and cached. Call-state tracking registers one
 * of two listeners depending on API level: a TelephonyCallback on a dedicated single-thread
 * executor from API 31, otherwise a PhoneStateListener. Each listener forwards state changes to
 * the messaging service as DeviceEventPhoneCallStatus. StartPhoneCallStateMessaging and
 * StopPhoneCallStateMessaging pair up through the listener fields, which also drive
 * IsPhoneStateRunning.
 */
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Telephony;
using Android.Widget;
using GarmeRia.Core;
using GarmeRia.Device.Extensions;
using GarmeRia.Device.Services.DeviceEvents;
using GarmeRia.Messaging.Common.Model;
using GarmeRia.Messaging.Common.Services;
using Plugin.CurrentActivity;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Java.Lang;

namespace GarmeRia.Device.Android.Services
{
    using Device = GarmeRia.Device.Services;

    public class DeviceServiceAndroid : Device.DeviceServiceBase
    {
        readonly IMessagingService _msgService;
        global::Android.Media.AudioManager _audioManager;
        TelephonyManager _telephonyManager;
        /// <summary>
        /// This field is set only while call-state tracking runs on API 31 and above. It is paired
        /// with executorSerice, which delivers its callbacks.
        /// </summary>
        MyTelephonyCallbackListener telephonyCallback;
        Java.Util.Concurrent.IExecutorService executorSerice;
        #pragma warning disable 0618
        [Obsolete]
        PhoneCallDetector phoneStateListener;
        #pragma warning restore 0618
        public DeviceServiceAndroid(IMessagingService msgService)
            : base(msgService)
        {
            _msgService = msgService ?? throw new ArgumentNullException(nameof(msgService));
        }
        public AudioManager AudioManager
        {
            get
            {
                // If GetSystemService returns null, nothing is cached and the lookup repeats on
                // each read.
                if (_audioManager == null)
                {
                    var context = global::Android.App.Application.Context;
                    _audioManager = (AudioManager)context.GetSystemService(global::Android.Content.Context.AudioService);
                }

                return _audioManager;
            }
        }
        public TelephonyManager TelephonyManager
        {
            get
            {
                if (_telephonyManager == null)
                {
                    var context = global::Android.App.Application.Context;
                    _telephonyManager = (TelephonyManager)context.GetSystemService(global::Android.Content.Context.TelephonyService);
                }

                return _telephonyManager;
            }
        }
        public override void QuitApplication()
        {
            var activity = CrossCurrentActivity.Current?.Activity;
            // FinishAffinity closes this activity and the ones below it in the task that share its
            // affinity. With no current activity, nothing happens.
            activity?.FinishAffinity();
        }
        public override void ClearLogs()
        {
            string clearCommand = "logcat -c";
            // Runs 'logcat -c' in a separate process to clear the log buffer; the process is not
            // waited for.
            Runtime.GetRuntime()?.Exec(clearCommand);
        }

        public override void DevicePopup(string msg, Device.PopUpTime length)
        {
            // Toasts must be shown on the UI thread, so a call from another thread re-enters this
            // method there and returns at once.
            if (!ThreadHelper.OnUiThread)
            {
                ThreadHelper.RunOnUiThread(() => DevicePopup(msg, length));
                return;
            }

            var mlength = (length == Device.PopUpTime.Long) ? ToastLength.Long : ToastLength.Short;
            var toast = Toast.MakeText(global::Android.App.Application.Context, msg, mlength);

            toast?.Show();
        }
        public override async Task<string> GetLogsAsync(string tag, int lineCount)
        {
            LinkedList<string> logLines = new LinkedList<string>();
            try
            {
                StreamReader sr = null;
                // The -d flag dumps the current buffer and exits, so the read loop below reaches
                // end of stream. The filter keeps every level for the given tag and only errors
                // for all other tags.
                string[] logcatCommand = { "logcat", "-d", tag + ":V", "*:E" };
                var logCat = Runtime.GetRuntime()?.Exec(logcatCommand);
                if (logCat != null)
                {
                    sr = new StreamReader(logCat.InputStream, Encoding.UTF8);
                }

                if (sr != null)
                {
                    string line = null;
                    // Reads until end of stream, dropping empty lines and keeping the rest in
                    // their original order.
                    do
                    {
                        line = await sr.ReadLineAsync();
                        if (!string.IsNullOrEmpty(line))
                        {
                            logLines.AddLast(line);
                        }
                    } while (line != null);

                    sr.Close();
                }
            }
            catch (System.Exception ex)
            {
                Core.Log.Warning("Exception while trying to get the logs", ex);
            }

            var i = 0;
            var lines = string.Empty;
            // Lines are taken from the end, so the newest come first. With buffered lines A, B, C,
            // D and lineCount 2, the result is D, newline, C, newline. The Count test runs first,
            // so i only advances while lines remain. A lineCount of zero or less gives an empty
            // string.
            while (logLines.Count > 0 && i++ < lineCount)
            {
                lines += (logLines.Last.Value + "\n");
                logLines.RemoveLast();
            }

            return lines;
        }

        public override Task LaunchAppSettingsAsync(string package)
        {
            Intent intent = new Intent("android.settings.APPLICATION_DETAILS_SETTINGS", global::Android.Net.Uri.Parse("package:" + package));
            // NewTask is required because the activity is started from the application context
            // rather than from an activity.
            intent.AddFlags(ActivityFlags.NewTask);

            var context = global::Android.App.Application.Context;
            context.StartActivity(intent);
            return Task.FromResult(true);
        }

        public override async Task<bool> MakeCallAsync(string phoneNumber)
        {
            var context = global::Android.App.Application.Context;
            // Without a context no intent can be started, so the dialer fallback handles the
            // number.
            if (context == null)
            {
                return await LaunchDialerAsync(phoneNumber);
            }

            // Null becomes empty, the number is trimmed, and a leading '+' is added when missing.
            // For example, ' 15551234567 ' becomes '+15551234567', and an empty input becomes '+'.
            var normalizedPhoneNumber = phoneNumber ?? "";
            normalizedPhoneNumber = normalizedPhoneNumber.Trim();
            if (!normalizedPhoneNumber.StartsWith("+"))
            {
                normalizedPhoneNumber = "+" + normalizedPhoneNumber;
            }

            // ACTION_CALL places the call directly instead of opening the dialer. If starting it
            // throws, for example because call permission is missing, the catch blocks fall back
            // to the dialer. That fallback receives the number as passed in, not the normalized
            // one.
            var intent = new Intent(Intent.ActionCall);
            var mIntent = intent.AddFlags(ActivityFlags.MultipleTask | ActivityFlags.NewTask);
            mIntent.SetData(global::Android.Net.Uri.Parse("tel:" + normalizedPhoneNumber));
            try
            {
                context.StartActivity(mIntent);
                return true;
            }
            catch (ActivityNotFoundException ex)
            {
                Core.Log.Warning($"ActivityNotFoundException while running 'MakeCallAsync' attempting to launch the dialer", ex);
                return await LaunchDialerAsync(phoneNumber);
            }
            catch (System.Exception ex)
            {
                Core.Log.Error($"Error while running 'MakeCallAsync' attempting to launch the dialer.", ex);
                return await LaunchDialerAsync(phoneNumber);
            }
        }

        public override Task<DeviceEventPhoneCallStatus> GetPhoneCallStatusAsync()
        {
            var phoneCallState = GetPhoneCallState();
            var mevent = new DeviceEventPhoneCallStatus(DateTime.UtcNow, phoneCallState);
            return Task.FromResult(mevent);
        }

        public int GetPhoneCallState()
        {
            var state = GetPhoneMode();

            // Maps the audio mode onto TelephonyManager call-state values. Ringtone maps to
            // Ringing; in-call, communication and call-screening modes map to Offhook; Normal and
            // Current map to Idle. Invalid and any unlisted mode give -1, and an unlisted mode is
            // also logged as critical.
            switch (state)
            {
                case Mode.Invalid:
                    return -1;
                case Mode.Current:
                    return (int)CallState.Idle;
                case Mode.Normal:
                    return (int)CallState.Idle;
                case Mode.Ringtone:
                    return (int)CallState.Ringing;
                case Mode.InCall:
                case Mode.InCommunication:
                case Mode.CallScreening:
                    return (int)CallState.Offhook;
                default:
                    Core.Log.Critical($"Unexpected PhoneModeState {(int)state} ({state})");
                    return -1;
            }
        }

        internal global::Android.Media.Mode GetPhoneMode()
        {
            // The AudioManager getter can yield null, in which case Invalid is returned and
            // GetPhoneCallState turns it into -1.
            if (AudioManager == null)
            {
                Core.Log.Error("AudioManager is null, returning Mode.Invalid");
                return Mode.Invalid;
            }

            return AudioManager.Mode;
        }

        public override bool IsPhoneStateRunning
        {
            get
            {
                // True while either listener is registered, whichever API path started it.
                return (telephonyCallback != null) || (phoneStateListener != null);
            }
        }

        public override Task StartPhoneCallStateMessaging()
        {
            Core.Log.Info("Start Listening to Phone Call State");
            // API 31 and above use a TelephonyCallback delivered on a single-thread executor
            // created here; older levels take the PhoneStateListener path. In both branches, a
            // second call while a listener is registered does nothing.
            if ((int)Build.VERSION.SdkInt >= 31)
            {
                if (telephonyCallback == null)
                {
                    telephonyCallback = new MyTelephonyCallbackListener(this, _msgService);
                    executorSerice = Java.Util.Concurrent.Executors.NewSingleThreadExecutor();

                    TelephonyManager.RegisterTelephonyCallback(executorSerice, telephonyCallback);
                }
            }
            else if (phoneStateListener == null)
            {
                phoneStateListener = new PhoneCallDetector(this, _msgService);
                // Subscribes to call state and signal strength, although PhoneCallDetector
                // overrides only the call-state handler.
                TelephonyManager.Listen(phoneStateListener, PhoneStateListenerFlags.CallState | PhoneStateListenerFlags.SignalStrength);
            }

            return Task.CompletedTask;
        }

        public override Task StopPhoneCallStateMessaging()
        {
            Core.Log.Info("Stop Listening to Phone Call State");
            if ((int)Build.VERSION.SdkInt >= 31)
            {
                if (telephonyCallback != null)
                {
                    // The callback is unregistered before its executor is shut down. Both fields
                    // are then cleared, so a later start registers afresh.
                    TelephonyManager.UnregisterTelephonyCallback(telephonyCallback);
                    executorSerice.Shutdown();
                    executorSerice = null;
                    telephonyCallback = null;
                }
            }
            else if (phoneStateListener != null)
            {
                // Listening with None removes every event subscription for this listener.
                TelephonyManager.Listen(phoneStateListener, PhoneStateListenerFlags.None);
                phoneStateListener = null;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Receives updates on the executor passed at registration. Call states are published to
        /// the messaging service on its background thread, while signal strength is only logged.
        /// </summary>
        internal class MyTelephonyCallbackListener : TelephonyCallback, TelephonyCallback.ISignalStrengthsListener, TelephonyCallback.ICallStateListener
        {
            readonly DeviceServiceAndroid _parent;
            readonly IMessagingService _msgService;
            internal MyTelephonyCallbackListener(DeviceServiceAndroid deviceServiceAndroid, IMessagingService msgService)
            {
                _parent = deviceServiceAndroid ?? throw new ArgumentNullException(nameof(deviceServiceAndroid));
                _msgService = msgService ?? throw new ArgumentNullException(nameof(msgService));
            }
            public void OnCallStateChanged(int state)
            {
                Core.Log.Info($"{nameof(MyTelephonyCallbackListener)}.{nameof(OnCallStateChanged)} state = {state}");
                // Sends the raw call-state integer, which uses the same numbering as
                // GetPhoneCallState's results.
                _msgService.Send(new DeviceEventPhoneCallStatus(DateTime.UtcNow, state), MessagingThread.Background);
            }
            public void OnSignalStrengthsChanged(SignalStrength signalStrength)
            {
                Core.Log.Info($"{nameof(MyTelephonyCallbackListener)}.{nameof(OnSignalStrengthsChanged)} signal strength level = {signalStrength.Level}");
            }
        }

        #pragma warning disable 0618
        /// <summary>
        /// Serves as the listener below API 31. Each call-state change is logged with the phone
        /// number it reports and published as its integer value.
        /// </summary>
        [Obsolete]
        internal class PhoneCallDetector : PhoneStateListener
        {
            readonly DeviceServiceAndroid _parent;
            readonly IMessagingService _msgService;
            internal PhoneCallDetector(DeviceServiceAndroid deviceServiceAndroid, IMessagingService msgService)
            {
                _parent = deviceServiceAndroid ?? throw new ArgumentNullException(nameof(deviceServiceAndroid));
                _msgService = msgService ?? throw new ArgumentNullException(nameof(msgService));
            }
            [Obsolete]
            public override void OnCallStateChanged([GeneratedEnum] CallState state, string phoneNumber)
            {
                base.OnCallStateChanged(state, phoneNumber);
                Core.Log.Info($"{nameof(PhoneCallDetector)}.{nameof(OnCallStateChanged)} CallState {state} and PhoneNumber {phoneNumber}");

                _msgService.Send(new DeviceEventPhoneCallStatus(DateTime.UtcNow, (int)state), MessagingThread.Background);
            }
        }
        #pragma warning restore 0618
    }
}
