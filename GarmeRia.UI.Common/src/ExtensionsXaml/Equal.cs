using System;
using System.Globalization;
using Xamarin.Forms;

namespace GarmeRia.UI.Common.ExtensionsXaml
{
    /// <summary>
    /// True when the bound value equals the converter parameter, compared as text (so 0 equals "0" and an enum equals its name).
    /// </summary>
    public class Equal : IValueConverter
    {
        /// <summary>
        /// True when the bound value equals the converter parameter, compared as text (so 0 equals "0" and an enum equals its name).
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Equals(value, parameter) || value?.ToString() == parameter?.ToString();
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
