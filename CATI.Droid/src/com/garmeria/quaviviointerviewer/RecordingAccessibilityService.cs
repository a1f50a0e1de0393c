using System.Collections.Generic;
using GarmeRia.AudioRecording.Services;

namespace com.garmeria.quaviviointerviewer
{
    /// <summary>
    /// The older recording service, used by RecordingServiceAbstraction: the same service as
    /// <see cref="AppAccessibilityService"/>, seen through <see cref="IAudioRecordingService"/>.
    /// </summary>
    public class RecordingAccessibilityService : AppAccessibilityService, IAudioRecordingService
    {
        /// <summary>The running service, or null while it is off.</summary>
        public static new RecordingAccessibilityService GetInstance()
        {
            return AppAccessibilityService.GetInstance() as RecordingAccessibilityService;
        }

        /// <inheritdoc/>
        public bool UsesAccessibilityService => true;

        /// <inheritdoc/>
        public void SetExtraData(IDictionary<string, string> extraData)
        {
            SetRecordingExtraData(extraData);
        }

        /// <inheritdoc/>
        public IDictionary<string, string> GetExtraData()
        {
            return GetRecordingExtraData();
        }

        /// <inheritdoc/>
        public bool StartRecord(string filePath, IDictionary<string, string> extraData)
        {
            StartRecordingAsService(filePath, null, extraData);
            return IsRecording;
        }

        /// <inheritdoc/>
        public string StopRecord()
        {
            return StopRecordingAsService();
        }
    }
}
