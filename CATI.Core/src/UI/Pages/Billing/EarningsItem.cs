/*
 * Represents one earnings-list row: either a billing transaction or a header built from a type and
 * a caption. The transaction constructor derives the row type through GetEarningsItemType and
 * formats the money strings once. Assigning Item later re-raises notifications for the computed
 * Text, Failed and Id properties and recomputes Type.
 */
using System;
using CATI.Core.Extensions;
using CATI.Core.Models;
using GarmeRia.Core;
using GarmeRia.UI.Common.ViewModels;

namespace CATI.Core.UI.Pages.Billing
{
    public class EarningsItem : NotifyBase
    {
        private BillingTransaction _item;

        private string _currencyGross;

        private string _currencyNet;

        private EarningsItemType _type;

        private string _text;

        public EarningsItem()
        {
        }

        public EarningsItem(BillingTransaction item, GarmeRia.Package.AuthenticationEmail.Models.EnumeratorInfo enumeratorInfo)
        {
            _item = item;
            _type = item.GetEarningsItemType();
            // Cash-outs get separately computed gross and net strings. Credits and None rows show
            // the raw Amount in its Currency, with net equal to gross.
            if (_type is EarningsItemType.CashOutItem)
            {
                _currencyGross = item.CalculateFormattedGross(enumeratorInfo, false, false, true);
                _currencyNet = item.CalculateFormattedNet(enumeratorInfo, false, false, true);
            }
            else
            {
                _currencyGross = enumeratorInfo.GetFormattedCash(item.Amount, item.Currency);
                _currencyNet = _currencyGross;
            }
        }

        /// <summary>
        /// Header rows have no transaction, so Id reports -1 and Text returns only the given
        /// caption.
        /// </summary>
        public EarningsItem(EarningsItemType type, string text)
        {
            _item = null;
            _type = type;
            _text = text;
        }

        public BillingTransaction Item
        {
            get => _item;
            set
            {
                // Dependents are refreshed only when SetProperty reports a change. CurrencyGross
                // and CurrencyNet are not recalculated here and keep their earlier values.
                if (SetProperty(ref _item, value))
                {
                    NotifyWatchers("Text");
                    NotifyWatchers("Failed");
                    NotifyWatchers(nameof(Id));

                    Type = _item.GetEarningsItemType();
                }
            }
        }

        /// <summary>
        /// -1 marks a row with no transaction, such as a header.
        /// </summary>
        public long Id => Item?.Id ?? -1;

        public bool Failed => _item.State == BillingState.RejectedCredit;

        public string CurrencyGross
        {
            get => _currencyGross;
            set => SetProperty(ref _currencyGross, value);
        }

        public string CurrencyNet
        {
            get => _currencyNet;
            set => SetProperty(ref _currencyNet, value);
        }

        public EarningsItemType Type
        {
            get => _type;
            set => SetProperty(ref _type, value);
        }

        public string Text
        {
            get
            {
                // For credit rows the caption falls back from explicit text to PollTitle to
                // PollId. For example, a credit with no text and a null PollTitle shows its
                // PollId.
                if (Type == EarningsItemType.CreditItem)
                    return _text ?? _item?.PollTitle ?? _item?.PollId;
                return _text;
            }
            set => SetProperty(ref _text, value);
        }

    }

    internal static class EarningsItemConverters
    {
        /// <summary>
        /// Maps Cashout to CashOutItem and Credit to CreditItem. Any other transaction type is
        /// logged and becomes None, which the template selector cannot draw.
        /// </summary>
        internal static EarningsItemType GetEarningsItemType(this BillingTransaction billingTransaction)
        {
            switch (billingTransaction.TransactionType)
            {
                case BillingTransactionType.Cashout:
                    return EarningsItemType.CashOutItem;
                case BillingTransactionType.Credit:
                    return EarningsItemType.CreditItem;
                default:
                    Log.Error($"Unknown BillingTransaction.TransactionType of {billingTransaction.TransactionType}");
                    return EarningsItemType.None;
            }
        }
    }

}
