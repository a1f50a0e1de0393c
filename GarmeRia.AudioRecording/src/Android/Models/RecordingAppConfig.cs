namespace GarmeRia.AudioRecording.Android.Models
{
    /// <summary>
    /// Per-app settings that each host app subclasses; every member is abstract and must be
    /// supplied.
    /// </summary>
    public abstract class RecordingAppConfig
    {
        public abstract string NotificationChannelName { get; }
        public abstract string PackageName { get; }
        public abstract string ServiceChannelId { get; }
        public abstract int ServiceId { get; }
        public abstract string ServicePackageId { get; }
        public abstract string Tag { get; }

        /// <summary>
        /// Delay in ms between checks for using custom recording engine. Even though
        /// the runCallback method can be run manually, this is used when the determination
        /// is made to run it automatically.
        /// </summary>
        public abstract int CallbackDelay { get; }
        public abstract RecordingLocation OutputLocation { get; }
        public abstract bool EncryptRecording { get; }
    }
}
