using Xamarin.Forms;

namespace GarmeRia.UI.Common.Extensions
{
    /// <summary>
    /// Lookups in the application's resources.
    /// </summary>
    public static class ApplicationExtension
    {
        /// <summary>
        /// The style stored under the key in the application's resources, or null.
        /// </summary>
        public static Style GetResourceStyle(this Application application, string key)
        {
            if (application?.Resources != null && application.Resources.TryGetValue(key, out var value))
                return value as Style;
            return null;
        }

        /// <summary>
        /// The colour stored under the key in the application's resources, or the default when
        /// there is none.
        /// </summary>
        public static Color GetResourceColor(this Application application, string key, Color defaultColor)
        {
            if (application?.Resources != null && application.Resources.TryGetValue(key, out var value) && value is Color color)
                return color;
            return defaultColor;
        }
    }
}
