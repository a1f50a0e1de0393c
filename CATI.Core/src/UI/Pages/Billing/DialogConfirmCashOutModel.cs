/*
 * Backs a cash-out confirmation dialog. Setting CashOut to a method and price-point pair clears
 * the two cached translated messages and rebuilds the list of line items. TopHtml and
 * BottomMessage are built lazily on the first read after each reset. The breakdown is computed off
 * the UI thread and then published on it as TransactionItem rows. CancelCommand and
 * ContinueCommand have public setters and are assigned from outside, since nothing here sets them.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using CATI.Core.Models;
using CATI.Core.UI.Pages.Shared;
using GarmeRia.Device.Extensions;
using GarmeRia.Package.Translator;
using GarmeRia.UI.Common.ViewModels;
using Xamarin.CommunityToolkit.UI.Views;

namespace CATI.Core.UI.Pages.Billing
{
    public class DialogConfirmCashOutModel : CatiViewModelBase
    {
        private ICommand _cancelCommand;
        public ICommand CancelCommand
        {
            get
            {
                return _cancelCommand;
            }
            set
            {
                SetProperty(ref _cancelCommand,value);
            }
        }

        private ICommand _continueCommand;
        public ICommand ContinueCommand
        {
            get
            {
                return _continueCommand;
            }
            set
            {
                SetProperty(ref _continueCommand,value);
            }
        }

        /// <summary>
        /// Item1 is the chosen payout method and Item2 the price point whose total and fees feed
        /// both the top message and the breakdown.
        /// </summary>
        private Tuple<BillingCashOutMethod, BillingCashOutPricePoint> _cashOut;

        public Tuple<BillingCashOutMethod, BillingCashOutPricePoint> CashOut
        {
            get
            {
                return _cashOut;
            }
            set
            {
                // The refreshes run only when SetProperty reports a new value, so assigning the
                // same pair again keeps the cached text and the existing breakdown.
                if (SetProperty(ref _cashOut, value))
                {
                    TopHtmlRefresh();
                    BottomHtmlRefresh();
                    RegenerateTransactionBreakdown();
                }
            }

        }

        private string _topHtml;
        public string TopHtml
        {
            get
            {
                
                // A null cache means CashOut changed, or this is the first read, so the text is
                // built again here.
                if (_topHtml == null)
                {
                    // Every lookup tolerates a missing CashOut. With none set, AMOUNT becomes "0"
                    // and METHOD_NAME and CURRENCY become empty strings.
                    Dictionary<string, string> args = new Dictionary<string, string>()
                    {
                        {
                            "METHOD_NAME",
                            CashOut?.Item1.DisplayName ?? ""
                        },
                        {
                            "AMOUNT",
                            (CashOut?.Item2?.TotalNeeded ?? 0).ToString()
                        },
                        {
                            "CURRENCY",
                            CashOut?.Item2?.Currency ?? ""
                        }
                    };

                    // The dictionary keys match the #KEY# markers in the fallback text, which the
                    // translator fills from args.
                    _topHtml = Translate.GetTranslation("earnings.confirm_top",
                        @"You have selected to use #METHOD_NAME# to transfer the below:<br/><br/>Amount (Gross): <b>#AMOUNT# #CURRENCY#</b><<br/><br/>The below deductions are applicable to your transfer amount.",
                        args,
                        false);

                }

                return _topHtml;
            }
        }

        private void TopHtmlRefresh()
        {
            // Clearing the cache before notifying means a reader reacting to the notice gets text
            // built from the new CashOut.
            _topHtml = null;
            NotifyWatchers(nameof(TopHtml));
        }

        private IList<TransactionItem> _transactionBreakdown;
        public IList<TransactionItem> TransactionBreakdown
        {
            get
            {
                return _transactionBreakdown;
            }

            private set
            {
                SetProperty(ref _transactionBreakdown, value);
            }
        }

        private string _bottomMessage;
        public string BottomMessage
        {
            get
            {
                // This is lazily cached like TopHtml, but TAX_PERCENT is the fixed value 5 and
                // does not depend on CashOut.
                if (_bottomMessage == null)
                {
                    Dictionary<string, string> args = new Dictionary<string, string>()
                    {
                        {
                            "TAX_PERCENT",
                            5.ToString()
                        }
                    };

                    _bottomMessage = Translate.GetTranslation("earnings.confirm_bottom",
                        @"*QuaviVio isrequired by law to deduct #TAX_PERCENT#% of your earnings due to taxes. The deducted tax amount will be submitted by QuaviVio to your local tax authorities.",
                        args,
                        true);

                }

                return _bottomMessage;
            }
        }

        private void BottomHtmlRefresh()
        {
            _bottomMessage = null;
            NotifyWatchers(nameof(BottomMessage));
        }

        public DialogConfirmCashOutModel()
        {

        }

        private void RegenerateTransactionBreakdown()
        {
            // When called on the UI thread, this queues itself to run again off the UI thread and
            // returns at once. The list is built on that second pass.
            if (ThreadHelper.OnUiThread)
            {
                ThreadHelper.RunOffUiThread(() =>
                {
                    RegenerateTransactionBreakdown();
                });

                return;
            }

            // The gross total is always the first row, and any fees follow in the order they
            // appear.
            List<TransactionItem> breakdown = new List<TransactionItem>()
            {
                new TransactionItem("Transfer Amount (Gross):", CashOut.Item2.TotalNeeded, CashOut.Item2.Currency),
            };

            if (CashOut?.Item2?.Fees?.Count > 0)
            {
                foreach (BillingCashOutPricePointFee fee in CashOut.Item2.Fees)
                {
                    // Fees are stored as positive values and negated for display. For a total of
                    // 100 and one fee of 2.5, the rows read 100 and -2.5.
                    breakdown.Add(new TransactionItem(fee.Name, -fee.Value, fee.Currency));
                }
            }

            // The finished list is assigned on the UI thread, so any UI watching
            // TransactionBreakdown sees the change on that thread.
            ThreadHelper.RunOnUiThread(() =>
            {
                TransactionBreakdown = breakdown;
            });
        }
    }

    /// <summary>
    /// Each row of the breakdown is a name, a signed amount and a currency code. Every property
    /// raises a change notice through SetProperty when its value changes.
    /// </summary>
    public class TransactionItem : NotifyBase
    {
        private string _name;
        private double _amount;
        private string _currency;

        public TransactionItem()
        {

        }

        /// <summary>
        /// The assignments go through the property setters, so SetProperty handles each value from
        /// the start.
        /// </summary>
        public TransactionItem(string name, double amount, string currency)
        {
            this.Name = name;
            this.Amount = amount;
            this.Currency = currency;
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                SetProperty(ref _name, value);
            }
        }

        public double Amount
        {
            get
            {
                return _amount;
            }
            set
            {
                SetProperty(ref _amount, value);
            }
        }

        public string Currency
        {
            get
            {
                return _currency;
            }
            set
            {
                SetProperty(ref _currency, value);
            }
        }
    }
}
