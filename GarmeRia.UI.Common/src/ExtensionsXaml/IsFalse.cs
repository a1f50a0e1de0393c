using System;
using System.Globalization;
using Xamarin.Forms;

namespace GarmeRia.UI.Common.ExtensionsXaml
{
    /// <summary>
    /// The negation of the bound boolean; false for anything else.
    /// </summary>
    public class IsFalse : IValueConverter
    {
        /// <summary>
        /// The negation of the bound boolean; false for anything else.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool b && !b;
        }

        /// <summary>
        /// Negates back, so a two-way binding stays consistent.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool b && !b;
        }
    }
}
