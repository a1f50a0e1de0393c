/*
 * One named fee on a price point, linked to it by CashoutPricePointId; its Value is added into the
 * price point's TotalFees.
 */
using Newtonsoft.Json;

namespace CATI.Core.Models
{
    public class BillingCashOutPricePointFee
    {
        public long Id { get; set; }
        public double Value { get; set; }
        public long CashoutPricePointId { get; set; }
        public string Currency { get; set; }
        public string Name { get; set; }
    }
}
