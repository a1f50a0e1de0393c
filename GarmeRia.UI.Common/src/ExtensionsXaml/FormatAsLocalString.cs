using System;
using System.Globalization;
using Xamarin.Forms;

namespace GarmeRia.UI.Common.ExtensionsXaml
{
    /// <summary>
    /// Shows a time as text in the device's local time, in the format given as the converter
    /// parameter (for example "yyyy/MM/dd" or "hh:mm").
    /// </summary>
    public class FormatAsLocalString : IValueConverter
    {
        /// <summary>
        /// A UTC DateTime is turned to local time first; a local or unspecified one is shown as it
        /// is. Any other value is passed through unchanged.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DateTime date)
            {
                if (date.Kind == DateTimeKind.Utc)
                {
                    date = date.ToLocalTime();
                }
                return date.ToString(parameter as string);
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
