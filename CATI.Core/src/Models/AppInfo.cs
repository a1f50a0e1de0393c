namespace CATI.Core.Models
{
    /// <summary>
    /// The app's identity attached to every log entry: its name, build, store and whether it is a
    /// debug build.
    /// </summary>
    public class AppInfo
    {
        /// <summary>
        /// The app's name in the logs, e.g. GpCati.
        /// </summary>
        public string App { get; set; }

        /// <summary>
        /// True for a debug build.
        /// </summary>
        public bool Debug { get; set; }

        /// <summary>
        /// The store the build was published through.
        /// </summary>
        public string Store { get; set; }

        /// <summary>
        /// The build number.
        /// </summary>
        public string Version { get; set; }
    }
}
