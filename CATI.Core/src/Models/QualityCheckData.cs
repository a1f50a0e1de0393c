/*
 * Quality-check record for one call, adding poll, language, dialer and timing fields to the
 * enumerator ID and name it inherits. Two JsonIgnore getters derive display values: a shortened
 * user poll state ID and the call time converted from UTC to local time. ToString returns the full
 * UserPollStateId.
 */
using System;
using CATI.Core.Extensions;
using GarmeRia.Core;
using GarmeRia.Package.Survey.Models;
using GarmeRia.Package.Survey.Network;
using Newtonsoft.Json;

namespace CATI.Core.Models
{
    public class QualityCheckData : QualityCheckEnumeratorInfo
    {
        public string UserPollStateId { get; set; }

        public string Language { get; set; }

        public long PollId { get; set; }

        public int PollVersion { get; set; }

        public string PollTitle { get; set; }

        public string IntroductionMessage { get; set; }

        public DateTime CallDateUtc { get; set; }

        public DialerSampleType DialerType { get; set; }

        public string DialerValue { get; set; }

        public int QualitycheckPeriod { get; set; }

        public DateTime QualityCheckExpiryDate { get; set; }

        [JsonIgnore]
        public string ShortUserPollStateId
        {
            get
            {
                // A null or empty ID yields an empty string instead of calling
                // ShortenedUserPollStateId.
                if (!string.IsNullOrEmpty(UserPollStateId))
                {
                    return UserPollStateId.ShortenedUserPollStateId();
                }
                return "";
            }
        }

        [JsonIgnore]
        public DateTime CallDateTimeLocal
        {
            get
            {
                // ToLocalTime uses the device's time zone; a value whose Kind is Local comes back
                // unchanged, and an Unspecified Kind is treated as UTC.
                return CallDateUtc.ToLocalTime();
            }
        }

        public override string ToString()
        {
            return UserPollStateId;
        }
    }
}
