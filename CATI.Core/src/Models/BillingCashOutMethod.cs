/*
 * Cash-out method as received in JSON, with derived read-only values computed from its name, mode,
 * dates and price points. Each derived getter (display name, next cash-out date, minimum amount,
 * minimum fee, currency and country lists) computes on first read and keeps the result in a
 * private field. Nothing here clears those fields, so changes to Name, LastCashoutDateUtc,
 * CashoutDaysInterval or PricePoints after a first read are not seen. The derived members are
 * marked JsonIgnore so they stay out of serialization.
 */
using System;
using System.Collections.Generic;
using GarmeRia.Package.Translator;
using Newtonsoft.Json;

namespace CATI.Core.Models
{
    public class BillingCashOutMethod
    {
        /// <summary>
        /// Caches for the derived getters below; null means not computed yet.
        /// </summary>
        private string _displayName;
        private DateTime? _nextCashout;
        private double? _minCashOut;
        private double? _minFee;
        private IList<string> _allCurrencies;
        private IList<string> _allCountries;

        public long Id { get; set; }
        public string Name { get; set; }
        public BillingCashOutMode Mode { get; set; }
        public bool IsEnabled { get; set; }
        public int CashoutDaysInterval { get; set; }
        public DateTime? LastCashoutDateUtc { get; set; }
        public IList<BillingCashOutPricePoint> PricePoints { get; set; }

        [JsonIgnore]
        public string DisplayName
        {
            get
            {
                // An empty result is never kept, so FindDisplayName runs again on each read while
                // it yields an empty string.
                if(string.IsNullOrEmpty(_displayName))
                {
                    _displayName = FindDisplayName();
                }

                return _displayName;
            }
        }

        private string FindDisplayName()
        {
            // A non-empty Name wins; otherwise the mode's translated label is used.
            if (!string.IsNullOrEmpty(Name))
            { return Name; }
            return Mode.GetTranslation();
        }

        [JsonIgnore]
        public DateTime NextCashoutUtc
        {
            get
            {
                // Computed once, e.g. a last cash-out on the 1st with CashoutDaysInterval 7 gives
                // the 8th.
                if(!_nextCashout.HasValue)
                {
                    // With no last cash-out date, or a negative interval, the result is
                    // DateTime.MinValue, which keeps CashoutTimeBlocked false.
                    DateTime next = DateTime.MinValue;
                    if(LastCashoutDateUtc.HasValue && CashoutDaysInterval >= 0)
                    {
                        next = LastCashoutDateUtc.Value.AddDays(CashoutDaysInterval);
                    }

                    _nextCashout = next;
                }

                return _nextCashout.Value;
            }
        }

        /// <summary>
        /// True while the interval since the last cash-out runs: this method cannot be used again
        /// before NextCashoutUtc.
        /// </summary>
        [JsonIgnore]
        public bool CashoutTimeBlocked => NextCashoutUtc > DateTime.UtcNow;

        [JsonIgnore]
        public double MinCashOut
        {
            get
            {
                // With an empty PricePoints list the scan yields null, nothing is cached, and the
                // scan repeats on later reads.
                if(!_minCashOut.HasValue)
                {
                    _minCashOut = FindMinCashOut();
                }

                if(!_minCashOut.HasValue)
                {
                    // No price points means no reachable minimum, so the largest double is
                    // returned.
                    return double.MaxValue;
                }
                return _minCashOut.Value;
            }
        }

        /// <summary>
        /// Smallest TotalNeeded over all price points, e.g. points needing 50, 20 and 30 give 20;
        /// null when there are none.
        /// </summary>
        private double? FindMinCashOut()
        {
            double? min = null;
            foreach(BillingCashOutPricePoint pp in PricePoints)
            {
                if(!min.HasValue || pp.TotalNeeded < min)
                {
                    min = pp.TotalNeeded;
                }
            }

            return min;
        }

        [JsonIgnore]
        public double MinFee
        {
            get
            {
                if(!_minFee.HasValue)
                {
                    _minFee = FindMinFee();
                }

                // With no price points the minimum fee reads as 0.0 and the scan repeats on later
                // reads.
                if(!_minFee.HasValue)
                {
                    return 0.0;
                }
                return _minFee.Value;
            }
        }

        /// <summary>
        /// Smallest TotalFees over all price points, each point summing its own fee list, e.g. fee
        /// totals 4, 1.5 and 3 give 1.5.
        /// </summary>
        private double? FindMinFee()
        {
            double? min = null;
            foreach (BillingCashOutPricePoint pp in PricePoints)
            {
                if(!min.HasValue || pp.TotalFees < min.Value)
                {
                    min = pp.TotalFees;
                }
            }

            return min;
        }

        [JsonIgnore]
        public string FirstCurrency
        {
            get
            {
                // Unlike the other getters, this one accepts a null PricePoints list and is not
                // cached.
                if((PricePoints?.Count??0) > 0)
                {
                    return PricePoints[0].Currency;
                }
                return null;
            }
        }

        [JsonIgnore]
        public IList<string> AllCurrencies
        {
            get
            {
                if(_allCurrencies == null)
                {
                    _allCurrencies = FindAllCurrencies();
                }
                return _allCurrencies;
            }
        }

        /// <summary>
        /// Distinct currencies in first-seen order, e.g. price points in USD, KES, USD give USD,
        /// KES.
        /// </summary>
        private IList<string> FindAllCurrencies()
        {
            List<string> currencies = new List<string>();
            foreach(BillingCashOutPricePoint pp in PricePoints)
            {
                if(!currencies.Contains(pp.Currency))
                {
                    currencies.Add(pp.Currency);
                }
            }

            return currencies;
        }

        [JsonIgnore]
        public IList<string> AllCountries
        {
            get
            {
                if(_allCountries == null)
                {
                    _allCountries = FindAllCountries();
                }

                return _allCountries;
            }
        }

        /// <summary>
        /// Same distinct, first-seen ordering as FindAllCurrencies, applied to Country.
        /// </summary>
        private IList<string> FindAllCountries()
        {
            List<string> countries = new List<string>();
            foreach (BillingCashOutPricePoint pp in PricePoints)
            {
                if (!countries.Contains(pp.Country))
                {
                    countries.Add(pp.Country);
                }
            }

            return countries;
        }
    }
}
