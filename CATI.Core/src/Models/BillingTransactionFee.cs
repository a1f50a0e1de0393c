/*
 * Fee line tied to a billing transaction through InterviewerTransactionId, with whole-number
 * amounts in both base and local currency. BillingTransaction.CalculateNet adds either Amount or
 * LocalCurrencyAmount, signed like the parent amount.
 */
using System;
using Newtonsoft.Json;

namespace CATI.Core.Models
{
    public class BillingTransactionFee
    {
        public long Id { get; set; }
        public string Description { get; set; }
        public long Amount { get; set; }
        public string Currency { get; set; }
        public long InterviewerTransactionId { get; set; }
        public string State { get; set; }
        public BillingTransactionFeeType FeeType { get; set; }
        public string Metadata { get; set; }
        public DateTime CreatedDateTime { get; set; }
        public DateTime ModifiedDate { get; set; }
        public string LocalCurrency { get; set; }
        public long LocalCurrencyAmount { get; set; }
    }
}
