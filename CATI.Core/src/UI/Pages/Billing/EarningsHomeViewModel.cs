/*
 * Drives the earnings home screen. LoadAsync runs off the UI thread: it fetches the balance, the
 * cash-out methods, every page of pending transactions and the first page of processed ones. Back
 * on the UI thread it then either reports the first failed response or fills in the figures and
 * builds a new list. That list's load-more callback, LoadMoreAsync, fetches further processed
 * pages through the paging state that LoadAsync resets: _processedPage, _processedShown and
 * _processedTotal. Reloading and the list's contents together decide whether the empty notice
 * shows. Cash-out and a tapped transaction each load a further body through the page controller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CATI.Core.Extensions;
using CATI.Core.Messages;
using CATI.Core.Models;
using CATI.Core.Network;
using CATI.Core.Services;
using CATI.Core.UI.Components;
using CATI.Core.UI.Pages.Shared;
using GarmeRia.Core;
using GarmeRia.Device.Extensions;
using GarmeRia.Device.Services;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Network.Common.Models;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Translator;
using GarmeRia.UI.PagesWithSubviews.Services;
using Xamarin.Forms;
using Xamarin.Forms.Extended;

namespace CATI.Core.UI.Pages.Billing
{
    /// <summary>
    /// The earnings home: the balance, earnings and taxes, whether a cash-out is possible, and the
    /// list of pending then processed transactions, loaded a page at a time as the list scrolls.
    /// </summary>
    public class EarningsHomeViewModel : CatiBodyViewModelBase
    {
        private readonly IMessagingService _msgService;
        private readonly EnumeratorService _enumeratorService;
        private readonly IViewFactory _viewFactory;

        /// <summary>
        /// Starts as an empty collection so ListHasValues and ShowNoItems can be read before the
        /// first load ends.
        /// </summary>
        private InfiniteScrollCollection<EarningsItem> _listItems = new InfiniteScrollCollection<EarningsItem>();
        private bool _reloading;
        private bool _isLoadingMoreItems;
        private string _totalBalance;
        private string _totalEarnings;
        private string _totalTaxes;
        private string _minCashOut;
        private bool _canCashOut;
        /// <summary>
        /// Paging state of processed transactions: the last page asked for, how many rows have been
        /// added, and the server's total; LoadMoreAsync stops once shown reaches total.
        /// </summary>
        private int _processedPage;
        private long _processedShown;
        private long _processedTotal;

        /// <summary>Set by the page controller: drop the cached billing data before loading.</summary>
        public bool ForceRefresh { get; set; }

        /// <summary>Reloads everything from the server.</summary>
        public ICommand RefreshCommand { get; }

        /// <summary>Reopens the billing page, which loads again.</summary>
        public ICommand OfflineCommand { get; }

        /// <summary>Opens the choice of cash-out method.</summary>
        public ICommand TransferFundsCommand { get; }

        /// <summary>Explains the earnings figures.</summary>
        public ICommand EarningsInfoCommand { get; }

        /// <summary>Opens the tapped transaction (the command parameter).</summary>
        public ICommand ItemSelectedCommand { get; }

        /// <summary>The rows: a section header, the pending transactions, a header, the processed ones.</summary>
        public InfiniteScrollCollection<EarningsItem> ListItems
        {
            get => _listItems;
            set
            {
                // ListHasValues and ShowNoItems are derived from the list, so they are announced
                // only when the collection is actually replaced.
                if (SetProperty(ref _listItems, value))
                {
                    NotifyWatchers(nameof(ListHasValues));
                    NotifyWatchers(nameof(ShowNoItems));
                }
            }
        }

        /// <summary>Whether there is any transaction.</summary>
        public bool ListHasValues => ListItems.Any(i => i.Item != null);

        /// <summary>Whether the "no earnings yet" notice shows.</summary>
        public bool ShowNoItems => !Reloading && !ListHasValues;

        /// <summary>True while a reload runs.</summary>
        public bool Reloading
        {
            get => _reloading;
            set
            {
                // ShowNoItems depends on Reloading, so the notice stays hidden while a load runs.
                if (SetProperty(ref _reloading, value))
                    NotifyWatchers(nameof(ShowNoItems));
            }
        }

        /// <summary>True while a further page of transactions loads.</summary>
        public bool IsLoadingMoreItems
        {
            get => _isLoadingMoreItems;
            set => SetProperty(ref _isLoadingMoreItems, value);
        }

        /// <summary>The balance, formatted.</summary>
        public string TotalBalance
        {
            get => _totalBalance;
            private set => SetProperty(ref _totalBalance, value);
        }

        /// <summary>The earnings, formatted.</summary>
        public string TotalEarnings
        {
            get => _totalEarnings;
            private set => SetProperty(ref _totalEarnings, value);
        }

        /// <summary>The taxes due, formatted.</summary>
        public string TotalTaxes
        {
            get => _totalTaxes;
            private set => SetProperty(ref _totalTaxes, value);
        }

        /// <summary>The smallest amount any enabled method can cash out, formatted.</summary>
        public string MinCashOut
        {
            get => _minCashOut;
            private set => SetProperty(ref _minCashOut, value);
        }

        /// <summary>Whether the effective balance reaches the smallest cash-out.</summary>
        public bool CanCashOut
        {
            get => _canCashOut;
            private set => SetProperty(ref _canCashOut, value);
        }

        /// <summary>
        /// Takes the services it loads from.
        /// </summary>
        public EarningsHomeViewModel(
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

            // A manual refresh always redownloads, clearing the cached billing data first.
            RefreshCommand = new Command(() => ThreadHelper.RunOffUiThread(async () => await LoadAsync(true)));
            OfflineCommand = new Command(() => _msgService.Send(new PageLoadMessage(PageLoad.Billing)));
            TransferFundsCommand = new Command(TransferFunds);
            EarningsInfoCommand = new Command(() => Alerts.ShowConfirmInfoDialog(Page,
                Translate.GetTranslation("earnings.title", "My Earnings"),
                Translate.GetTranslation("earnings.info_html",
                    "Your earnings are credited for each accepted interview. Pending credits become part of your balance once they are processed; taxes due are held back from cash-outs.", null, false),
                QuickTranslate.DialogOk));
            // A parameter that is not an EarningsItem turns into null, which ItemSelected ignores.
            ItemSelectedCommand = new Command(obj => ItemSelected(obj as EarningsItem));
        }

        /// <summary>
        /// Loads the figures and the first transactions; with ForceRefresh the cache is dropped
        /// first.
        /// </summary>
        public override void OnAppearing()
        {
            base.OnAppearing();
            // The flag is read and cleared at once, so a forced refresh happens on one appearance
            // only and later ones use the cache.
            var redownload = ForceRefresh;
            ForceRefresh = false;
            ThreadHelper.RunOffUiThread(async () => await LoadAsync(redownload));
        }

        private async Task LoadAsync(bool redownload)
        {
            // Reloading is bound to the screen, so it is changed on the UI thread even though the
            // load runs off it.
            ThreadHelper.RunOnUiThread(() => Reloading = true);
            try
            {
                if (redownload)
                    _enumeratorService.ClearCachedBillingData();

                // Only the balance and the cash-out methods take redownload; the transaction calls
                // take just a page number.
                var balance = await _enumeratorService.GetBallanceAsync(redownload);
                var modes = await _enumeratorService.GetCashOutModesAsync(redownload);
                var pending = await _enumeratorService.GetPendingTransactionsAsync(1);
                var pendingItems = new List<BillingTransaction>(pending.Items ?? new List<BillingTransaction>());
                // Pending pages start at 1 and are fetched until a page fails, comes back empty,
                // or the rows collected reach TotalRecords; for example, with 25 records in pages
                // of 10, pages 1, 2 and 3 are fetched, holding 10, 20 and then 25 rows. A failed
                // page stays in pending and is reported below.
                for (var page = 2; pending.IsSuccess() && pending.Items?.Count > 0 && pendingItems.Count < pending.TotalRecords; page++)
                {
                    pending = await _enumeratorService.GetPendingTransactionsAsync(page);
                    pendingItems.AddRange(pending.Items ?? new List<BillingTransaction>());
                }
                // Processed pages start at 0, unlike pending ones; LoadMoreAsync increments the
                // page before asking, so its first call fetches page 1.
                var processed = await _enumeratorService.GetProcessedTransactionsAsync(0);

                ThreadHelper.RunOnUiThread(() =>
                {
                    // The first unsuccessful response of the four is shown, and the method returns
                    // before anything is assigned, so the previous figures and list stay on
                    // screen.
                    IResponse failed = new IResponse[] { balance, modes, pending, processed }.FirstOrDefault(r => !r.IsSuccess());
                    if (failed != null)
                    {
                        Alerts.ShowNetworkError(Page, failed);
                        return;
                    }
                    ShowBalance(balance, modes.Items);
                    // The paging state is reset along with the new list, so load-more continues
                    // from this first page and not from an earlier list.
                    _processedPage = 0;
                    _processedShown = processed.Items.Count;
                    _processedTotal = processed.TotalRecords;
                    // The callbacks are set on each new collection; once shown reaches total, no
                    // more pages are requested.
                    var items = new InfiniteScrollCollection<EarningsItem>
                    {
                        OnLoadMore = LoadMoreAsync,
                        OnCanLoadMore = () => _processedShown < _processedTotal
                    };
                    // Section headers carry no transaction, so ListHasValues and ItemSelected skip
                    // them.
                    items.Add(new EarningsItem(EarningsItemType.SectionHeader, Translate.GetTranslation("earnings.pending", "Pending")));
                    foreach (var item in Rows(pendingItems))
                        items.Add(item);
                    items.Add(new EarningsItem(EarningsItemType.SectionHeader, Translate.GetTranslation("earnings.history", "History")));
                    foreach (var item in Rows(processed.Items))
                        items.Add(item);
                    ListItems = items;
                });
            }
            catch (Exception e)
            {
                // Any exception in the fetches is logged and a generic error is shown; finally
                // clears Reloading on success, failure and exception alike.
                Log.Error($"Exception in {nameof(EarningsHomeViewModel)}.{nameof(LoadAsync)}({redownload})", e);
                ThreadHelper.RunOnUiThread(() => Alerts.ShowUnexpectedError(Page));
            }
            finally
            {
                ThreadHelper.RunOnUiThread(() => Reloading = false);
            }
        }

        private void ShowBalance(ResponseBillingBalance balance, IList<BillingCashOutMethod> methods)
        {
            var enumeratorInfo = _enumeratorService.EnumeratorInfo;
            TotalBalance = enumeratorInfo.GetFormattedCash(balance.TotalBalance);
            TotalEarnings = enumeratorInfo.GetFormattedCash(balance.TotalEarnings);
            TotalTaxes = enumeratorInfo.GetFormattedCash(balance.TotalTaxesDue);
            // Only enabled methods count. With none, the minimum becomes double.MaxValue, so
            // CanCashOut is false for any real balance and MinCashOut is null.
            var enabled = methods?.Where(m => m.IsEnabled).ToList() ?? new List<BillingCashOutMethod>();
            var minCashOut = enabled.Count > 0 ? enabled.Min(m => m.MinCashOut) : double.MaxValue;
            MinCashOut = enabled.Count > 0 ? enumeratorInfo.GetFormattedCash(minCashOut) : null;
            // The check uses the effective balance, not the displayed TotalBalance; for example,
            // enabled minimums of 5 and 20 with an effective balance of 12 give a minimum of 5 and
            // CanCashOut true.
            CanCashOut = balance.TotalEffectiveBalance >= minCashOut;
        }

        /// <summary>
        /// The next page of processed transactions, added at the end of the list.
        /// </summary>
        private async Task<IEnumerable<EarningsItem>> LoadMoreAsync()
        {
            ThreadHelper.RunOnUiThread(() => IsLoadingMoreItems = true);
            try
            {
                // The page number advances before the call, so a failed page is not asked for
                // again.
                var processed = await _enumeratorService.GetProcessedTransactionsAsync(++_processedPage);
                if (!processed.IsSuccess() || processed.Items.Count == 0)
                {
                    // On a failed or empty page the total is clamped to the rows shown, which
                    // makes OnCanLoadMore false until the next LoadAsync resets it.
                    _processedTotal = _processedShown;
                    return Enumerable.Empty<EarningsItem>();
                }
                _processedShown += processed.Items.Count;
                return Rows(processed.Items);
            }
            finally
            {
                ThreadHelper.RunOnUiThread(() => IsLoadingMoreItems = false);
            }
        }

        private IEnumerable<EarningsItem> Rows(IEnumerable<BillingTransaction> transactions)
        {
            var enumeratorInfo = _enumeratorService.EnumeratorInfo;
            // ToList builds the rows once, so a caller that enumerates the result twice gets the
            // same items and not new ones.
            return (transactions ?? Enumerable.Empty<BillingTransaction>()).Select(t => new EarningsItem(t, enumeratorInfo)).ToList();
        }

        private void TransferFunds()
        {
            // Going offline is checked before the balance, so an offline user sees the offline
            // notice even when the balance would fall short.
            if (!HasInternet)
            {
                Alerts.ShowAcceptDenyErrorDialog(Page,
                    Translate.GetTranslation("common.you_are_offline", "You are Offline"),
                    Translate.GetTranslation("earnings.offline_desc",
                        "You need to be online to sync your progress, make sure your Earning History is up to day, and to Transfer Funds."),
                    QuickTranslate.DialogOk);
                return;
            }
            // CanCashOut comes from the last successful ShowBalance and is false until one has
            // run.
            if (!CanCashOut)
            {
                Alerts.ShowConfirmWarnDialog(Page,
                    Translate.GetTranslation("earnings.transfer_funds", "Transfer Funds"),
                    Translate.GetTranslation("earnings.insufficient_balance_desc", "Your balance is below the minimum amount of this transfer method."),
                    QuickTranslate.DialogOk);
                return;
            }
            PageController.LoadBody(_viewFactory.GetView<TransferFundsMethodSelectViewModel>());
        }

        private void ItemSelected(EarningsItem item)
        {
            // Taps on section headers, or with no item, do nothing.
            if (item?.Item == null)
                return;
            // The id is set on the new view model before its view loads.
            PageController.LoadBody(_viewFactory.GetView<EarningsTransactionViewModel>(vm => vm.TransactionId = item.Id));
        }
    }
}
