// Stand-in for Xamarin.Forms.Platform.Android.ColorExtensions.
namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Colour conversions.
    /// </summary>
    public static class ColorExtensions
    {
        /// <summary>The Android colour of a Forms colour.</summary>
        public static global::Android.Graphics.Color ToAndroid(this Color self)
        {
            return new global::Android.Graphics.Color((int)(self.R * 255), (int)(self.G * 255), (int)(self.B * 255), (int)(self.A * 255));
        }
    }
}
