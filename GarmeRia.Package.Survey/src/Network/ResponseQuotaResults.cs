/*
 * Parses a poll's quota results, copying the deserialized list, poll id, cache flag and expiry
 * minutes onto this instance and turning the minutes into an absolute UTC ExpireDate. QuotaResult
 * describes one quota, its expected and actual counts and whether it has been reached, keyed by
 * NameValue pairs.
 */
using System;
using System.Collections.Generic;
using GarmeRia.Network.Common.Models;
using GarmeRia.NewtonSoft;

namespace GarmeRia.Package.Survey.Network
{
    public class ResponseQuotaResults : ResponseSelfParse
    {
        public List<QuotaResult> Results { get; set; }

        public string PollId { get; set; }

        public int ExpireMinutesFromNow { get; set; }

        public bool IsFromCache { get; set; }

        /// <summary>
        /// Never copied from the body; ParseResponse computes it from ExpireMinutesFromNow.
        /// </summary>
        public DateTime ExpireDate { get; set; }

        public override bool ParseResponse(int httpCode, string body)
        {
            this.HttpCode = httpCode;
            var res = JsonSerializer.Deserialize<ResponseQuotaResults>(body);

            this.Results = res.Results;
            this.PollId = res.PollId;
            this.ExpireMinutesFromNow = res.ExpireMinutesFromNow;
            this.IsFromCache = res.IsFromCache;
            
            // Zero or negative minutes leave ExpireDate unchanged, which is default(DateTime) on a
            // new instance; 15 minutes gives the current UTC time plus 15 minutes.
            if (res.ExpireMinutesFromNow > 0)
            {
                this.ExpireDate = DateTime.UtcNow.AddMinutes(res.ExpireMinutesFromNow);
            }
            return true;
        }
    }

    public class QuotaResult
    {
        public string QuotaId { get; set; }

        public List<NameValue> Keys { get; set; }

        public int ExpectedQuota { get; set; }

        public int ActualQuota { get; set; }

        public bool isPollRelated { get; set; }

        public List<string> PollIds { get; set; }

        public bool isTotalCompletes { get; set; }

        public bool IsRolling { get; set; }

        public int PreviousDays { get; set; }

        public int DailyPercent { get; set; }

        public bool IsQuotaReached { get; set; }

        public List<string> DependentQuotaIds { get; set; }
    }
    public class NameValue
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }
}
