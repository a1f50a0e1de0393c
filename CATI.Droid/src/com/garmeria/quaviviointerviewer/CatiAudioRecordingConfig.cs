/*
 * Sets app-specific options for the audio recording library: notification channel names, package
 * and accessibility service identifiers, the log tag, and output options. Recordings are written
 * to the recording directory and encrypted.
 */
using GarmeRia.AudioRecording.Android.Models;

namespace com.garmeria.quaviviointerviewer
{
    public class CatiAudioRecordingConfig : RecordingAppConfig
    {
        public override string NotificationChannelName => "QuaviVio Interviewer";

        public override string PackageName => "com.garmeria.quaviviointerviewer";

        public override string ServiceChannelId => $"QuaviVio Interviewer Recording Service Channel";

        public override int ServiceId => 2;

        /// <summary>
        /// This joins the package name with the accessibility service class, so it must change
        /// whenever PackageName changes.
        /// </summary>
        public override string ServicePackageId => "com.garmeria.quaviviointerviewer/com.garmeria.quaviviointerviewer.AppRecordingAccessibilityService";

        /// <summary>
        /// The same tag is given to the console logger in LoadAndroid.
        /// </summary>
        public override string Tag => "GpCati";

        // Since I want to wait an extra amount of time even though the call back has been
        // satisfied.
        public override int CallbackDelay => 1000;

        public override RecordingLocation OutputLocation =>
            RecordingLocation.RecordingDirectory;

        public override bool EncryptRecording => true;
    }
}
