/*
 * Status result holding a numeric code, a message and a list of metadata entries.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace CATI.Core.Models
{
    public class BillingTransactionStatus
    {
        public long Code { get; set; }
        public string Message { get; set; }
        public IList<BillingTransactionStatusMetadata> Metadata { get; set; }
    }
}
