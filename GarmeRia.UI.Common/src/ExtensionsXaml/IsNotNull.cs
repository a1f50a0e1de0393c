using System;
using System.Globalization;
using Xamarin.Forms;

namespace GarmeRia.UI.Common.ExtensionsXaml
{
    /// <summary>
    /// True when the bound value is not null.
    /// </summary>
    public class IsNotNull : IValueConverter
    {
        /// <summary>
        /// True when the bound value is not null.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null;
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
