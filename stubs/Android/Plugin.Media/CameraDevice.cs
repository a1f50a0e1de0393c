// Stand-in for Plugin.Media.Abstractions.CameraDevice.
namespace Plugin.Media.Abstractions
{
    /// <summary>
    /// Which camera to use.
    /// </summary>
    public enum CameraDevice
    {
        /// <summary>Rear camera.</summary>
        Rear,
        /// <summary>Front camera.</summary>
        Front,
    }
}
