using System;
using System.Linq;
using System.Collections.ObjectModel;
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

namespace CATI.Core.UI.Pages.Billing
{
    /// <summary>
    /// Transfer funds, first step: the balance and the enabled cash-out methods the server offers. A
    /// method can be chosen only when it is outside its waiting interval (CashoutTimeBlocked) and
    /// the effective balance reaches its minimum; the chosen method opens its details.
    /// </summary>
    public class TransferFundsMethodSelectViewModel : CatiBodyViewModelBase
    {
        private readonly IMessagingService _msgService;
        private readonly EnumeratorService _enumeratorService;
        private readonly IViewFactory _viewFactory;

        private ObservableCollection<BillingCashOutMethod> _cashOutOptions = new ObservableCollection<BillingCashOutMethod>();
        private bool _reloading;
        private bool _showInfoDialog;
        private string _totalBalance;
        private string _totalEarnings;
        private string _totalTaxes;
        private double _totalBalanceDouble;
        private double _totalEffectiveBalance;

        /// <summary>Reloads the balance and the methods from the server.</summary>
        public ICommand RefreshCommand { get; }

        /// <summary>Goes back to the earnings home, which shows the offline notice.</summary>
        public ICommand OfflineCommand { get; }

        /// <summary>Shows or hides the help text about transfers.</summary>
        public ICommand TransferInfoCommand { get; }

        /// <summary>Opens the details of the tapped method (the command parameter).</summary>
        public ICommand ItemSelectedCommand { get; }

        /// <summary>The cash-out methods offered.</summary>
        public ObservableCollection<BillingCashOutMethod> CashOutOptions
        {
            get => _cashOutOptions;
            set
            {
                if (SetProperty(ref _cashOutOptions, value))
                    NotifyWatchers(nameof(ListHasValues));
            }
        }

        /// <summary>Whether any method is offered.</summary>
        public bool ListHasValues => CashOutOptions?.Count > 0;

        /// <summary>True while a reload runs.</summary>
        public bool Reloading
        {
            get => _reloading;
            set => SetProperty(ref _reloading, value);
        }

        /// <summary>Whether the help text shows.</summary>
        public bool ShowInfoDialog
        {
            get => _showInfoDialog;
            set => SetProperty(ref _showInfoDialog, value);
        }

        /// <summary>The help text about transfers.</summary>
        public string InfoText => Translate.GetTranslation("earnings.transfer_info_html",
            "Choose how you would like to receive your earnings. Each method has a minimum amount and a transaction fee.", null, false);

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

        /// <summary>The balance.</summary>
        public double TotalBalanceDouble
        {
            get => _totalBalanceDouble;
            private set => SetProperty(ref _totalBalanceDouble, value);
        }

        /// <summary>The balance that can be cashed out now (less pending cash-outs).</summary>
        public double TotalEffectiveBalance
        {
            get => _totalEffectiveBalance;
            private set => SetProperty(ref _totalEffectiveBalance, value);
        }

        /// <summary>
        /// Takes the services it loads from.
        /// </summary>
        public TransferFundsMethodSelectViewModel(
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

            RefreshCommand = new Command(() => ThreadHelper.RunOffUiThread(async () => await LoadAsync(true)));
            OfflineCommand = new Command(() => _msgService.Send(new PageLoadMessage(PageLoad.Billing)));
            TransferInfoCommand = new Command(() => ShowInfoDialog = !ShowInfoDialog);
            ItemSelectedCommand = new Command(obj => ItemSelected(obj as BillingCashOutMethod));
        }

        /// <summary>
        /// Loads the balance and the methods (from the cache when held).
        /// </summary>
        public override void OnAppearing()
        {
            base.OnAppearing();
            ThreadHelper.RunOffUiThread(async () => await LoadAsync(false));
        }

        /// <summary>
        /// Back returns to the earnings home.
        /// </summary>
        public override bool OnBackButton()
        {
            PageController.LoadBody(_viewFactory.GetView<EarningsHomeViewModel>());
            return true;
        }

        private async Task LoadAsync(bool redownload)
        {
            ThreadHelper.RunOnUiThread(() => Reloading = true);
            try
            {
                var balance = await _enumeratorService.GetBallanceAsync(redownload);
                var modes = await _enumeratorService.GetCashOutModesAsync(redownload);
                ThreadHelper.RunOnUiThread(() =>
                {
                    if (!balance.IsSuccess())
                    {
                        Alerts.ShowNetworkError(Page, balance);
                        return;
                    }
                    if (!modes.IsSuccess())
                    {
                        Alerts.ShowNetworkError(Page, modes);
                        return;
                    }
                    var enumeratorInfo = _enumeratorService.EnumeratorInfo;
                    TotalBalanceDouble = balance.TotalBalance;
                    TotalEffectiveBalance = balance.TotalEffectiveBalance;
                    TotalBalance = enumeratorInfo.GetFormattedCash(balance.TotalBalance);
                    TotalEarnings = enumeratorInfo.GetFormattedCash(balance.TotalEarnings);
                    TotalTaxes = enumeratorInfo.GetFormattedCash(balance.TotalTaxesDue);
                    CashOutOptions = new ObservableCollection<BillingCashOutMethod>(modes.Items.Where(m => m.IsEnabled));
                });
            }
            catch (Exception e)
            {
                Log.Error($"Exception in {nameof(TransferFundsMethodSelectViewModel)}.{nameof(LoadAsync)}({redownload})", e);
                ThreadHelper.RunOnUiThread(() => Alerts.ShowUnexpectedError(Page));
            }
            finally
            {
                ThreadHelper.RunOnUiThread(() => Reloading = false);
            }
        }

        /// <summary>
        /// A method inside its waiting interval, or above the effective balance, is refused with a
        /// warning; any other opens its details.
        /// </summary>
        private void ItemSelected(BillingCashOutMethod item)
        {
            if (item == null)
                return;

            if (item.CashoutTimeBlocked)
            {
                Alerts.ShowConfirmWarnDialog(Page,
                    item.DisplayName,
                    Translate.GetTranslation("earnings.cashout_time_blocked", "You can use this transfer method again on #DATE#.",
                        new System.Collections.Generic.Dictionary<string, string> { ["DATE"] = item.NextCashoutUtc.ToLocalTime().ToString("yyyy/MM/dd HH:mm") }),
                    QuickTranslate.DialogOk);
                return;
            }

            if (TotalEffectiveBalance < item.MinCashOut)
            {
                Alerts.ShowConfirmWarnDialog(Page,
                    item.DisplayName,
                    Translate.GetTranslation("earnings.insufficient_balance_desc", "Your balance is below the minimum amount of this transfer method."),
                    QuickTranslate.DialogOk);
                return;
            }

            PageController.LoadBody(_viewFactory.GetView<TransferFundsMethodDetailsViewModel>(vm => vm.Item = item));
        }
    }
}
