/*
 * Adapts the shared IAudioRecordingService contract to AppAccessibilityService, which does the
 * recording on Android. Most members look up the running service through GetInstance() on each
 * call. That call returns null until the service is running, so these members fall back to a
 * neutral result: false, null, an empty dictionary or a completed task. Starting and stopping go
 * through static calls on AppAccessibilityService instead, with the file path chosen by the caller
 * and a record.config file kept in the app directory.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GarmeRia.AudioRecording.Services;
using GarmeRia.Core;
using System.IO;
using GarmeRia.InversionOfControl.Common;
using GarmeRia.FileSystem.Common;
using com.garmeria.quaviviointerviewer;

namespace CATI.Droid.Services
{
    public class AppRecordingServiceAbstraction : IAudioRecordingService
    {
        private readonly IInversionOfControl _ioc;
        private readonly IFileSystemMobile _fileSystem;

        /// <summary>
        /// Both dependencies are required and a null one throws here, so _fileSystem is never null
        /// afterwards.
        /// </summary>
        public AppRecordingServiceAbstraction(IInversionOfControl ioc, IFileSystemMobile fileSystem)
        {

            _ioc = ioc ?? throw new ArgumentNullException(nameof(ioc));
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));

        }

        /// <summary>
        /// Recording goes through AppAccessibilityService, which the user must turn on.
        /// </summary>
        public bool UsesAccessibilityService => true;

        /// <summary>
        /// False while the service is not running, which also makes StopRecord skip the stop call
        /// and return null.
        /// </summary>
        public bool IsRecording => AppAccessibilityService.GetInstance()?.IsRecording ?? false;

        public bool CanRecord()
        {
            var instance = AppAccessibilityService.GetInstance();

            return instance?.CanRecord() ?? false;


        }

        public string GetMemeType()
        {
            var instance = AppAccessibilityService.GetInstance();

            // Falls back to audio/basic when the service is not running, so callers always get a
            // content type.
            return instance?.GetMemeType() ?? "audio/basic";
        }

        public DateTime? GetStartTime()
        {
            var instance = AppAccessibilityService.GetInstance();

            return instance?.GetStartTime();
        }

        public IDictionary<string, object> GetPlatformData()
        {
            AppAccessibilityService appAccessibilityService = AppAccessibilityService.GetInstance();

            if (appAccessibilityService == null)
            {
                Log.Error("AppAccessibilityService is not running yet, GetInstance() returned null");
            }

            return appAccessibilityService?.GetPlatformData() ?? new Dictionary<string, object>();
        }

        public Task RequestRecordAccessAsync()
        {
            var instance = AppAccessibilityService.GetInstance();
            if (instance != null)
            {
                return instance.RequestRecordAccessAsync();
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Path.Combine throws if GetAppDirectory returns null. True is reported as soon as the
        /// static start call returns; IsRecording is what shows whether recording is under way.
        /// </summary>
        public bool StartRecord(string filePath, IDictionary<string, string> extraData)
        {
            var config = Path.Combine(_fileSystem?.GetAppDirectory(), "record.config");
            AppAccessibilityService.StartRecordingAsService(filePath, config, extraData);



            return true;
        }

        public string StopRecord()
        {

            string filePath = null;
            // Only a running recording is stopped; otherwise the static stop is not called and
            // null is returned.
            if (IsRecording)
            {
                filePath = AppAccessibilityService.StopRecordingAsService();
            }


            return filePath;
        }

        public void SetExtraData(IDictionary<string, string> extraData)
        {
            var instance = AppAccessibilityService.GetInstance();

            // Without a running service the extra data is dropped after logging, not kept for
            // later.
            if (instance == null)
            {
                Log.Error("SetExtraData AppAccessibilityService is not running yet, GetInstance() returned null");
                return;
            }

            instance.SetRecordingExtraData(extraData);

        }

        public IDictionary<string, string> GetExtraData()
        {
            AppAccessibilityService appAccessibilityService = AppAccessibilityService.GetInstance();

            if (appAccessibilityService == null)
            {
                Log.Error("GetExtraData AppAccessibilityService is not running yet, GetInstance() returned null");
            }

            // An empty dictionary rather than null comes back when the service is not running, so
            // callers can enumerate the result directly.
            return appAccessibilityService?.GetRecordingExtraData() ?? new Dictionary<string, string>();

        }


        public string GetRecentRecordingPath()
        {
            AppAccessibilityService appAccessibilityService = AppAccessibilityService.GetInstance();

            if (appAccessibilityService == null)
            {
                Log.Error("GetRecentRecordingPath AppAccessibilityService is not running yet, GetInstance() returned null");
            }

            return appAccessibilityService?.GetRecentRecordingPath();


        }
    }
}
