/*
 * Price point for a cash-out: Value is the amount needed, and the fee total is summed from Fees
 * and cached on first read.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace CATI.Core.Models
{
    public class BillingCashOutPricePoint
    {
        private double? _totalNet;
        private double? _totalFees;

        public long Id { get; set; }
        public double Value { get; set; }
        public string Mode { get; set; }
        public string Currency { get; set; }
        public string Country { get; set; }
        public IList<BillingCashOutPricePointFee> Fees { get; set; }
        public bool IsTotalEffectiveBalance { get; set; }

        /// <summary>
        /// Amount that must be available to use this point; equal to Value.
        /// </summary>
        [JsonIgnore]
        public double TotalNeeded
        {
            get
            {
                return Value;
            }
        }

        [JsonIgnore]
        public double TotalNet
        {
            get
            {
                // Derived from TotalFees, e.g. Value 100 with fees 2.5 and 1.5 gives TotalFees 4
                // and TotalNet 96. Cached, so later edits to Value or Fees are not seen.
                if (!_totalNet.HasValue)
                {
                    _totalNet = Value - TotalFees;
                }
                return _totalNet.Value;
            }
        }

        [JsonIgnore]
        public double TotalFees
        {
            get
            {
                if (!_totalFees.HasValue)
                {
                    _totalFees = 0.0;
                    // A null Fees list counts as no fees, giving 0.0.
                    if(Fees != null)
                    {
                        foreach(BillingCashOutPricePointFee fee in Fees)
                        {
                            _totalFees += fee.Value;
                        }
                    }
                }

                if(_totalFees.HasValue)
                {
                    return _totalFees.Value;
                }

                return 0.0;
            }
        }
    }
}
