// Stand-in for Plugin.Media.Abstractions.StoreCameraMediaOptions.
namespace Plugin.Media.Abstractions
{
    /// <summary>
    /// Options of a photo capture.
    /// </summary>
    public class StoreCameraMediaOptions
    {
        /// <summary>Whether to rotate the image upright.</summary>
        public bool RotateImage { get; set; }
        /// <summary>Whether the user may crop.</summary>
        public bool AllowCropping { get; set; }
        /// <summary>The camera to use.</summary>
        public CameraDevice DefaultCamera { get; set; }
    }
}
