/*
 * Reply carrying billing balance totals as doubles, plus a currency string. It has no
 * ParseResponse of its own, unlike the ResponseSelfParse replies here.
 */
using GarmeRia.Network.Common.Models;

namespace CATI.Core.Network
{
    public class ResponseBillingBalance : Response
    {
        public double TotalEarnings { get; set; }
        public double TotalCashouts { get; set; }
        public double TotalBalance { get; set; }
        public double TotalEffectiveBalance { get; set; }
        public double PendingCashoutBalance { get; set; }
        public double TotalTaxesDue { get; set; }
        public double TotalBalanceNet { get; set; }
        public string Currency { get; set; }

    }
}
