/*
 * Shows the balance, earnings and taxes for the cash-out method in Item and starts a bank transfer
 * with it. When the page appears it needs Item to be set already, fills the title and the
 * translated details text, then loads the balance off the UI thread and writes the three totals
 * back on the UI thread. Refresh forces a fresh download. The transfer command checks
 * connectivity, fetches the saved bank details and opens the bank-details page with them. IsBusy
 * is raised before each background load and cleared once that load returns.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CATI.Core.Extensions;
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
using GarmeRia.Network.Common.Services;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Translator;
using GarmeRia.UI.PagesWithSubviews.Services;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.Billing
{
	public class TransferFundsMethodDetailsViewModel : CatiBodyViewModelBase
	{
		private readonly IMessagingService _msgService;
		private readonly EnumeratorService _enumeratorService;
		private readonly NetworkService _networkService;
		private readonly SurveySyncController _surveySyncController;
		private readonly IViewFactory _viewFactory;
		private readonly IRestService _restService;
		private readonly INetworkSettings _networkSettings;
		private ResponseBillingBalance _billingBalance;

		private BillingCashOutMethod _item;
		private string _title;
		private string _transactionDetails;
		/// <summary>
		/// Starts at Double.MaxValue, not null, so TotalBalanceDouble reads that value before the
		/// first load, and TotalBalance stays unset until a different value is assigned.
		/// </summary>
		private double? _totalBalanceDouble = Double.MaxValue;
		public string TotalBalance { get; private set; }

		/// <summary>
		/// Null until the first load, so the getter reports -1 and the first assignment always
		/// formats and notifies, even when the value is 0.
		/// </summary>
		private double? _totalEarningsDouble;
		public string TotalEarnings { get; private set; }

		private double? _totalTaxesDouble;
		public string TotalTaxes { get; private set; }

		public ICommand RefreshCommand { get; }
		public ICommand TransferFundsCommand { get; }

		public BillingCashOutMethod Item
		{
			get => _item;
			set => SetProperty(ref _item, value);
		}

		public string Title
		{
			get => _title;
			set => SetProperty(ref _title, value);
		}

		public string TransactionDetails
		{
			get => _transactionDetails;
			set => SetProperty(ref _transactionDetails, value);
		}

		public double TotalBalanceDouble
		{
			get => _totalBalanceDouble ?? -1;
			set
			{
				// Reformats and notifies only on a real change, so a refresh with unchanged totals
				// raises no notifications. The formatted string has a private setter with no
				// notification of its own, so both names are raised here.
				if (_totalBalanceDouble == null || _totalBalanceDouble.Value != value)
				{
					_totalBalanceDouble = value;
					TotalBalance = _enumeratorService.EnumeratorInfo.GetFormattedCash(value);
					NotifyWatchers(nameof(TotalBalanceDouble));
					NotifyWatchers(nameof(TotalBalance));
				}
			}
		}

		public double TotalEarningsDouble
		{
			get => _totalEarningsDouble ?? -1;
			set
			{
				if (_totalEarningsDouble == null || _totalEarningsDouble.Value != value)
				{	
					_totalEarningsDouble = value;
					TotalEarnings = _enumeratorService.EnumeratorInfo.GetFormattedCash(value);
					NotifyWatchers(nameof(TotalEarningsDouble));
					NotifyWatchers(nameof(TotalEarnings));
				}
			}
		}

		public double TotalTaxesDouble
		{
			get => _totalTaxesDouble ?? -1;
			set
			{
				if (_totalTaxesDouble == null || _totalTaxesDouble.Value != value)
				{
					_totalTaxesDouble = value;
					TotalTaxes = _enumeratorService.EnumeratorInfo.GetFormattedCash(value);
					NotifyWatchers(nameof(TotalTaxesDouble));
					NotifyWatchers(nameof(TotalTaxes));
				}
			}
		}

		public TransferFundsMethodDetailsViewModel(
			Info info,
			IMessagingService msgService,
			EnumeratorService enumeratorService,
			NetworkService networkService,
			SurveySyncController surveySyncController,
			IViewFactory viewFactory,
			IRestService restService,
			INetworkSettings networkSettings)
			: base(info, msgService, enumeratorService, networkService, surveySyncController)
		{
			_msgService = msgService ?? throw new ArgumentNullException(nameof(msgService));
			_enumeratorService = enumeratorService ?? throw new ArgumentNullException(nameof(enumeratorService));
			_networkService = networkService ?? throw new ArgumentNullException(nameof(networkService));
			_surveySyncController = surveySyncController ?? throw new ArgumentNullException(nameof(surveySyncController));
			_viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
			_restService = restService ?? throw new ArgumentNullException(nameof(restService));
			_networkSettings = networkSettings ?? throw new ArgumentNullException(nameof(networkSettings));

			// TransferFundsActionAsync returns void, so the command gets no task to await or
			// observe.
			RefreshCommand = new Command(() => RefreshAction());
			TransferFundsCommand = new Command(() => TransferFundsActionAsync());
		}

		public override void OnAppearing()
		{
			base.OnAppearing();

			// Item must be assigned before the page appears, as the initializer callback at 285
			// does for the next page. Without it the page logs, shows an error and leaves through
			// OnBackButton.
			if (Item == null)
			{
				Log.Error($"{nameof(TransferFundsMethodDetailsViewModel)} did not have a {nameof(BillingCashOutMethod)} set in the {nameof(Item)} object.");
				Shared.Alerts.ShowUnexpectedError(Page, "", () => OnBackButton());
				return;
			}

            #region Translation
			TransactionDetails = Translate.GetTranslation("earnings.bank_transfer_details_html",
				"You can transfer your earnings and receive the amount in your bank account.<br/>\n" +
				"Please ensure that you provide the correct back details as the transfer will otherwise not process and in certain cases can take a number of days before it can be reversed by the bank.<br/>\n" +
				"Please note that Bank Transfers require a transaction fee to be paid to the bank. Due to the transaction fee being higher than our other Transfer modes; we will only allow higher amounts to be transferred.<br/>\n" +
				"Please note that a bank transfer can take a number of days to process and therefore you will not immediately see the amount in your account.",
				null, false);
			#endregion

			Title = Item.DisplayName;

			// With redownload false, a balance already held in _billingBalance is kept, so no
			// request is made and the display is not updated again.
			ThreadHelper.RunOffUiThread(async () => await LoadBillingStatus());
		}

		public override bool OnBackButton()
		{
			// Back always returns to the method-select page, whatever page came before.
			var view = _viewFactory.GetView<TransferFundsMethodSelectViewModel>();
			PageController.LoadBody(view);
			return true;
		}

		private async Task LoadBillingStatus(bool redownload = false)
		{
			try
			{
				// A forced reload drops the cached balance so the fetch below runs. The flag is
				// also passed on to GetBallanceAsync.
				if (redownload)
				{
					_billingBalance = null;
				}
				if (_billingBalance == null)
				{
					var balanceTask = _enumeratorService.GetBallanceAsync(redownload);

					// Waiting on a single task this way matches awaiting it, so reading Result
					// afterwards does not block.
					await Task.WhenAll(balanceTask);

					if (balanceTask.Result.IsSuccess())
					{
						_billingBalance = balanceTask.Result;
                        // UpdateDisplay runs only when the response succeeds. On failure the
                        // cached balance stays null, so the next non-forced load tries again.
                        UpdateDisplay();
                    }
					else
					{
						ThreadHelper.RunOnUiThread(() =>
						{
							IsBusy = false;
							Shared.Alerts.ShowNetworkError(Page, balanceTask.Result);
						});
					}
				}
			}
			catch (Exception e)
			{
				Log.Error($"Exception in {nameof(LoadBillingStatus)}({redownload})", e);
				ThreadHelper.RunOnUiThread(() =>
				{
					Shared.Alerts.ShowUnexpectedError(Page);
				});
			}
			finally
			{
				// Runs on every outcome, including the cached case where nothing was fetched, so
				// the refresh spinner always stops.
				IsBusy = false;
			}
		}

		private void UpdateDisplay()
		{
			// The values are read on the calling thread, and only the assignments are marshalled,
			// so the setters' notifications fire on the UI thread. For example, a balance of 12.5
			// becomes TotalBalance through GetFormattedCash there.
			var totalBalanceDouble = _billingBalance.TotalBalance;
			var totalEarningsDouble = _billingBalance.TotalEarnings;
			var totalTaxesDouble = _billingBalance.TotalTaxesDue;

			ThreadHelper.RunOnUiThread(() =>
			{
				TotalBalanceDouble = totalBalanceDouble;
				TotalTaxesDouble = totalTaxesDouble;
				TotalEarningsDouble = totalEarningsDouble;
			});
		}

		private void RefreshAction()
		{
            // Skips a refresh while a load is running, so repeated taps do not start overlapping
            // downloads.
            if (!IsBusy)
			{
				ThreadHelper.RunOnUiThread(() =>
				{
					IsBusy = true;
				});
				ThreadHelper.RunOffUiThread(async () => await LoadBillingStatus(true));
			}
		}

		private void TransferFundsActionAsync()
		{
			// When offline, the user only sees a dialog and nothing is requested.
			if (!HasInternet)
			{
				#region Translation
				Shared.Alerts.ShowAcceptDenyErrorDialog(Page,
					Translate.GetTranslation("common.you_are_offline", "You are Offline"),
					Translate.GetTranslation("earnings.offline_desc",
						"You need to be online to sync your progress, make sure your Earning History is up to day, and to Transfer Funds."),
					QuickTranslate.DialogOk);
				#endregion
				return;
			}

			// Only bank transfers have a flow here. Any other mode is logged and shown as an
			// unexpected error.
			if (Item.Mode == BillingCashOutMode.BankTransfer)
			{
				ThreadHelper.RunOnUiThread(() =>
				{
					IsBusy = true;
				});
				ThreadHelper.RunOffUiThread(async () => await DownloadBankDetailsAsync());
			}
			else
			{
				Log.Error($"Unexpected {nameof(BillingCashOutMethod)} of {Item.Mode} in {nameof(TransferFundsActionAsync)}");
				Shared.Alerts.ShowUnexpectedError(Page);
			}
		}

		private async Task DownloadBankDetailsAsync()
		{
			// The request and the wait for it run off the UI thread. All results go to the UI
			// thread through RunOnUiThread.
			var response = await new RequestBankDeatils().DoRequestAsync<ResponseBankDetails>(_restService, _networkSettings.ApiEndpoint, _networkSettings.AuthProvider);

			if (!response.IsSuccess())
			{
				ThreadHelper.RunOnUiThread(() =>
				{
					IsBusy = false;
					Shared.Alerts.ShowNetworkError(Page, response);
				});
			}
			else
			{ 
				// Picks the most recently modified bank record. If the list is null or empty,
				// details is null, and Edit below opens the next page for entering new details.
				var details = response.BankDetails?.OrderByDescending(bd => bd.ModifiedDate).FirstOrDefault();
				ThreadHelper.RunOnUiThread(() =>
				{
					IsBusy = false;
					var view = _viewFactory.GetView<TransferFundsBankDetailsViewModel>(vm =>
					{
						vm.Item = Item;
						vm.Details = details;
						vm.Edit = details == null;
					});
					PageController.LoadBody(view);
				});
			}
		}
	}
}
