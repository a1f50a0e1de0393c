/*
 * Interviewer billing entry received as a network Response, with helpers that turn its amounts
 * into signed net or gross figures and format them through EnumeratorInfo. Each calculation works
 * either in the base currency (Amount, Currency) or the local one (LocalCurrencyAmount,
 * LocalCurrency). The cashout flag flips the sign so outgoing entries come out negative. Clone
 * gives a separate instance whose fee list is a new list holding the same fee objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CATI.Core.Extensions;
using GarmeRia.Package.AuthenticationEmail.Models;
using GarmeRia.Network.Common.Models;
using Newtonsoft.Json;

namespace CATI.Core.Models
{
    /// <summary>
    /// Interviewer earning or cash-out entry. Equality uses Id, ModifiedDate and State, not
    /// reference identity.
    /// </summary>
    public class BillingTransaction : Response
    {
        public long Id { get; set; }
        public string Description { get; set; }
        public double Amount { get; set; }
        public string Currency { get; set; }
        public BillingState State { get; set; }
        public BillingTransactionType TransactionType { get; set; }
        public BillingPaymentType PaymentType { get; set; }
        public string StateInfo { get; set; }
        public long UserPollStateId { get; set; }
        public string PollId { get; set; }
        public string PollTitle { get; set; }
        public DateTime CreatedDateTime { get; set; }
        public DateTime ModifiedDate { get; set; }
        public string LocalCurrency { get; set; }
        public double LocalCurrencyAmount { get; set; }
        public IList<BillingTransactionFee> InterviewerTransactionFees { get; set; }
        public string EnumeratorId { get; set; }
        public string ThirdPartyTransactionId { get; set; }
        public string ThirdPartyTransactionState { get; set; }
        public string Comments { get; set; }

        /// <summary>
        /// The fee list is copied into a new List, but the BillingTransactionFee objects inside are
        /// shared with the source; a null list stays null.
        /// </summary>
        public BillingTransaction Clone()
        {
            return new BillingTransaction()
            {
                Id = Id,
                Description = Description,
                Amount = Amount,
                Currency = Currency,
                State = State,
                TransactionType = TransactionType,
                PaymentType = PaymentType,
                StateInfo = StateInfo,
                UserPollStateId = UserPollStateId,
                PollId = PollId,
                PollTitle = PollTitle,
                CreatedDateTime = CreatedDateTime,
                ModifiedDate = ModifiedDate,
                LocalCurrency = LocalCurrency,
                LocalCurrencyAmount = LocalCurrencyAmount,
                InterviewerTransactionFees = InterviewerTransactionFees?.ToList(),
                EnumeratorId = EnumeratorId,
                ThirdPartyTransactionId = ThirdPartyTransactionId,
                ThirdPartyTransactionState = ThirdPartyTransactionState,
                Comments = Comments
            };
        }

        /// <summary>
        /// Signed total of the amount plus every fee in the chosen currency. With cashout the
        /// factor is -1: Amount 100 and fees 2 and 3 give -100 - 2 - 3 = -105; without cashout they
        /// give 105. Fees carry the same sign as the amount, so each fee adds to the magnitude.
        /// </summary>
        public double CalculateNet(bool useLocalCurrency, bool cashout)
        {
            int outgoingTransactionFactor = cashout ? -1 : 1;
            double amount = outgoingTransactionFactor * (useLocalCurrency ? LocalCurrencyAmount : Amount);
            if(InterviewerTransactionFees != null)
            {
                foreach(var fee in InterviewerTransactionFees)
                {
                    double feeAmount = useLocalCurrency ? fee.LocalCurrencyAmount : fee.Amount;
                    amount += outgoingTransactionFactor * feeAmount;
                }
            }
            return amount;
        }

        /// <summary>
        /// Formats CalculateNet's value with the currency code from the same currency choice, so
        /// the number and its code always match.
        /// </summary>
        public string CalculateFormattedNet(EnumeratorInfo info, bool useLocalCurrency, bool currencyFirst, bool cashout)
        {
            double net = CalculateNet(useLocalCurrency, cashout);
            string currencyCode = useLocalCurrency ? LocalCurrency : Currency;
            return info.GetFormattedCash(net, currencyCode, currencyFirst);
        }

        /// <summary>
        /// Amount alone, without fees, signed the same way as CalculateNet, e.g. Amount 100 with
        /// cashout gives -100.
        /// </summary>
        public double CalculateGross(bool useLocalCurrency, bool cashout)
        {
            int outgoingTransactionFactor = cashout ? -1 : 1;
            if (useLocalCurrency)
            {
                return outgoingTransactionFactor * LocalCurrencyAmount;
            }
            return outgoingTransactionFactor * Amount;
        }

        /// <summary>
        /// Repeats CalculateGross's sign and currency choice inline and formats the result with the
        /// matching currency code.
        /// </summary>
        public string CalculateFormattedGross(EnumeratorInfo info, bool useLocalCurrency, bool currencyFirst, bool cashout)
        {
            int outgoingTransactionFactor = cashout ? -1 : 1;
            if (useLocalCurrency)
            {
                return info.GetFormattedCash(outgoingTransactionFactor * LocalCurrencyAmount, LocalCurrency, currencyFirst);
            }
            return info.GetFormattedCash(outgoingTransactionFactor * Amount, Currency, currencyFirst);
        }

        /// <summary>
        /// Bitwise OR of the Id, the ModifiedDate ticks and the State hash. This combined value
        /// drives GetHashCode.
        /// </summary>
        private long GetHashId()
        {
            // Example: Id 5 (binary 101) with a State hash of 2 (binary 010) gives 111 in the low
            // bits, ORed with the ModifiedDate ticks; different field values can map to the same
            // combined value.
            long stateHash = State.GetHashCode();
            return (Id | ModifiedDate.Ticks | stateHash) ;
        }

        /// <summary>
        /// Two transactions are equal when their Id, ModifiedDate and State match; other field changes do not
        /// affect equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            BillingTransaction rhs = obj as BillingTransaction;
            if(rhs == null)
            {
                return false;
            }

            // The two-argument Equals here is the static object.Equals, which compares the two
            // states by value.
            return Id == rhs.Id && ModifiedDate.Ticks == rhs.ModifiedDate.Ticks && Equals(State, rhs.State);
        }

        public override int GetHashCode()
        {
            // Folds the 64-bit combined value into an int; equal instances share Id, ticks and
            // State, so they always get the same hash.
            return GetHashId().GetHashCode();
        }

        public static bool operator ==(BillingTransaction lhs, BillingTransaction rhs)
        {
            // The null-conditional calls turn a null side into a null hash id: two nulls compare
            // equal, exactly one null compares unequal, and otherwise Equals decides.
            long? lhsHashId = lhs?.GetHashId();
            long? rhsHashId = rhs?.GetHashId();

            if (!lhsHashId.HasValue && !rhsHashId.HasValue)
            {
                return true;
            }

            if (!lhsHashId.HasValue || !rhsHashId.HasValue)
            {
                return false;
            }

            return lhs.Equals(rhs);
        }

        public static bool operator !=(BillingTransaction lhs, BillingTransaction rhs)
        {
            // Defined through == so the two operators always agree.
            return !(lhs == rhs);
        }
    }
}
