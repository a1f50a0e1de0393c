/*
 * Makes RecorderMediaRecorder instances from a file system and app config fixed at construction,
 * plus an optional device config that callers may set or clear between builds. Each Build makes a
 * new recorder and applies whichever device config is current then.
 */
using System;
using GarmeRia.AudioRecording.Android.Models;
using GarmeRia.FileSystem.Common;

namespace GarmeRia.AudioRecording.Services
{
    public class RecorderBuilder
    {
        /// <summary>
        /// Null until UpdateDeviceConfig gets a value; Build reads it each call, so later updates
        /// affect only recorders built afterwards.
        /// </summary>
        private IRecordingDeviceConfig _deviceConfig;

        public RecorderBuilder(IFileSystemMobile fileSystem, RecordingAppConfig recordingAppConfig)
        {
            FileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            RecordingAppConfig = recordingAppConfig ?? throw new ArgumentNullException(nameof(recordingAppConfig));
        }

        private IFileSystemMobile FileSystem { get; }
        private RecordingAppConfig RecordingAppConfig { get; }

        public IRecordingDeviceConfig GetDeviceConfig()
        {
            return _deviceConfig;
        }

        public void UpdateDeviceConfig(IRecordingDeviceConfig deviceConfig)
        {
            // Passing null clears the stored config without logging, so the next Build skips
            // SetDeviceConfig.
            this._deviceConfig = deviceConfig;

            if (_deviceConfig != null) RecordingLogger.AddToLog(
                "UpdateDeviceConfig " + deviceConfig);
        }

        public IRecorder Build()
        {
            RecorderMediaRecorder recorder = new RecorderMediaRecorder(FileSystem, RecordingAppConfig);

            if (_deviceConfig != null)
            {
                RecordingLogger.AddToLog("Building RecorderMediaRecorder with config " + _deviceConfig);
                recorder.SetDeviceConfig(_deviceConfig);
            }
            else
            {
                RecordingLogger.AddToLog(
                    "Building RecorderMediaRecorder without config :(...");
            }

            return recorder;
        }
    }
}
