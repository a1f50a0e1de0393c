// Stand-in for the device facts of Xamarin.Forms.Platform.Android: a 1080x1920 screen at scale 3.
namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Screen facts.
    /// </summary>
    public class AndroidDeviceInfo : Xamarin.Forms.Internals.DeviceInfo
    {
        /// <summary>Screen in pixels.</summary>
        public override Size PixelScreenSize => new Size(1080, 1920);

        /// <summary>Screen in device-independent units.</summary>
        public override Size ScaledScreenSize => new Size(360, 640);

        /// <summary>Pixels per unit.</summary>
        public override double ScalingFactor => 3;
    }
}
