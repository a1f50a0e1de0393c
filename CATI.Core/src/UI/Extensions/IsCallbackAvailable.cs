using System;
using System.Globalization;
using Xamarin.Forms;

namespace CATI.Core.UI.Extensions
{
    /// <summary>
    /// Whether a callback may be made now: true once its scheduled time (UTC) has come, or when no
    /// time is set. Used as a converter by the callback list and directly by its view model.
    /// </summary>
    public class IsCallbackAvailable : IValueConverter
    {
        /// <summary>
        /// True when <paramref name="callbackDateTimeUtc"/> is null or not after now.
        /// </summary>
        public static bool Evaluate(DateTime? callbackDateTimeUtc)
        {
            return callbackDateTimeUtc == null || callbackDateTimeUtc.Value <= DateTime.UtcNow;
        }

        /// <summary>
        /// Converts a UTC callback time to whether the callback is available.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Evaluate(value as DateTime?);
        }

        /// <summary>
        /// Not supported: the binding is one way.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
