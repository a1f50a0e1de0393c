using System;
using System.Globalization;
using Xamarin.Forms;

namespace GarmeRia.UI.Common.ExtensionsXaml
{
    /// <summary>
    /// Shows a UTC time in the device's local time.
    /// </summary>
    public class UtcToLocal : IValueConverter
    {
        /// <summary>
        /// The bound UTC DateTime as local time; any other value is passed through unchanged.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DateTime utc)
            {
                return DateTime.SpecifyKind(utc, DateTimeKind.Utc).ToLocalTime();
            }

            return value;
        }

        /// <summary>
        /// Not used: the views bind one way.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
