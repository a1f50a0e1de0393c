/*
 * Reports whether a poll's task type is exactly "CATI" or "CAPI"; a null poll or null task type
 * counts as neither.
 */
using GarmeRia.Quavivio.GpProcessor.Common.Models;
using GarmeRia.Package.Survey.Models;
using System;
using Poll = GarmeRia.Quavivio.GpProcessor.Common.Models.Poll;

namespace CATI.Core.Extensions
{
    public static class GpPollExtensions
    {
        /// <summary>
        /// The string comparison is ordinal and case-sensitive, so "cati" does not match.
        /// </summary>
        public static bool IsCati(this Poll poll)
            => poll?.TaskType?.Equals("CATI") == true;


        public static bool IsCapi(this Poll poll)
            => poll?.TaskType?.Equals("CAPI") == true;
    }
}
