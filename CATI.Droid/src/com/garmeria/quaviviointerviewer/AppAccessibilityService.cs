using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.AccessibilityServices;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Provider;
using GarmeRia.AudioRecording.Android.Extensions;
using GarmeRia.AudioRecording.Android.Models;
using GarmeRia.AudioRecording.Models;
using GarmeRia.AudioRecording.Services;
using GarmeRia.Core;
using GarmeRia.FileSystem.NetStandardAndroid;
using Plugin.Permissions;

namespace com.garmeria.quaviviointerviewer
{
    /// <summary>
    /// The accessibility service the user turns on so the app may record calls. While it runs it
    /// records through the recorder built from <see cref="CatiAudioRecordingConfig"/> and
    /// <see cref="DeviceRecordingConfig"/>.
    /// </summary>
    [Service(Name = "com.garmeria.quaviviointerviewer.AppRecordingAccessibilityService", Permission = "android.permission.BIND_ACCESSIBILITY_SERVICE", Exported = true)]
    public class AppAccessibilityService : AccessibilityService
    {
        private static AppAccessibilityService _instance;

        private readonly RecordingAppConfig _appConfig = new CatiAudioRecordingConfig();
        private RecorderBuilder _builder;
        private IRecorder _recorder;
        private string _recentRecordingPath;
        private string _stopReason;
        private IDictionary<string, string> _extraData = new Dictionary<string, string>();

        /// <summary>The running service, or null while it is off.</summary>
        public static AppAccessibilityService GetInstance()
        {
            return _instance;
        }

        /// <summary>Whether the user has turned this service on in the accessibility settings.</summary>
        public static bool IsAccessibilityOn(Context context)
        {
            var enabled = Settings.Secure.GetString(context.ContentResolver, Settings.Secure.EnabledAccessibilityServices);
            var serviceId = new CatiAudioRecordingConfig().ServicePackageId;
            return enabled != null && enabled.Split(':').Contains(serviceId, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>Starts recording to the path on the running service; logged and ignored while it is off.</summary>
        public static void StartRecordingAsService(string filePath, string configPath, IDictionary<string, string> extraData)
        {
            if (_instance == null)
            {
                Log.Error("StartRecordingAsService: AppAccessibilityService is not running");
                RecordingLogger.AddToLog("StartRecordingAsService: AppAccessibilityService is not running", "error");
                return;
            }

            _instance.StartRecording(filePath, configPath, extraData);
        }

        /// <summary>Stops the running recording; the file written, or null.</summary>
        public static string StopRecordingAsService()
        {
            return _instance?.StopRecording("StopRecord");
        }

        /// <inheritdoc/>
        public override void OnCreate()
        {
            base.OnCreate();
            _builder = new RecorderBuilder(new FileSystemMobileAndroid(), _appConfig);
            _builder.UpdateDeviceConfig(new DeviceRecordingConfig());
            _instance = this;
        }

        /// <inheritdoc/>
        public override void OnDestroy()
        {
            StopRecording("ServiceDestroyed");
            _instance = null;
            base.OnDestroy();
        }

        /// <summary>Whether a recording is running.</summary>
        public bool IsRecording => _recorder?.IsRecording ?? false;

        /// <summary>Whether the app holds the microphone permission.</summary>
        public bool CanRecord()
        {
            return CheckSelfPermission(Android.Manifest.Permission.RecordAudio) == Permission.Granted;
        }

        /// <summary>Asks for the microphone permission.</summary>
        public Task RequestRecordAccessAsync()
        {
            return CrossPermissions.Current.RequestPermissionsAsync(Plugin.Permissions.Abstractions.Permission.Microphone);
        }

        /// <summary>MIME type of the recordings.</summary>
        public string GetMemeType()
        {
            return _recorder?.GetMemeType() ?? _builder?.GetDeviceConfig()?.GetMemeType() ?? "audio/basic";
        }

        /// <summary>Start of the running or last recording.</summary>
        public DateTime? GetStartTime()
        {
            return _recorder?.StartTime;
        }

        /// <summary>
        /// The audio devices ("Devices"), the ids of the inputs in use while recording ("ActiveIds")
        /// and what stopped the last recording ("Reason").
        /// </summary>
        public IDictionary<string, object> GetPlatformData()
        {
            var devices = (ApplicationContext.GetAudioManager()?.GetAudioDeviceInfoArray() ?? new Android.Media.AudioDeviceInfo[0])
                .Select(d => d.CreateAudioInputOutput())
                .ToList();
            var activeIds = new List<int>();
            foreach (var device in devices)
            {
                device.useDetected = IsRecording && device.inputType != InputType.DirectionOutput && device.inputType != InputType.DirectionUnknown;
                if (device.useDetected)
                {
                    activeIds.Add(device.id);
                }
            }

            return new Dictionary<string, object>
            {
                ["Devices"] = devices,
                ["ActiveIds"] = activeIds,
                ["Reason"] = _stopReason,
            };
        }

        /// <summary>Sets data kept with the recording.</summary>
        public void SetRecordingExtraData(IDictionary<string, string> extraData)
        {
            _extraData = extraData ?? new Dictionary<string, string>();
        }

        /// <summary>The data kept with the recording.</summary>
        public IDictionary<string, string> GetRecordingExtraData()
        {
            return _extraData;
        }

        /// <summary>The last file written.</summary>
        public string GetRecentRecordingPath()
        {
            return _recentRecordingPath;
        }

        private void StartRecording(string filePath, string configPath, IDictionary<string, string> extraData)
        {
            StopRecording("NewRecording");
            SetRecordingExtraData(extraData);
            if (configPath != null && File.Exists(configPath))
            {
                RecordingLogger.AddToLog("Recording config " + File.ReadAllText(configPath));
            }

            _stopReason = null;
            _recorder = _builder.Build();
            if (!_recorder.Start(filePath))
            {
                _recorder = null;
            }
        }

        private string StopRecording(string reason)
        {
            if (!IsRecording)
            {
                return null;
            }

            _stopReason = reason;
            _recentRecordingPath = _recorder.Stop();
            return _recentRecordingPath;
        }
    }
}
