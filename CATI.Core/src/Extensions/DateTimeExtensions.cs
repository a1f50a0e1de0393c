using System;

namespace CATI.Core.Extensions
{
    /// <summary>
    /// Display texts of dates.
    /// </summary>
    public static class DateTimeExtensions
    {
        /// <summary>
        /// The date as day, month name and year, e.g. "3 March 2026".
        /// </summary>
        public static string GetDisplayDayMonthYear(this DateTime date)
        {
            return date.ToString("d MMMM yyyy");
        }
    }
}
