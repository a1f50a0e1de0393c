/*
 * Wraps one platform MediaRecorder per recording. Start builds and configures a recorder and keeps
 * it in _recorder only when it started, which is what IsRecording tests. Stop stops, releases and
 * clears it, then returns the path. The device config is read at each Start, so SetDeviceConfig
 * affects the next recording only. Without a config, source, container, encoder and extension fall
 * back to defaults and no bit rate is set.
 */
using System;
using Android.Media;
using GarmeRia.AudioRecording.Android.Models;
using GarmeRia.FileSystem.Common;

namespace GarmeRia.AudioRecording.Services
{
    /// <summary>
    /// Records with the platform MediaRecorder, using the device config when one is set and the
    /// recorder's defaults (default source, 3gp, AAC) when not.
    /// </summary>
    public class RecorderMediaRecorder : IRecorder
    {
        private readonly IFileSystemMobile _fileSystem;
        private readonly RecordingAppConfig _appConfig;
        /// <summary>
        /// Null until SetDeviceConfig is called; every use below falls back when it is null.
        /// </summary>
        private IRecordingDeviceConfig _deviceConfig;
        /// <summary>
        /// Non-null exactly while recording; IsRecording depends on that.
        /// </summary>
        private MediaRecorder _recorder;
        /// <summary>
        /// Full path, with extension, of the current or last recording; Stop returns it.
        /// </summary>
        private string _filePath;

        /// <summary>A recorder writing where the app config says.</summary>
        public RecorderMediaRecorder(IFileSystemMobile fileSystem, RecordingAppConfig appConfig)
        {
            _fileSystem = fileSystem;
            _appConfig = appConfig;
        }

        /// <inheritdoc/>
        public bool IsRecording => _recorder != null;

        /// <inheritdoc/>
        public DateTime? StartTime { get; private set; }

        /// <summary>Uses this profile for the next recording.</summary>
        public void SetDeviceConfig(IRecordingDeviceConfig deviceConfig)
        {
            _deviceConfig = deviceConfig;
        }

        /// <inheritdoc/>
        public string GetMemeType()
        {
            // Without a config, the 3gpp MIME type matches the default 3gp container and
            // extension.
            return _deviceConfig?.GetMemeType() ?? "audio/3gpp";
        }

        /// <inheritdoc/>
        public bool Start(string filePath)
        {
            var extension = _deviceConfig?.GetFormatExtension() ?? "3gp";
            // For example, "rec/call1" with extension "m4a" becomes "rec/call1.m4a".
            _filePath = filePath + "." + extension;
            var folder = System.IO.Path.GetDirectoryName(_filePath);
            // Creates the target folder when it is missing, before the recorder opens the file.
            if (!_fileSystem.DirectoryExists(folder))
            {
                _fileSystem.CreateFolderPath(folder);
            }

            var recorder = new MediaRecorder();
            try
            {
                // MediaRecorder needs source, then format, then encoder, all before SetOutputFile
                // and Prepare.
                recorder.SetAudioSource(_deviceConfig?.GetAudioSource() ?? AudioSource.Default);
                recorder.SetOutputFormat(_deviceConfig?.GetOutputFormat() ?? OutputFormat.ThreeGpp);
                recorder.SetAudioEncoder(_deviceConfig?.GetAudioEncoder() ?? AudioEncoder.Aac);
                if (_deviceConfig != null)
                {
                    // The bit rate is set only with a config; the enum value is in bits per
                    // second, so VeryLow gives 16000.
                    recorder.SetAudioEncodingBitRate((int)_deviceConfig.GetBitRate());
                }

                recorder.SetOutputFile(_filePath);
                recorder.Prepare();
                recorder.Start();
            }
            catch (Exception ex)
            {
                // On failure the half-configured recorder is released and not stored, so
                // IsRecording and StartTime keep their earlier values.
                RecordingLogger.AddToLog($"{_appConfig.Tag}: unable to start recording to {_filePath}", "error", ex);
                recorder.Release();
                return false;
            }

            _recorder = recorder;
            // StartTime is set only after a successful start, in UTC.
            StartTime = DateTime.UtcNow;
            RecordingLogger.AddToLog($"{_appConfig.Tag}: recording to {_filePath}");
            return true;
        }

        /// <inheritdoc/>
        public string Stop()
        {
            // Calling Stop with nothing recording returns null and leaves _filePath unchanged.
            if (_recorder == null)
            {
                return null;
            }

            _recorder.Stop();
            _recorder.Release();
            // Clearing the field makes IsRecording false.
            _recorder = null;
            RecordingLogger.AddToLog($"{_appConfig.Tag}: recording saved to {_filePath}");
            return _filePath;
        }
    }
}
