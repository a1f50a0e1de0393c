using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CATI.Core.Messages;
using CATI.Core.Models;
using CATI.Core.Extensions;
using CATI.Core.Services;
using CATI.Core.UI.Pages.Shared;
using GarmeRia.Core;
using GarmeRia.Device.Extensions;
using GarmeRia.Device.Services;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Package.Survey.Services;
using GarmeRia.UI.PagesWithSubviews.Services;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.Billing
{
    /// <summary>
    /// One transaction of the earnings list (TransactionId, set by the earnings home): loads it
    /// and shows the cash-out or the credit subview bound to this view model.
    /// </summary>
    public class EarningsTransactionViewModel : CatiBodyViewModelBase
    {
        private readonly IMessagingService _msgService;
        private readonly EnumeratorService _enumeratorService;
        private readonly IViewFactory _viewFactory;

        private BillingTransaction _item;
        private View _scrollContent;
        private bool _reloading;

        /// <summary>The transaction to show.</summary>
        public long TransactionId { get; set; }

        /// <summary>Loads the transaction again.</summary>
        public ICommand RefreshCommand { get; }

        /// <summary>Reopens the billing page.</summary>
        public ICommand OfflineCommand { get; }

        /// <summary>The transaction, once loaded.</summary>
        public BillingTransaction Item
        {
            get => _item;
            private set
            {
                if (SetProperty(ref _item, value))
                {
                    NotifyWatchers(nameof(State));
                    NotifyWatchers(nameof(Pending));
                    NotifyWatchers(nameof(PaymentType));
                    NotifyWatchers(nameof(TransferGross));
                    NotifyWatchers(nameof(TransferNet));
                    NotifyWatchers(nameof(TransactionFees));
                    NotifyWatchers(nameof(TaxStatus));
                    NotifyWatchers(nameof(ShowTaxes));
                }
            }
        }

        /// <summary>The transaction's state, translated.</summary>
        public string State => Item?.State.GetTranslation();

        /// <summary>Whether the transaction is still pending.</summary>
        public bool Pending => Item?.State == BillingState.Pending;

        /// <summary>How a cash-out is paid, translated.</summary>
        public string PaymentType => Item?.PaymentType.GetTranslation();

        /// <summary>A cash-out's amount before fees and taxes, formatted (negative: it leaves the balance).</summary>
        public string TransferGross => Item?.CalculateFormattedGross(_enumeratorService.EnumeratorInfo, false, false, true);

        /// <summary>A cash-out's amount with its fees and taxes, formatted.</summary>
        public string TransferNet => Item?.CalculateFormattedNet(_enumeratorService.EnumeratorInfo, false, false, true);

        /// <summary>The fees and taxes of a cash-out, one line each.</summary>
        public IList<ITransactionLineItemModel> TransactionFees => Item?.InterviewerTransactionFees?
            .Select(f => (ITransactionLineItemModel)new TransactionLineItemModel(f.Description, _enumeratorService.EnumeratorInfo.GetFormattedCash(-f.Amount, f.Currency ?? Item.Currency)))
            .ToList();

        /// <summary>Whether any tax was taken.</summary>
        public bool ShowTaxes => Item?.InterviewerTransactionFees?.Any(f => f.FeeType == BillingTransactionFeeType.Tax) == true;

        /// <summary>The taxes taken, formatted.</summary>
        public string TaxStatus => Item == null ? null : _enumeratorService.EnumeratorInfo.GetFormattedCash(
            -(Item.InterviewerTransactionFees?.Where(f => f.FeeType == BillingTransactionFeeType.Tax).Sum(f => f.Amount) ?? 0), Item.Currency);

        /// <summary>The subview for the transaction's kind.</summary>
        public View ScrollContent
        {
            get => _scrollContent;
            private set => SetProperty(ref _scrollContent, value);
        }

        /// <summary>True while loading.</summary>
        public bool Reloading
        {
            get => _reloading;
            set => SetProperty(ref _reloading, value);
        }

        /// <summary>
        /// Takes the services it loads from.
        /// </summary>
        public EarningsTransactionViewModel(
            Info info,
            IMessagingService msgService,
            EnumeratorService enumeratorService,
            NetworkService networkService,
            SurveySyncController surveySyncController,
            IViewFactory viewFactory)
            : base(info, msgService, enumeratorService, networkService, surveySyncController)
        {
            _msgService = msgService ?? throw new ArgumentNullException(nameof(msgService));
            _enumeratorService = enumeratorService ?? throw new ArgumentNullException(nameof(enumeratorService));
            _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));

            RefreshCommand = new Command(() => ThreadHelper.RunOffUiThread(async () => await LoadAsync()));
            OfflineCommand = new Command(() => _msgService.Send(new PageLoadMessage(PageLoad.Billing)));
        }

        /// <summary>
        /// Loads the transaction.
        /// </summary>
        public override void OnAppearing()
        {
            base.OnAppearing();
            ThreadHelper.RunOffUiThread(async () => await LoadAsync());
        }

        /// <summary>
        /// Back returns to the earnings home.
        /// </summary>
        public override bool OnBackButton()
        {
            PageController.LoadBody(_viewFactory.GetView<EarningsHomeViewModel>());
            return true;
        }

        private async Task LoadAsync()
        {
            ThreadHelper.RunOnUiThread(() => Reloading = true);
            try
            {
                var transaction = await _enumeratorService.GetTransaction(TransactionId);
                ThreadHelper.RunOnUiThread(() =>
                {
                    if (transaction == null)
                    {
                        Alerts.ShowUnexpectedError(Page, null, () => OnBackButton());
                        return;
                    }
                    Item = transaction;
                    View subview = transaction.GetEarningsItemType() == EarningsItemType.CashOutItem
                        ? new EarningsTransactionSubviewCashOut()
                        : new EarningsTransactionSubviewCredit();
                    subview.BindingContext = this;
                    ScrollContent = subview;
                });
            }
            catch (Exception e)
            {
                Log.Error($"Exception in {nameof(EarningsTransactionViewModel)}.{nameof(LoadAsync)}({TransactionId})", e);
                ThreadHelper.RunOnUiThread(() => Alerts.ShowUnexpectedError(Page));
            }
            finally
            {
                ThreadHelper.RunOnUiThread(() => Reloading = false);
            }
        }
    }
}
