// Stand-in for Plugin.Media.Abstractions.PickMediaOptions.
namespace Plugin.Media.Abstractions
{
    /// <summary>
    /// Options of a pick.
    /// </summary>
    public class PickMediaOptions
    {
        /// <summary>Whether to keep the file's metadata.</summary>
        public bool SaveMetaData { get; set; }
    }
}
