using System;
using System.Globalization;
using Xamarin.Forms;

namespace GarmeRia.UI.Common.ExtensionsXaml
{
    /// <summary>
    /// True when the bound value differs from the converter parameter, compared as text.
    /// </summary>
    public class NotEqual : IValueConverter
    {
        /// <summary>
        /// True when the bound value differs from the converter parameter, compared as text.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(Equals(value, parameter) || value?.ToString() == parameter?.ToString());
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
