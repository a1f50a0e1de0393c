/*
 * Adapts the Android RecordingAccessibilityService to IAudioRecordingService. Queries go through
 * the running service instance, which can be null before the accessibility service has started. In
 * that case each member returns a neutral value instead: false, null, an empty dictionary or a
 * completed task, and some of them log an error. Starting and stopping use static calls on the
 * service class instead. Stopping is attempted only after IsRecording reports true.
 */
using Android.App;
using Android.Content.PM;
using System;
using System.IO;
using System.Collections.Generic;
using GarmeRia.AudioRecording.Services;
using GarmeRia.InversionOfControl.Common;
using GarmeRia.FileSystem.Common;
using GarmeRia.Core;
using System.Threading.Tasks;

namespace CATI.Droid.Services
{
    public class RecordingServiceAbstraction : IAudioRecordingService
    {
        private const bool USES_ACCESSIBILITY_SERVICE = true;

        private readonly IInversionOfControl _ioc;
        private readonly IFileSystemMobile _fileSystem;

        /// <summary>
        /// Returns the running service instance or null. Every instance-based member below checks
        /// for that null before using it.
        /// </summary>
        private IAudioRecordingService GetAudioRecordingService()
        {
            return com.garmeria.quaviviointerviewer.RecordingAccessibilityService.GetInstance();
        }

        /// <summary>
        /// Uses a static entry point rather than the instance, so a start request does not depend
        /// on GetInstance() having returned a service yet.
        /// </summary>
        private static void StartRecordingService(string filePath, string configPath, IDictionary<string, string> extraData)
        {
                com.garmeria.quaviviointerviewer.RecordingAccessibilityService.StartRecordingAsService(filePath, configPath, extraData);
        }

        private static string StopRecordingService()
        {
            return com.garmeria.quaviviointerviewer.RecordingAccessibilityService.StopRecordingAsService();
        }

        public RecordingServiceAbstraction(IInversionOfControl ioc, IFileSystemMobile fileSystem)
        {
            _ioc = ioc ?? throw new ArgumentNullException(nameof(ioc));
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        }

        public bool UsesAccessibilityService => USES_ACCESSIBILITY_SERVICE;

        public bool IsRecording
        {
            get
            {
                var service = GetAudioRecordingService();
                if (service == null)
                {
                    return false;
                }
                else
                {
                    return service.IsRecording;
                }
            }
        }

        public bool CanRecord()
        {
            var service = GetAudioRecordingService();
            if (service == null)
            {
                return false;
            }
            else
            {
                return service.CanRecord();
            }            
        }

        public string GetMemeType()
        {
            var service = GetAudioRecordingService();

            // When no service is running, the type falls back to "audio/basic", so callers always
            // get a non-null value.
            return service?.GetMemeType() ?? "audio/basic";
        }

        public DateTime? GetStartTime()
        {
            var service = GetAudioRecordingService();
            if (service == null)
            {
                return null;
            }
            else
            {
                return service.GetStartTime();
            }
        }

        public IDictionary<string, object> GetPlatformData()
        {
            var service = GetAudioRecordingService();
            if (service == null)
            {
                // A missing service is only logged, not thrown. The caller receives an empty
                // dictionary instead.
                Log.Error("RecordingServiceAbstraction is not running yet, GetInstance() returned null");
            }
            return service?.GetPlatformData() ?? new Dictionary<string, object>();
        }

        public Task RequestRecordAccessAsync()
        {
            var service = GetAudioRecordingService();
            if (service != null)
            {
                return service.RequestRecordAccessAsync();
            }
            else
            {
                // With no instance there is nothing to request. A completed task still lets
                // callers await the call uniformly.
                return Task.CompletedTask;
            }
        }

        public void SetExtraData(IDictionary<string, string> extraData)
        {
            var service = GetAudioRecordingService();
            if (service == null)
            {
                Log.Error("SetExtraData RecordingServiceAbstraction is not running yet, GetInstance() returned null");
                // Without a running service the extra data is discarded after logging, not queued
                // for later.
                return;
            }
            service.SetExtraData(extraData);
        }

        public IDictionary<string, string> GetExtraData()
        {
            var service = GetAudioRecordingService();
            if (service == null)
            {
                Log.Error("GetExtraData RecordingServiceAbstraction is not running yet, GetInstance() returned null");
            }
            return service?.GetExtraData() ?? new Dictionary<string, string>();
        }

        public string GetRecentRecordingPath()
        {
            var service = GetAudioRecordingService();
            if (service == null)
            {
                Log.Error("GetRecentRecordingPath RecordingServiceAbstraction is not running yet, GetInstance() returned null");
            }
            // Unlike the dictionary getters, this returns null rather than an empty value when no
            // service is running.
            return service?.GetRecentRecordingPath();
        }

        public bool StartRecord(string filePath, IDictionary<string, string> extraData)
        {
            // The config file sits in the app directory. For example, "/data/app" gives
            // "/data/app/record.config".
            var configPath = System.IO.Path.Combine(_fileSystem?.GetAppDirectory(), "record.config");
            StartRecordingService(filePath, configPath, extraData);
            // Returns true whatever the static start call did, so this value does not confirm that
            // recording began.
            return true;
        }

        public string StopRecord()
        {
            string newPath = null;
            // IsRecording is false when no instance exists, so StopRecord returns null both when
            // idle and before the service has started.
            if (IsRecording)
            {
                newPath = StopRecordingService();
            }

            return newPath;
        }
    }
}
