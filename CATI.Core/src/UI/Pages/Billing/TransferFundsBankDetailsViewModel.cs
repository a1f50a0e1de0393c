/*
 * Collects bank or M-Pesa payout details, then walks the user through a chain of dialogs that ends
 * in a cash-out request to the server. The form fields are filled from Details in OnAppearing and
 * checked by VerifyBankDetails, and ConfirmAction copies them back into Details. TransferCommand
 * then runs identity check, account acceptance, optional save, amount selection, tax ID (bank
 * only) and confirmation, in that order. ProcessBillingTransfer saves the tax ID and bank details,
 * sends the cash-out only if both saves succeed, and shows the result. MPesa, Details,
 * _savedDetails, PricePointId and TaxId are shared state that later steps read after earlier steps
 * set them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Threading;
using System.Windows.Input;
using Xamarin.Forms;

using GarmeRia.Core;
using GarmeRia.Device.Extensions;
using GarmeRia.Device.Services;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Network.Common.Models;
using GarmeRia.Network.Common.Services;
using GarmeRia.Package.Authentication;
using GarmeRia.Package.Authentication.Network;
using GarmeRia.Package.Survey.Services;
using GarmeRia.UI.Common.Extensions;
using GarmeRia.UI.Common.Models;
using GarmeRia.UI.PagesWithSubviews.Pages;
using GarmeRia.UI.PagesWithSubviews.Services;
using GarmeRia.UI.PagesWithSubviews.ViewModels;
using GarmeRia.UI.PagesWithSubviews.Views;
using CATI.Core.Messages;
using CATI.Core.Models;
using CATI.Core.Network;
using CATI.Core.Services;
using CATI.Core.UI.Components;
using CATI.Core.UI.Pages.Shared;
using GarmeRia.UI.Common.ViewModels;
using GarmeRia.Package.AuthenticationEmail;
using GarmeRia.Package.Translator;

namespace CATI.Core.UI.Pages.Billing
{
    /// <summary>
    /// The view model for the transfer details body page. Each dialog step stores its choice in a
    /// field or property and then opens the next dialog.
    /// </summary>
    public class TransferFundsBankDetailsViewModel : CatiBodyViewModelBase
    {
        //
        // Commands
        //
        public ICommand CountrySearchCommand { get; }
        /// <summary>
        /// Opens a searchable picker over Item.AllCurrencies and writes the choice to
        /// AccountCurrency.
        /// </summary>
        public ICommand CurrencySearchCommand { get; }
        /// <summary>
        /// Puts the form back into editing mode and clears ConfirmClicked.
        /// </summary>
        public ICommand EditCommand { get; }
        /// <summary>
        /// Checks the form and, if it is valid, writes the fields into Details on a background
        /// thread.
        /// </summary>
        public ICommand ConfirmCommand { get; }
        /// <summary>
        /// Starts the dialog chain that ends in the cash-out request.
        /// </summary>
        public ICommand TransferCommand { get; }

        //
        // Bindable Properties
        //
        private bool _mpesa;
        /// <summary>
        /// Picks the M-Pesa rules over the bank rules in validation, in ConfirmAction, when
        /// dropping masked values and when choosing the next dialog after amount selection. The
        /// constructor sets it to true.
        /// </summary>
        public bool MPesa
        {
            get => _mpesa;
            set => SetProperty(ref _mpesa, value);
        }

        private bool _edit;
        /// <summary>
        /// True while the user is editing. EditAction sets it, and a successful confirm clears it.
        /// </summary>
        public bool Edit
        {
            get => _edit;
            set => SetProperty(ref _edit, value);
        }

        private bool _confirmedClicked;
        /// <summary>
        /// Set by every ConfirmAction, valid or not, so the view can show the result of validation.
        /// EditAction clears it.
        /// </summary>
        public bool ConfirmClicked
        {
            get => _confirmedClicked;
            set => SetProperty(ref _confirmedClicked, value);
        }

        private bool _hasError;
        /// <summary>
        /// True after the last confirm failed validation, and false after it passed.
        /// </summary>
        public bool HasError
        {
            get => _hasError;
            set => SetProperty(ref _hasError, value);
        }

        private string _title;
        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        /// <summary>
        /// The chosen cash-out method. It supplies the title, the country and currency lists and
        /// the price points. The pickers and amount selection read it without a null check.
        /// </summary>
        private BillingCashOutMethod _item;
        public BillingCashOutMethod Item
        {
            get => _item;
            set => SetProperty(ref _item, value);
        }

        public bool SaveAccountInfo { get; set; }

        /// <summary>
        /// Id of the price point picked in the amount dialog. ConfirmTransferDialog reads it to
        /// find the price point, and the cash-out request sends it.
        /// </summary>
        public long PricePointId { get; set; }

        /// <summary>
        /// The working copy of the bank details. It may arrive null, and ConfirmAction creates it
        /// on the first valid confirm.
        /// </summary>
        private BankDetails _details;
        public BankDetails Details
        {
            get => _details;
            set => SetProperty(ref _details, value);
        }

        private string _country;
        public string Country
        {
            get => _country;
            set => SetProperty(ref _country, value);
        }

        private string _bankName;
        public string BankName
        {
            get => _bankName;
            set => SetProperty(ref _bankName, value);
        }

        private string _accountName;
        public string AccountName
        {
            get => _accountName;
            set => SetProperty(ref _accountName, value);
        }

        /// <summary>
        /// A masked input still holds the value loaded from Details. It only becomes unmasked when
        /// nothing was loaded (RefreshBankDetails with null), and unmasked text is what gets copied
        /// and sent.
        /// </summary>
        private MaskedInput _accountNumber;
        public MaskedInput AccountNumber
        {
            get => _accountNumber;
            set => SetProperty(ref _accountNumber, value);
        }

        private string _bankBranchName;
        public string BankBranchName
        {
            get => _bankBranchName;
            set => SetProperty(ref _bankBranchName, value);
        }

        private MaskedInput _bankBranchNumber;
        public MaskedInput BankBranchNumber
        {
            get => _bankBranchNumber;
            set => SetProperty(ref _bankBranchNumber, value);
        }

        private MaskedInput _swiftIbanNumber;
        public MaskedInput SwiftIBanNumber
        {
            get => _swiftIbanNumber;
            set => SetProperty(ref _swiftIbanNumber, value);
        }

        private string _accountCurrency;
        public string AccountCurrency
        {
            get => _accountCurrency;
            set => SetProperty(ref _accountCurrency, value);
        }

        //
        // Local variable Services
        //
        private readonly IMessagingService _msgService;
        private readonly EnumeratorService _enumeratorService;
        private readonly NetworkService _networkService;
        private readonly SurveySyncController _surveySyncController;
        private readonly IViewFactory _viewFactory;
        private readonly IRestService _restService;
        private readonly GarmeRia.Network.Common.Models.INetworkSettings _networkSettings;
        private readonly IAuthenticationMethod _authMethod;
        private readonly Authentication _auth;

        //
        // Constructor
        //
        public TransferFundsBankDetailsViewModel(Info info, IMessagingService msgService, EnumeratorService enumeratorService,
            NetworkService networkService, SurveySyncController surveySyncController, IViewFactory viewFactory, IRestService restService,
            INetworkSettings networkSettings, IAuthenticationMethod authMethod, Authentication auth)
            : base(info, msgService, enumeratorService, networkService, surveySyncController)
        {
            // Every dependency is required, so a null argument throws before any state is set up.
            _msgService = msgService ?? throw new ArgumentNullException(nameof(msgService));
            _enumeratorService = enumeratorService ?? throw new ArgumentNullException(nameof(enumeratorService));
            _networkService = networkService ?? throw new ArgumentNullException(nameof(networkService));
            _surveySyncController = surveySyncController ?? throw new ArgumentNullException(nameof(surveySyncController));
            _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
            _restService = restService ?? throw new ArgumentNullException(nameof(restService));
            _networkSettings = networkSettings ?? throw new ArgumentNullException(nameof(networkSettings));
            _authMethod = authMethod ?? throw new ArgumentNullException(nameof(authMethod));
            _auth = auth ?? throw new ArgumentNullException(nameof(auth));

            // The three sensitive inputs start masked, so values loaded from saved details are
            // treated as unedited until unmasked.
            AccountNumber = new MaskedInput
            {
                IsMasked = true
            };

            BankBranchNumber = new MaskedInput
            {
                IsMasked = true
            };

            SwiftIBanNumber = new MaskedInput
            {
                IsMasked = true
            };

            // The commands call private methods with no arguments. Each method reads the current
            // property values when it runs.
            CountrySearchCommand = new Command(() => CountrySearchAction());
            CurrencySearchCommand = new Command(() => CurrencySearchAction());
            EditCommand = new Command(() => EditAction());
            ConfirmCommand = new Command(() => ConfirmAction());
            TransferCommand = new Command(() => StartTransferDialogFlow());

            MPesa = true;

        }

        //
        // Override Functions
        //
        public override void OnAppearing()
        {
            // The base class is called first, and then the title and fields are refreshed from the
            // current Item and Details.
            base.OnAppearing();

            // Title stays null when no Item has been set.
            Title = Item?.DisplayName;

            // Takes one snapshot of Details the first time it is non-null. SaveDetailsDialog later
            // compares Details with this snapshot to decide which account wording to show.
            if (_savedDetails is null && Details != null)
            {
                _savedDetails = Details.Clone() as BankDetails;
            }
            // Runs on every appearance. Inputs that already hold text keep it, so returning to the
            // page does not overwrite values the user typed.
            RefreshBankDetails(Details);
        }

        /// <summary>
        /// Returning true tells the caller the back press was handled. The navigation is done by
        /// GoBack.
        /// </summary>
        public override bool OnBackButton()
        {
            GoBack();
            return true;
        }

        /// <summary>
        /// Snapshot of the details as last known to be saved. OnAppearing sets it once, and
        /// SaveBankInfoAsync refreshes it after each successful save.
        /// </summary>
        private BankDetails _savedDetails;

        /// <summary>
        /// Loads the method details page for the same Item, so the user lands back on the method
        /// they came from.
        /// </summary>
        private void GoBack()
        {
            var view = _viewFactory.GetView<TransferFundsMethodDetailsViewModel>(vm => vm.Item = Item);
            PageController.LoadBody(view);
        }


        /// <summary>
        /// Copies a BankDetails into the form, or clears the form when it is null.
        /// </summary>
        private void RefreshBankDetails(BankDetails details)
        {
            // With no details there is nothing masked to protect. The three inputs are unmasked
            // and emptied so the user can type fresh values.
            if (details is null)
            {
                Country = null;
                BankName = null;
                AccountName = null;
                AccountNumber.IsMasked = false;
                AccountNumber.Text = null;
                BankBranchName = null;
                BankBranchNumber.IsMasked = false;
                BankBranchNumber.Text = null;
                SwiftIBanNumber.IsMasked = false;
                SwiftIBanNumber.Text = null;
                AccountCurrency = null;

                return;
            }

            Country = details.Country;
            BankName = details.BankName;
            AccountName = details.AccountName;
            BankBranchName = details.BankBranchName;
            AccountCurrency = details.Currency;

            // Masked inputs are filled only when empty. Example: a second OnAppearing with "123"
            // already in AccountNumber.Text leaves "123" in place.
            if (string.IsNullOrEmpty(AccountNumber.Text))
            {
                AccountNumber.Text = details.EncAccountNumber;
            }
            if (string.IsNullOrEmpty(BankBranchNumber.Text))
            {
                BankBranchNumber.Text = details.EncBankBranchNumber;
            }
            if (string.IsNullOrEmpty(SwiftIBanNumber.Text))
            {
                SwiftIBanNumber.Text = details.EncSwiftIBanNumber;
            }
        }

        /// <summary>
        /// Returns false at the first missing field. M-Pesa needs only account name, currency and a
        /// valid account number. A bank transfer also needs country, bank name, branch name and
        /// valid branch and SWIFT/IBAN inputs.
        /// </summary>
        private bool VerifyBankDetails()
        {
            // Validity of the masked inputs comes from MaskedInput.IsValid, not from this method.
            if (MPesa)
            {
                // Verify Fields FOR MPESA
                if (string.IsNullOrEmpty(AccountName))
                {
                    return false;
                }

                if (string.IsNullOrEmpty(AccountCurrency))
                {
                    return false;
                }

                if (!AccountNumber.IsValid)
                {
                    return false;
                }
            }
            else
            {
                // Verify Fields
                if (string.IsNullOrEmpty(Country))
                {
                    return false;
                }

                if (string.IsNullOrEmpty(BankName))
                {
                    return false;
                }

                if (string.IsNullOrEmpty(AccountName))
                {
                    return false;
                }

                if (string.IsNullOrEmpty(AccountCurrency))
                {
                    return false;
                }

                if (!AccountNumber.IsValid)
                {
                    return false;
                }

                if (string.IsNullOrEmpty(BankBranchName))
                {
                    return false;
                }

                if (!BankBranchNumber.IsValid)
                {
                    return false;
                }

                if (!SwiftIBanNumber.IsValid)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Shows a searchable country picker in the alert layer. Tapping an item sets Country and
        /// closes the picker.
        /// </summary>
        private void CountrySearchAction()
        {
            // Ignored while a background operation holds IsBusy, so a picker cannot open over it.
            if (IsBusy)
            {
                return;
            }

            // Each row binds to the Display property of the KeyDisplay item it shows.
            var template = new DataTemplate(() =>
            {
                var lb = new Label()
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 20,
                    TextColor = Color.Black,
                    Padding = new Thickness(5, 10)
                };
                lb.SetBinding(Label.TextProperty, "Display");

                return new ViewCell() { View = lb };
            });

            var picker = new DialogCatiPicker()
            {
                Style = Application.Current.GetResourceStyle("DialogPicker"),
                ItemTemplate = template,
                CloseCommand = new Command(() => Page.HideAlert()),
                CancelCommand = new Command(() => Page.HideAlert()),
                ItemTappedAction = obj =>
                {
                    // Only KeyDisplay<string> items are accepted. Anything else is logged and the
                    // picker stays open.
                    if (obj is KeyDisplay<string> type)
                    {
                        Country = type.Display;
                        Page.HideAlert();
                    }
                    else
                    {
                        Log.Critical("Selected an object is the TransferFundsBankDetailsViewModel that is not a KeyDisplay value");
                    }
                },
            };

            // Key and display are both the country string, so the text stored in Country is
            // exactly the list entry.
            var select = Item.AllCountries.Select(s => new KeyDisplay<string>(s, s));
            picker.SetSearchSet(select);

            var cv = Alerts.CreateDialogBackground();
            cv.Content = picker;

            // Loaded as an alert subview, so the Page.HideAlert calls above close it.
            PageController.LoadSubview(PageType.Alert, cv);
        }

        /// <summary>
        /// Works the same way as CountrySearchAction, but the list is Item.AllCurrencies and the
        /// choice goes to AccountCurrency.
        /// </summary>
        private void CurrencySearchAction()
        {
            if (IsBusy)
            {
                return;
            }

            var template = new DataTemplate(() =>
            {
                var lb = new Label()
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 20,
                    TextColor = Color.Black,
                    Padding = new Thickness(5, 10)
                };
                lb.SetBinding(Label.TextProperty, "Display");

                return new ViewCell() { View = lb };
            });

            var picker = new DialogCatiPicker()
            {
                Style = Application.Current.GetResourceStyle("DialogPicker"),
                ItemTemplate = template,
                CloseCommand = new Command(() => Page.HideAlert()),
                CancelCommand = new Command(() => Page.HideAlert()),
                ItemTappedAction = obj =>
                {
                    if (obj is KeyDisplay<string> type)
                    {
                        AccountCurrency = type.Display;
                        Page.HideAlert();
                    }
                    else
                    {
                        Log.Critical("Selected an object is the TransferFundsBankDetailsViewModel that is not a KeyDisplay value");
                    }
                },
            };

            // Each currency string is both key and display text.
            var select = Item.AllCurrencies.Select(s => new KeyDisplay<string>(s, s));
            picker.SetSearchSet(select);

            var cv = Alerts.CreateDialogBackground();
            cv.Content = picker;

            PageController.LoadSubview(PageType.Alert, cv);
        }

        /// <summary>
        /// Runs on the UI thread because the view binds to these properties.
        /// </summary>
        private void EditAction()
        {
            ThreadHelper.RunOnUiThread(() =>
            {
                Edit = true;
                ConfirmClicked = false;
            });
        }

        /// <summary>
        /// Validation and the copy into Details run on a background thread. The bound flags are
        /// then set back on the UI thread.
        /// </summary>
        private void ConfirmAction()
        {
            ThreadHelper.RunOffUiThread(() =>
            {
                if (VerifyBankDetails())
                {
                    var now = DateTime.UtcNow;
                    // The first valid confirm creates Details stamped with the current UTC time.
                    // Later confirms reuse the same instance.
                    if (Details == null)
                    {
                        Details = new BankDetails() { CreatedDate = now };
                    }

                    Details.AccountName = AccountName;

                    // For M-Pesa, the bank and branch names are fixed to "MPESA" and the user's
                    // bank fields are ignored.
                    if (MPesa)
                    {
                        Details.BankName = "MPESA";
                        Details.BankBranchName = "MPESA";

                        // A masked account number still holds the loaded value, so Details keeps
                        // its current number. Only typed (unmasked) text replaces it.
                        if (!AccountNumber.IsMasked)
                        {
                            Details.EncAccountNumber = AccountNumber.Text;
                        }

                        // For Mpesa, Branch Number and Swift ID are the Account Name
                        if (!string.IsNullOrEmpty(AccountName))
                        {
                            Details.EncBankBranchNumber = AccountName;
                            Details.EncSwiftIBanNumber = AccountName;
                        }
                    }
                    else
                    {
                        Details.BankName = BankName;
                        Details.BankBranchName = BankBranchName;

                        // Each masked input is checked on its own. Example: with only
                        // SwiftIBanNumber unmasked, only EncSwiftIBanNumber changes and the other
                        // two numbers keep their loaded values.
                        if (!BankBranchNumber.IsMasked)
                        {
                            Details.EncBankBranchNumber = BankBranchNumber.Text;
                        }

                        if (!AccountNumber.IsMasked)
                        {
                            Details.EncAccountNumber = AccountNumber.Text;
                        }

                        if (!SwiftIBanNumber.IsMasked)
                        {
                            Details.EncSwiftIBanNumber = SwiftIBanNumber.Text;
                        }
                    }
                    // Currency and country are copied for both methods. For M-Pesa, Country may be
                    // null because it is never validated.
                    Details.Currency = AccountCurrency;
                    Details.Country = Country;

                    // Update the UI
                    ThreadHelper.RunOnUiThread(() =>
                    {
                        // IsBusy is cleared along with the edit flags once Details has been
                        // updated.
                        IsBusy = false;
                        Edit = false;
                        HasError = false;
                        ConfirmClicked = true;
                    });
                }
                else
                {
                    // Update the UI
                    ThreadHelper.RunOnUiThread(() =>
                    {
                        // Details is left untouched. HasError and ConfirmClicked together let the
                        // view show the validation failure.
                        HasError = true;
                        ConfirmClicked = true;
                    });
                }
            });
        }

        /// <summary>
        /// Shows the identity check dialog. Its Continue button runs VerifyUserData, and success
        /// moves on to SaveDetailsDialog.
        /// </summary>
        private void StartTransferDialogFlow()
        {
            Log.Info("TransferFundsBankDetailsViewModel.StartTransferDialogFlow");

            CancellationTokenSource cancellationSource = null;
            // The callbacks capture cancellationSource as a local variable. Setting it to null
            // inside them changes what later clicks of the same dialog see.
            var view = _viewFactory.GetView<DialogVerifyUserModel>(vm =>
            {
                // Side-door users get different button text, because VerifyUserData skips the
                // credential check for them.
                if (_auth.IsSideDoorUser)
                {
                    vm.ProceedText = "Side Door";
                }

                vm.ContinueClicked = false;
                vm.Verifying = false;
                // When a verification token source exists, Cancel stops the verification and keeps
                // the dialog open. Otherwise Cancel closes the dialog.
                vm.CancelCommand = new Command(() =>
                {
                    if (cancellationSource != null)
                    {
                        cancellationSource.Cancel();
                        cancellationSource = null;
                        vm.Verifying = false;
                    }
                    else
                    {
                        Page.HideAlert();
                    }
                });

                vm.CloseCommand = new Command(() =>
                {
                    // Close always closes the dialog, after cancelling any pending verification.
                    // It is sent to the UI thread because it touches the page.
                    ThreadHelper.RunOnUiThread(() =>
                    {
                        if (cancellationSource != null)
                        {
                            cancellationSource.Cancel();
                            cancellationSource = null;
                        }

                        Page.HideAlert();
                    });
                });

                vm.ContinueCommand = new Command(() =>
                {
                    // The token is read when Continue is clicked. It is null when no source
                    // exists, and the authenticate call then gets no token.
                    VerifyUserData(vm, cancellationSource?.Token);
                });
            });

            Alerts.ShowDialog(Page, view);
        }

        /// <summary>
        /// Checks that the person at the device is the signed-in user before money moves. All
        /// outcomes are reported through the dialog model.
        /// </summary>
        private void VerifyUserData(DialogVerifyUserModel vm, CancellationToken? cancelToken = null)
        {
            Log.Info("TransferFundsBankDetailsViewModel.VerifyUserData entered");

            // Side-door users skip both the credential check and the server check, and go straight
            // to account acceptance.
            if (_auth.IsSideDoorUser)
            {
                SaveDetailsDialog();
                return;
            }

            // Verify the user is who they say they are.
            vm.ErrorText = null;

            // Both fields must be filled. Each missing one is logged on its own line, and the user
            // sees one combined message.
            if (string.IsNullOrEmpty(vm.EmailEntry) || string.IsNullOrEmpty(vm.PasswordEntry))
            {
                if (string.IsNullOrEmpty(vm.EmailEntry))
                {
                    Log.Info("TransferFundsBankDetailsViewModel.VerifyUserData: EmailEntry is null or empty");
                }
                if (string.IsNullOrEmpty(vm.PasswordEntry))
                {
                    Log.Info("TransferFundsBankDetailsViewModel.VerifyUserData: PasswordEntry is null or empty");
                }
                vm.ContinueClicked = true;
                vm.ErrorText = "Both email and password must be supplied.";
                vm.Verifying = false;
                return;
            }

            // The entered email must match the signed-in user's email, ignoring case, before any
            // network call is made.
            if (!string.IsNullOrEmpty(vm.EmailEntry) && !vm.EmailEntry.Equals(_enumeratorService.EnumeratorInfo.Email, StringComparison.InvariantCultureIgnoreCase))
            {
                Log.Info("TransferFundsBankDetailsViewModel.VerifyUserData: Email doesn't match");
                vm.ContinueClicked = true;
                vm.ErrorText = "The email entered does not match the current user.";
                vm.Verifying = false;
                return;
            }

            Log.Info("TransferFundsBankDetailsViewModel.VerifyUserData: Run server check");

            // Verifying shows progress while the authenticate call runs on a background thread.
            vm.ContinueClicked = true;
            vm.Verifying = true;
            ThreadHelper.RunOffUiThread(async () =>
            {
                try
                {
                    // Sends the entered email and password through the email auth method, under
                    // the dialog's cancellation token if there is one.
                    var resp = await _authMethod.Authenticate(new Dictionary<string, string>()
                    {
                        {AuthenticationMethodEmail.EmailKey, vm.EmailEntry },
                        {AuthenticationMethodEmail.PasswordKey, vm.PasswordEntry }
                    }, cancelToken);

                    ThreadHelper.RunOnUiThread(() =>
                    {
                        vm.Verifying = false;
                        // A failed response with a nonzero HttpCode shows "Network Error". A
                        // failed response with HttpCode 0 shows "Server Error".
                        if (!resp.IsSuccess())
                        {
                            if (resp.HttpCode != 0)
                            {
                                vm.ErrorText = "Network Error";
                            }
                            else
                            {
                                vm.ErrorText = "Server Error";
                            }
                        }
                        else if (!string.IsNullOrEmpty(resp.Token) && resp.Token.Equals(_networkSettings.Token))
                        {
                            // A successful response is accepted only when it returns the same
                            // token the app already holds. A token for another account ends in the
                            // "could not be verified" branch.
                            vm.ErrorText = null;
                            SaveDetailsDialog();
                        }
                        else
                        {
                            vm.ErrorText = "Current user could not be verified";
                        }
                    });
                }
                catch (Exception e)
                {
                    // Exceptions, including cancellation, are logged and only the progress flag is
                    // reset. No error text is set.
                    Log.Error("Verifying the user dialog", e);
                    ThreadHelper.RunOnUiThread(() =>
                    {
                        vm.Verifying = false;
                    });
                }
            });
        }

        /// <summary>
        /// Asks the user to accept the account. New or changed details also get an offer to save
        /// them, and both paths lead to SelectAmountDialog.
        /// </summary>
        private void SaveDetailsDialog()
        {
            // Compares Details with the snapshot taken in OnAppearing or after the last save. When
            // they differ, the full account value is shown and the save prompt follows.
            if (_savedDetails != Details)
            {
                var message = $"This transaction will proceed with the entered account '{Details.EncAccountNumber}'. Do you wish to proceed?";

                // accept new account
                Alerts.ShowDoubleButtonDialog(Page, "Accept Account",
                    message, QuickTranslate.DialogCancel, QuickTranslate.DialogAccept,
                    () => Page.HideAlert(),
                    () =>
                    {
                        Alerts.ShowDoubleButtonDialog(Page, "Save Details",
                            "Would you like to save your Bank Details for furture transfers?<br/><br/>" +
                            "<i>* The next time you select Bank Transfer to transfer your balance, you will not need to input all of your bank details again.</i>" +
                            "<br/><br/>You can still proceed with your transfer if you press Decline but it will mean you have to fill in all of your details again next time you would like to make a transfer.",
                             "Decline", QuickTranslate.DialogAccept,
                            () => SelectAmountDialog(false),
                            () => SelectAmountDialog(true),
                            () => Page.HideAlert());
                    },
                    () => Page.HideAlert());
            }
            else
            {
                // For a saved account, only the last three characters are shown when the number is
                // longer than four. Example: "12345678" becomes "678", while "1234" is shown
                // whole.
                var accNumber = Details.EncAccountNumber;
                // A null EncAccountNumber would throw here.
                if (accNumber.Length > 4)
                {
                    accNumber = accNumber.Substring(accNumber.Length - 3);
                }

                var message = $"This transaction will proceed with the previously saved account that ends in '{accNumber}'. Do you wish to proceed?";

                Alerts.ShowDoubleButtonDialog(Page, "Accept Account",
                    message, QuickTranslate.DialogCancel, QuickTranslate.DialogAccept,
                    () => Page.HideAlert(),
                    () => SelectAmountDialog(false),
                    () => Page.HideAlert());
            }
        }

        /// <summary>
        /// Records the save choice, then loads the balance and shows the amount picker, with price
        /// points the balance cannot cover disabled.
        /// </summary>
        private void SelectAmountDialog(bool saveDetails)
        {
            // The save flag is OR-ed in, so a true set earlier is never cleared here. Declining
            // after an earlier accept still saves.
            Details.SaveDetails = Details.SaveDetails || saveDetails;
            if (Details.SaveDetails)
            {
                Details.ModifiedDate = DateTime.UtcNow;
            }

            // Sorted by TotalNeeded, smallest first, so index 0 is the cheapest option.
            var ppList = Item.PricePoints.OrderBy(pp => pp.TotalNeeded);

            var filtered = ppList;
            // An empty list shows an error dialog and stops before IsBusy is set.
            if (filtered == null || filtered.Count() == 0)
            {
                Log.Error($"Cashout Error: {Item.DisplayName}({Item.Id}) does not have any price points that match the filter criteria");
                Alerts.ShowConfirmErrorDialog(Page, QuickTranslate.DialogError, "No cash out items in the set.",
                    QuickTranslate.DialogClose, null, null);
                return;
            }

            // IsBusy blocks the pickers while the balance loads. Every path below clears it again.
            IsBusy = true;
            ThreadHelper.RunOffUiThread(async () =>
            {
                try
                {
                    // A fresh balance from the enumerator service decides which amounts can be
                    // chosen.
                    var ballance = await _enumeratorService.GetBallanceAsync(false);
                    var bankTransfer = Translate.GetTranslation("earnings.mode_bank_transfer", "Bank Transfer");
                    var maxAvailable = Translate.GetTranslation("earnings.maximum_amount", "Maximum Available");
                    // Example: with TotalEffectiveBalance 50, price points needing 20 and 100 give
                    // one active row and one inactive row. A total-balance price point is shown in
                    // bold with the "Maximum Available" label.
                    var objects = filtered.Select(pp => new DialogSelectAmountObjDisp
                    {
                        Display = pp.IsTotalEffectiveBalance ?
                                  $"{pp.Value} {pp.Currency} {bankTransfer} {maxAvailable}" :
                                  $"{pp.Value} {pp.Currency} {bankTransfer}",
                        Object = pp,
                        Selected = false,
                        SetBold = pp.IsTotalEffectiveBalance,
                        Active = pp.TotalNeeded <= ballance.TotalEffectiveBalance
                    }).ToList();

                    // The cheapest row is preselected only when it is affordable. Otherwise the
                    // index stays at -1 and nothing starts selected.
                    var startIndex = -1;
                    if (objects?.ElementAt(0)?.Active ?? false)
                    {
                        startIndex = 0;
                    }

                    // Show SelectAmount Dialog
                    ThreadHelper.RunOnUiThread(() =>
                    {
                        try
                        {
                            var cv = Alerts.CreateDialogBackground();

                            var view = _viewFactory.GetView<DialogSelectAmountModel>(vm =>
                            {
                                vm.ContentView = cv;

                                vm.TitleText = Translate.GetTranslation("earnings.select_amount", "Select Amount");
                                vm.ItemsSource = objects;
                                vm.SelectedItem = startIndex;
                                vm.CancelCommand = new Command(() => Page.HideAlert());

                                //
                                // Continue Function
                                //
                                vm.ContinueCommand = new Command(() =>
                                {
                                    // A selection inside the item range continues the flow. A
                                    // missing or out-of-range selection just closes the dialog.
                                    if (vm.SelectedItem >= 0 && vm.SelectedItem < (vm.ItemsSource?.Count ?? 0))
                                    {
                                        // The chosen price point's Id is stored for
                                        // ConfirmTransferDialog and for the cash-out request.
                                        PricePointId = vm.ItemsSource[vm.SelectedItem].Object.Id;
                                        // M-Pesa skips the tax ID step and goes straight to
                                        // confirmation.
                                        if (MPesa)
                                        {
                                            ConfirmTransferDialog();
                                        }
                                        else
                                        {
                                            TaxIdDialog();
                                        }
                                    }
                                    else
                                    {
                                        Page.HideAlert();
                                    }
                                });
                            });

                            cv.Content = view;

                            Page.ShowCustomAlert(cv);
                        }
                        catch (Exception ex)
                        {
                            Alerts.ShowUnexpectedError(Page);
                            Log.Error("Issue showing dialog", ex);
                        }
                        finally
                        {
                            // Cleared in finally, so a failure while showing the dialog does not
                            // leave the page blocked.
                            IsBusy = false;
                        }
                    });
                }
                catch (Exception e)
                {
                    Log.Error("Error while getting the current ballance", e);
                    // A failed balance load is logged and the flow just stops, with IsBusy
                    // cleared. No dialog is shown.
                    IsBusy = false;
                }
            });
        }

        /// <summary>
        /// Tax ID the user entered in TaxIdDialog. SaveTaxIdAsync compares it with the stored value
        /// and sends it when it changed.
        /// </summary>
        private string TaxId;
        /// <summary>
        /// Shows the tax ID entry dialog (bank transfers only). Continue stores the entered value
        /// and opens the confirmation dialog.
        /// </summary>
        private void TaxIdDialog()
        {
            var view = _viewFactory.GetView<DialogTaxIdModel>(vm =>
            {
                // Prefills the dialog and the field with the stored tax ID, so continuing without
                // edits leaves it unchanged.
                TaxId = vm.TaxId = _enumeratorService?.EnumeratorInfo?.TaxId;

                vm.CancelCommand = new Command(() =>
                {
                    Page.HideAlert();
                });

                vm.ContinueCommand = new Command(() =>
                {
                    // The value is captured when Continue is clicked, after any edits.
                    TaxId = vm.TaxId;
                    ConfirmTransferDialog();
                });
            });

            Alerts.ShowDialog(Page, view);
        }

        /// <summary>
        /// Shows the method and the chosen price point for a final check. Continue starts the
        /// transfer.
        /// </summary>
        private void ConfirmTransferDialog()
        {
            // Display Transfer Details
            var pricePoint = Item.PricePoints.Where(pp => pp.Id == PricePointId)?.FirstOrDefault();

            // The price point may be null when no Item price point has the stored Id. The dialog
            // model gets it as is.
            var view = _viewFactory.GetView<DialogConfirmCashOutModel>(vm =>
            {
                vm.CashOut = new Tuple<BillingCashOutMethod, BillingCashOutPricePoint>(Item, pricePoint);

                //
                // Continue Function
                //
                vm.ContinueCommand = new Command(() =>
                {
                    ProcessBillingTransfer();
                });

                //
                // Cancel Function
                //
                vm.CancelCommand = new Command(() =>
                {
                    Page.HideAlert();
                });
            });

            var cv = Alerts.CreateDialogBackground();
            cv.Content = view;

            // Load the Modal
            Page.ShowCustomAlert(cv);
        }

        /// <summary>
        /// Runs the save and cash-out requests behind a progress dialog, then shows the result.
        /// </summary>
        private void ProcessBillingTransfer()
        {
            // Calls from a background thread are re-sent to the UI thread, so the dialogs below
            // are always created there.
            if (!ThreadHelper.OnUiThread)
            {
                ThreadHelper.RunOnUiThread(() =>
                {
                    ProcessBillingTransfer();
                });
                return;
            }

            // Shows a progress dialog with no actions. BillingResultDialog later replaces it.
            var cv = Alerts.ShowMockDialog(Page, "Transferring...", new List<MockActionItem>());
            Page.ShowCustomAlert(cv);
 
            ThreadHelper.RunOffUiThread(async () =>
            {
                ResponseGeneric billingResponse = null;

                // The cash-out is sent only after the tax ID and bank details are saved. If saving
                // fails, billingResponse stays null and the result dialog reports a network error.
                if ((await SaveDataAsync()).IsSuccess())
                {
                    billingResponse = await SendingBillingRequestAsync();
                }

                // The result is shown on the UI thread whatever the outcome.
                ThreadHelper.RunOnUiThread(() =>
                {
                    BillingResultDialog(billingResponse);
                });
            });
        }

        /// <summary>
        /// Runs both saves at the same time and returns the first failure. Tax ID is checked before
        /// bank details. Example: if both fail, the tax ID response is returned.
        /// </summary>
        public async Task<Response> SaveDataAsync()
        {
            // Both tasks start before either is awaited.
            var saveTaxId = SaveTaxIdAsync();
            var saveBankDetails = SaveBankInfoAsync();

            // Waits for both, so neither save is abandoned when the other fails.
            await Task.WhenAll(saveTaxId, saveBankDetails);

            // Result is safe to read here because WhenAll has completed.
            if (!saveTaxId.Result.IsSuccess())
            {
                return saveTaxId.Result;
            }

            if (!saveBankDetails.Result.IsSuccess())
            {
                return saveBankDetails.Result;
            }

            // Success is reported as HttpCode 200 with no further data.
            return new Response
            {
                HttpCode = 200,
            };
        }

        /// <summary>
        /// Sends the tax ID only for bank transfers, and only when it differs from the stored
        /// value. Otherwise it returns a success response without a network call.
        /// </summary>
        public async Task<ResponseGeneric> SaveTaxIdAsync()
        {
            bool update = false;
            // M-Pesa never updates the tax ID, because TaxIdDialog is never shown for it.
            if (!MPesa)
            {
                if (!update)
                {
                    // An empty stored tax ID always counts as an update.
                    update = string.IsNullOrEmpty(_enumeratorService?.EnumeratorInfo?.TaxId);
                }

                if (!update)
                {
                    // Compares ignoring case. Example: stored "ab12" and entered "AB12" count as
                    // equal and nothing is sent.
                    update = !_enumeratorService.EnumeratorInfo.TaxId.Equals(TaxId, StringComparison.InvariantCultureIgnoreCase);
                }
            }

            // Default response returned when no update is needed.
            var resp = new ResponseGeneric() { HttpCode = 200, Code = 0 };
            if (update)
            {
                var taxReq = new RequestSetTaxId();
                var taxData = new RequestSetTaxId.Data()
                {
                    TaxId = TaxId,
                };

                resp = await taxReq.DoRequestAsync<RequestSetTaxId.Data, ResponseGeneric>(
                    taxData,
                    _restService,
                    _networkSettings.ApiEndpoint,
                    _networkSettings.AuthProvider);

                // The local copy is updated only after the server accepts, so both stay in step.
                if (resp.IsSuccess())
                {
                    // update local too
                    if (_enumeratorService?.EnumeratorInfo != null)
                    {
                        _enumeratorService.EnumeratorInfo.TaxId = TaxId;
                    }
                }
            }

            return resp;
        }

        /// <summary>
        /// Sends the bank details to the server only when the user chose to save them. Otherwise it
        /// returns success without a call.
        /// </summary>
        private async Task<Response> SaveBankInfoAsync()
        {
            // SaveDetails comes from SelectAmountDialog and is cleared after a successful save
            // below.
            if (!Details.SaveDetails)
            {
                return new Response
                {
                    HttpCode = 200,
                };
            }

            // Works on a clone so the masked-field nulling below does not change Details.
            var saveDetailsReq = new RequestBankDetailsSave();
            // Values still masked are sent as null. For M-Pesa, all three numbers depend on the
            // account number's mask, because branch and SWIFT hold the account name.
            var clone = Details.Clone() as BankDetails;
            if (MPesa)
            {
                // Only send stuff if not masked (user did not edit)
                if (AccountNumber.IsMasked)
                {
                    clone.EncAccountNumber = null;
                    clone.EncBankBranchNumber = null;
                    clone.EncSwiftIBanNumber = null;
                }
            }
            else
            {
                // Only send stuff if not masked (user did not edit)
                if (AccountNumber.IsMasked)
                {
                    clone.EncAccountNumber = null;
                }

                if (BankBranchNumber.IsMasked)
                {
                    clone.EncBankBranchNumber = null;
                }

                if (SwiftIBanNumber.IsMasked)
                {
                    clone.EncSwiftIBanNumber = null;
                }
            }
            // The response type is ResponseBankDetailsSave, and only its success is checked here.
            var resp = await saveDetailsReq.DoRequestAsync<BankDetails, ResponseBankDetailsSave>(
                clone,
                _restService,
                _networkSettings.ApiEndpoint,
                _networkSettings.AuthProvider);

            // After a successful save, the snapshot becomes the current details and the save flag
            // is cleared. A later SaveDetailsDialog then treats these details as the saved
            // account.
            if (resp.IsSuccess())
            {
                _savedDetails = Details.Clone() as BankDetails;
                Details.SaveDetails = false;
            }

            return resp;
        }

        /// <summary>
        /// Builds and sends the cash-out for the chosen price point, with a copy of the bank
        /// details.
        /// </summary>
        private async Task<ResponseGeneric> SendingBillingRequestAsync()
        {
            var transReq = new RequestBillingCashout();
            // ProcessBillingTransfer calls this only after SaveDataAsync succeeds. A successful
            // save has already cleared SaveDetails, so AcceptSaveBankDetails is then false.
            var detailsData = new RequestBillingCashout.Data()
            {
                PricePointId = PricePointId,
                AcceptSaveBankDetails = Details.SaveDetails,
                InterviewerBankDetails = Details.Clone() as BankDetails,
            };

            // Same masking rules as SaveBankInfoAsync. Values the user did not retype are sent as
            // null.
            if (MPesa)
            {
                // Only send stuff if not masked (user did not edit)
                if (AccountNumber.IsMasked)
                {
                    detailsData.InterviewerBankDetails.EncAccountNumber = null;
                    detailsData.InterviewerBankDetails.EncBankBranchNumber = null;
                    detailsData.InterviewerBankDetails.EncSwiftIBanNumber = null;
                }
            }
            else
            {
                // Only send stuff if not masked (user did not edit)
                if (AccountNumber.IsMasked)
                {
                    detailsData.InterviewerBankDetails.EncAccountNumber = null;
                }

                if (BankBranchNumber.IsMasked)
                {
                    detailsData.InterviewerBankDetails.EncBankBranchNumber = null;
                }

                if (SwiftIBanNumber.IsMasked)
                {
                    detailsData.InterviewerBankDetails.EncSwiftIBanNumber = null;
                }
            }

            // Exceptions from the request are not caught here.
            var detailResp = await transReq.DoRequestAsync<RequestBillingCashout.Data, ResponseGeneric>(
                detailsData,
                _restService,
                _networkSettings.ApiEndpoint,
                _networkSettings.AuthProvider);
            return detailResp;
        }

        /// <summary>
        /// Shows the result: null means the request was never sent, a failure offers the earnings
        /// page, and success offers close or earnings.
        /// </summary>
        private void BillingResultDialog(ResponseGeneric resp)
        {
            // Null comes from ProcessBillingTransfer when saving details or the tax ID failed.
            if (resp is null)
            {
                Alerts.ShowConfirmErrorDialog(Page, "Transfer Failed",
                    "A network error occured and your billing request was not received. Please try again at a later point in time.",
                    "OK", null, null);
                return;
            }

            // Request failed
            else if (!resp.IsSuccess())
            {
                var message = "There was an error submitting your funds. Please check <b>My Earnings</b> page to see if the transaction was submitted.";
                // Response code 1002 gets the longer message about a pending transaction or a
                // cash-out that is not yet available.
                if (resp.Code == 1002)
                {
                    message = "The server was unable to process your request. This could be because you have a transaction in a pending state or you are trying to cash-out before it is available for your account. Please check <b>My Earnings</b> page to see your current transactions.";
                }

                Alerts.ShowConfirmErrorDialog(Page, "Transfer Failed",
                    message,
                    "My Earnings", () => LoadMyEarnings(), null);
                return;
            }

            // Display Success
            Alerts.ShowDoubleButtonDialog(Page, "Success",
                "Your tranfer is being processed.<br/><br/>Please go to <b>My Earnings</b> to see the status of your transaction",
                "Close", "My Earnings",
                () => Page.HideAlert(), () => LoadMyEarnings(), () => Page.HideAlert());
        }

        /// <summary>
        /// Asks for the billing page with a "Refresh" parameter of "true" through the messaging
        /// service. This view model does not navigate there itself.
        /// </summary>
        private void LoadMyEarnings()
        {
            // The page load is sent as a PageLoadMessage, so whoever listens for it does the
            // navigation.
            _msgService.Send(new PageLoadMessage(PageLoad.Billing, new Dictionary<string, object>
            {
                { "Refresh", "true" }
            }));
        }
    }
}
