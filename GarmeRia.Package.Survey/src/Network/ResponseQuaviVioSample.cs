/*
 * Models a fetched sample: respondents with ids, mobile numbers, demographics and a state, plus
 * metadata whose defaults apply until set. It also holds the MidnightUTC helper that
 * RequestQuaviVioSample uses for its expiry stamp.
 */
using System;
using System.Collections.Generic;
using GarmeRia.Network.Common.Models;

namespace GarmeRia.Package.Survey.Network
{
    public class ResponseQuaviVioSample : Response
    {
        public List<QuaviVioSampleItem> SampleData { get; set; }

        public QuaviVioSampleMetadata Metadata { get; set; }
    }

    public class QuaviVioSampleItem
    {
        public long Id { get; set; }

        public long SampleHistoryId { get; set; }

        public string MobileNumber { get; set; }

        public IDictionary<string, string> Demographics { get; set; }

        public SampleStatus SampleState { get; set; }
    }

    public class QuaviVioSampleMetadata
    {
        public int SampleSize { get; set; }

        /// <summary>
        /// Evaluated when the metadata object is created, giving the next local midnight in UTC at
        /// that moment.
        /// </summary>
        public DateTime? SampleExpiry { get; set; } = DateTime.UtcNow.MidnightUTC();

        public int SampleAllocationSize { get; set; } = 100;

        public int OperatorMinSampleFetch { get; set; } = 5;

        public int InterviewerMaxCallAttempts { get; set; } = 5;
    }

    internal static class DateTimeExtensions
    {
        public static DateTime MidnightUTC(this DateTime date)
        {
            // For a UTC input of 22:30 on day D with a +02:00 base offset, local time is 00:30 on
            // D+1, the next midnight is 00:00 on D+2, and the result is 22:00 on D+1;
            // BaseUtcOffset ignores daylight saving.
            var localDate = date.Kind == DateTimeKind.Utc ? date.ToLocalTime() : date;
            var tempDate = DateTime.SpecifyKind(localDate.Date, date.Kind).AddDays(1);
            return (tempDate.Add(-TimeZoneInfo.Local.BaseUtcOffset));
        }
    }
}
