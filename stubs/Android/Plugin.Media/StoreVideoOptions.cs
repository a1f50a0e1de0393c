// Stand-in for Plugin.Media.Abstractions.StoreVideoOptions.
namespace Plugin.Media.Abstractions
{
    /// <summary>
    /// Options of a video capture.
    /// </summary>
    public class StoreVideoOptions : StoreCameraMediaOptions
    {
        /// <summary>Whether to keep the file's metadata.</summary>
        public bool SaveMetaData { get; set; }
        /// <summary>Whether to save to the album.</summary>
        public bool SaveToAlbum { get; set; }
    }
}
