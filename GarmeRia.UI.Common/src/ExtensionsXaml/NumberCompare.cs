using System;
using System.Globalization;

namespace GarmeRia.UI.Common.ExtensionsXaml
{
    /// <summary>
    /// Compares a bound value with a converter parameter as numbers; either may be a number or
    /// its text.
    /// </summary>
    internal static class NumberCompare
    {
        /// <summary>
        /// The sign of value minus parameter, or null when either is not a number.
        /// </summary>
        public static int? Compare(object value, object parameter)
        {
            if (!TryNumber(value, out var left) || !TryNumber(parameter, out var right))
                return null;
            return left.CompareTo(right);
        }

        private static bool TryNumber(object value, out double number)
        {
            number = 0;
            if (value == null)
                return false;
            if (value is string text)
                return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
            try
            {
                number = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
