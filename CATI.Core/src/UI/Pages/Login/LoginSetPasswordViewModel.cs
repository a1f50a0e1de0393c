/*
 * Drives the login step where a user enters the confirmation code sent to their email and chooses
 * a new password twice. The three entries are copied from the login controller's shared LoginData
 * when the view is shown and written back when it is hidden, so moving back and forth keeps what
 * was typed. Continue validates the form, sends the code and password to the server, stores the
 * returned session token and user id, then either loads the next profile-configuration step or
 * enters the application. Resend asks for confirmation and then requests a new code. Both actions
 * return without doing anything while IsBusy is set.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

using Xamarin.Forms;

using GarmeRia.Core;
using GarmeRia.Device.Services;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Network.Common.Models;
using GarmeRia.Network.Common.Services;
using GarmeRia.Package.Authentication;
using GarmeRia.Package.AuthenticationEmail;
using GarmeRia.Package.AuthenticationEmail.Models;
using GarmeRia.Package.AuthenticationEmail.Network;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Translator;
using GarmeRia.UI.PagesWithSubviews.Controllers;
using GarmeRia.UI.PagesWithSubviews.Pages;
using GarmeRia.UI.PagesWithSubviews.Services;

using CATI.Core.Extensions;
using CATI.Core.Models;
using CATI.Core.Services;
using CATI.Core.UI.Components;
using CATI.Core.UI.Pages.Shared;

namespace CATI.Core.UI.Pages.Login
{
    /// <summary>
    /// View model behind the set-password body view. It reads and writes the LoginData of the
    /// LoginPageController found in the hosting page's BindingContext, and OnLoad, OnShow, OnHide
    /// and both commands dereference that controller without a null check.
    /// </summary>
    public class LoginSetPasswordViewModel : CatiBodyViewModelBase
    {
        // INSTANCE VARIABLES
        private LoginPageController LoginController { get { return Page?.BindingContext as LoginPageController; } }

        /// <summary>
        /// Backing fields for the bindable properties below; the length properties read the three
        /// entry fields directly.
        /// </summary>
        private string _titleText;
        private string _confirmationCodeEntry;
        private string _confirmationErrorText;
        private string _continueErrorText;
        private string _newPasswordFirst;
        private string _newPasswordFirstErrorText;
        private string _newPasswordSecond;
        private string _newPasswordSecondErrorText;

        // FOR HANDLING LOGIC RETURN
        public bool ShowResetPwPrompt { get; set; }

        /// <summary>
        /// Services injected through the constructor and checked for null there; _enumeratorService
        /// is kept here and is also passed to the base class.
        /// </summary>
        private readonly IViewFactory _viewFactory;
        private readonly EnumeratorService _enumeratorService;
        private readonly Authentication _auth;
        private readonly IRestService _restService;
        private readonly IAuthenticationSettings _authSettings;
        private readonly INetworkSettings _networkSettings;
        private readonly InterviewerAppService _catiService;

        // EXPOSED PROPERTIES
        public string TitleText
        {
            get => _titleText;
            set => SetProperty(ref _titleText, value);
        }

        public string ConfirmationCodeEntry
        {
            get => _confirmationCodeEntry;
            set
            {
                // Dependent properties are re-announced only when SetProperty reports a change, so
                // the length and IsFormFilledOut bindings refresh as the user types; e.g. typing
                // the first digit of the code moves ConfirmationCodeLength from 0 to 1.
                if (SetProperty(ref _confirmationCodeEntry, value))
                {
                    NotifyWatchers(nameof(ConfirmationCodeLength));
                    NotifyWatchers(nameof(IsFormFilledOut));
                }
            }
        }

        /// <summary>
        /// Null counts as zero, so an untouched entry gives 0 instead of throwing.
        /// </summary>
        public int ConfirmationCodeLength => _confirmationCodeEntry?.Length ?? 0;

        public string ConfirmationErrorText
        {
            get => _confirmationErrorText;
            set => SetProperty(ref _confirmationErrorText, value);
        }

        public string ContinueErrorText
        {
            get => _continueErrorText;
            set => SetProperty(ref _continueErrorText, value);
        }

        public string NewPasswordFirst
        {
            get => _newPasswordFirst;
            set
            {
                // Same pattern as the confirmation code: a changed value re-announces its own
                // length and IsFormFilledOut.
                if (SetProperty(ref _newPasswordFirst, value))
                {
                    NotifyWatchers(nameof(NewPasswordFirstLength));
                    NotifyWatchers(nameof(IsFormFilledOut));
                }
            }
        }

        public int NewPasswordFirstLength => _newPasswordFirst?.Length ?? 0;

        public string NewPasswordFirstErrorText
        {
            get => _newPasswordFirstErrorText;
            set => SetProperty(ref _newPasswordFirstErrorText, value);
        }

        public string NewPasswordSecond
        {
            get => _newPasswordSecond;
            set
            {
                // A changed second password likewise refreshes its length and IsFormFilledOut.
                if (SetProperty(ref _newPasswordSecond, value))
                {
                    NotifyWatchers(nameof(NewPasswordSecondLength));
                    NotifyWatchers(nameof(IsFormFilledOut));
                }
            }
        }

        public int NewPasswordSecondLength => _newPasswordSecond?.Length ?? 0;

        public string NewPasswordSecondErrorText
        {
            get => _newPasswordSecondErrorText;
            set => SetProperty(ref _newPasswordSecondErrorText, value);
        }

        /// <summary>
        /// Only checks that all three entries are non-empty, not that they are valid; e.g. code "1"
        /// with passwords "a" and "b" gives true, and ValidateForm then rejects the form on
        /// Continue.
        /// </summary>
        public bool IsFormFilledOut => (ConfirmationCodeLength > 0 && NewPasswordFirstLength > 0 && NewPasswordSecondLength > 0);
        public ICommand ContinueCommand { get; }
        public ICommand ResendCommand { get; }

        public LoginSetPasswordViewModel(
            Info info,
            IViewFactory viewFactory,
            IMessagingService msgService,
            EnumeratorService enumeratorService,
            SurveySyncController surveySyncController,
            Authentication auth,
            IRestService restService,
            IAuthenticationSettings authSettings,
            INetworkSettings networkSettings,
            NetworkService networkService,
            InterviewerAppService catiService
            ) : base(info, msgService, enumeratorService, networkService, surveySyncController) {
            // Only these services are null-checked here; info, msgService, networkService and
            // surveySyncController go straight to the base constructor.
            _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
            _enumeratorService = enumeratorService ?? throw new ArgumentNullException(nameof(enumeratorService));
            _auth = auth ?? throw new ArgumentNullException(nameof(auth));
            _restService = restService ?? throw new ArgumentNullException(nameof(restService));
            _authSettings = authSettings ?? throw new ArgumentNullException(nameof(authSettings));
            _networkSettings = networkSettings ?? throw new ArgumentNullException(nameof(networkSettings));
            _catiService = catiService ?? throw new ArgumentNullException(nameof(catiService));

            // Command runs the async lambda without awaiting its completion, so repeated taps are
            // filtered by the IsBusy check inside ContinueActionAsync.
            ContinueCommand = new Command(async () =>
            {
                await ContinueActionAsync();
            });

            ResendCommand = new Command(() =>
            {
                ResendAction();
            });
        }

        public override void OnLoad(PageBase page)
        {
            base.OnLoad(page);

            // New users and enumerators get the create-password title, and every other user type
            // gets the temporary-password title, although ContinueActionAsync only sends a request
            // for the first two.
            switch (LoginController.LoginData.UserType)
            {
                case UserType.NewUser:
                case UserType.Enumerator:
                    TitleText = Translate.GetTranslation("login.create_password", "Create Your Password");
                    break;
                default:
                    TitleText = Translate.GetTranslation("login.enter_temp_password", "Enter Temporary Password");
                    break;
            }
        }

        public override void OnShow()
        {
            base.OnShow();

            // Enables back navigation and removes any custom footer view set by a previous step.
            LoginController.IsBackAvailable = true;
            LoginController.FooterViewModel.CustomView = null;

            // preloaded data
            ConfirmationCodeEntry = LoginController.LoginData.UserConfirmationCode;
            // Restoring through the property setters also refreshes the length and IsFormFilledOut
            // bindings; values saved by OnHide or by ContinueActionAsync reappear here.
            NewPasswordFirst = LoginController.LoginData.UserNewPassword;
            NewPasswordSecond = LoginController.LoginData.UserNewPasswordReenter;

            // launch popup
            if (ShowResetPwPrompt)
            {
                // The flag is cleared before the dialog opens, so the prompt appears only on the
                // first show after it is set and not on later returns to this view.
                ShowResetPwPrompt = false;

                Alerts.ShowConfirmInfoDialog(
                    Page,
                    Translate.GetTranslation("login.reset_password", "Reset Password"),
                    Translate.GetTranslation("login.reset_password_reason_html", "Northwind Research has updated its password requirements for security reasons.<br /><br />You will be requested to set a new password."),
                    QuickTranslate.DialogOk
                );
            }
        }

        public override bool OnBackButton()
        {
            // While a request is running the back press does nothing; otherwise the login home
            // view replaces this body. True is returned in both cases.
            if (!IsBusy)
            {
                var login = _viewFactory.GetView<LoginHomeViewModel>();
                PageController.LoadBody(login);
            }

            return true;
        }

        public override void OnHide()
        {
            base.OnHide();

            // save for back navigation
            LoginController.LoginData.UserConfirmationCode = ConfirmationCodeEntry;
            // Writes the entries back to LoginData so that OnShow restores them when the user
            // returns to this view.
            LoginController.LoginData.UserNewPassword = NewPasswordFirst;
            LoginController.LoginData.UserNewPasswordReenter = NewPasswordSecond;
        }

        private async Task ContinueActionAsync()
        {
            await Task.Delay(0);

            // Guard against re-entry; the finally block clears IsBusy on every path, including
            // when a request throws.
            if (!IsBusy)
            {
                IsBusy = true;

                try
                {
                    // ValidateForm sets the per-field error texts; when it fails, nothing is sent
                    // and only those texts change.
                    if (ValidateForm())
                    {
                        switch (LoginController.LoginData.UserType)
                        {
                            case UserType.NewUser:
                            case UserType.Enumerator:
                                // Copies the entries into LoginData before the request, matching
                                // what OnHide saves.
                                LoginController.LoginData.UserConfirmationCode = ConfirmationCodeEntry;
                                LoginController.LoginData.UserNewPassword = NewPasswordFirst;
                                LoginController.LoginData.UserNewPasswordReenter = NewPasswordSecond;

                                // call server to set password
                                var request = new RequestUpdatePassword();
                                // The server gets the email held in LoginData, the code and only
                                // the first password, because ValidateForm has already required
                                // both passwords to match.
                                var requestData = new RequestUpdatePassword.RequestData()
                                {
                                    Email = LoginController.LoginData.Email,
                                    ConfirmationCode = ConfirmationCodeEntry,
                                    Password = NewPasswordFirst,
                                };
                                var response = await request.DoRequestAsync(
                                    requestData,
                                    _restService,
                                    _networkSettings.ApiEndpoint,
                                    _networkSettings.AuthProvider
                                );

                                // HTTP 400 is checked before IsSuccess so a rejected code gets its
                                // own message: the exact text "Invalid ConfirmationCode" shows the
                                // wrong-code error, any other 400 shows the generic unexpected
                                // error, and any other failed response shows the common network
                                // error.
                                if (response.HttpCode == 400)
                                {
                                    if (response.Message == "Invalid ConfirmationCode")
                                    {
                                        ContinueErrorText = Translate.GetTranslation("login.error_confirm_code_wrong", "Confirmation code provided is not valid. Please provide the code sent to your email and try again.");
                                    }
                                    else
                                    {
                                        ContinueErrorText = Translate.GetTranslation("dialog.error_unexpected", "An unexpected error has occurred, please try again later. If the problem persists please try restarting your device.");
                                    }
                                }
                                else
                                {
                                    if (!response.IsSuccess())
                                    {
                                        ContinueErrorText = QuickTranslate.CommonNetworkError;
                                    }
                                    else
                                    {
                                        // store session token in authentication
                                        var tokenClient = AuthenticationMethodEmail.ConvertServerTokenToClientToken(response.SessionToken);
                                        // The server's session token is passed through
                                        // ConvertServerTokenToClientToken before it is stored in
                                        // the Authentication service.
                                        _auth.SetToken(tokenClient);

                                        // store user id, important for identifying if user is new user
                                        var userId = response.UserId;
                                        // A missing or empty user id clears the stored id instead
                                        // of keeping whatever was set before.
                                        if (!string.IsNullOrEmpty(userId))
                                        {
                                            _auth.SetUserId(response.UserId);
                                        }
                                        else
                                        {
                                            _auth.ClearUserId();
                                        }

                                        EnumeratorInfo enumerator = null;
                                        ProfileConfigProcess config = null;

                                        // Without a user id nothing is fetched: an empty
                                        // EnumeratorInfo and a config with only GetProfileInfo set
                                        // are built locally.
                                        if (string.IsNullOrEmpty(userId))
                                        {
                                            enumerator = new EnumeratorInfo();
                                            config = new ProfileConfigProcess
                                            {
                                                ResetPassword = false,
                                                GetProfileInfo = true,
                                                SignNda = false,
                                            };
                                        }
                                        else
                                        {
                                            // With a user id the enumerator info is fetched. On
                                            // failure, enumerator and config stay null, so the
                                            // error text is the only outcome and the view stays as
                                            // it is, with the token already stored.
                                            var enumResponse = await _catiService.GetEnumeratorInfoNetworkUpdateAsync();
                                            if (!enumResponse.IsSuccess())
                                            {
                                                ContinueErrorText = QuickTranslate.CommonNetworkError;
                                            }
                                            else
                                            {
                                                enumerator = enumResponse.CreateEnumeratorInfo();
                                                config = enumResponse.CreateProfileConfigProcess();
                                            }
                                        }

                                        if (enumerator != null && config != null)
                                        {
                                            // When UpdateRequired reports pending profile steps,
                                            // the config goes to the profile config service and
                                            // its next step view replaces this body; otherwise the
                                            // service enters the application directly.
                                            if (EnumeratorProfileConfigService.UpdateRequired(config))
                                            {
                                                LoginController.ProfileConfigService.SetProfileConfigProcess(config);
                                                var view = LoginController.ProfileConfigService.GetNextStep();
                                                PageController.LoadBody(view);
                                            }
                                            else
                                            {
                                                LoginController.ProfileConfigService.EnterApplication();
                                            }
                                        }
                                    }
                                }
                                break;
                            default:
                                // User types other than NewUser and Enumerator are logged and
                                // shown an unexpected-error alert, and no request is sent.
                                Log.Error($"UserType {LoginController.LoginData.UserType} not accounted for in this flow.");
                                Shared.Alerts.ShowUnexpectedError(Page);
                                break;
                        }
                    }
                }
                finally
                {
                    IsBusy = false;
                }
            }
        }

        private bool ValidateForm()
        {
            // Every check runs even after an earlier one fails, so all three error texts are
            // updated in one pass and errors from a previous attempt are cleared.
            bool isValid = true;

            // Only presence is checked here; the server response in ContinueActionAsync decides
            // whether the code is correct.
            if ((ConfirmationCodeEntry?.Length ?? 0) <= 0)
            {
                ConfirmationErrorText = Translate.GetTranslation("login.error_confirm_code_wrong", "Confirmation code provided is not valid. Please provide the code sent to your email and try again.");
                isValid = false;
            }
            else
            {
                ConfirmationErrorText = null;
            }

            // A null password counts as invalid through the ?? false fallback; the format rule
            // itself is in IsPasswordValid.
            if (!(NewPasswordFirst?.IsPasswordValid() ?? false))
            {
                NewPasswordFirstErrorText = Translate.GetTranslation("login.error_password_format", "Password must be at least 8 characters long and contain 1 special character (e.g. !#@&).");
                isValid = false;
            }
            else
            {
                NewPasswordFirstErrorText = null;
            }

            // The match check runs only when a first password exists. The comparison is ordinal
            // and case-sensitive, so "Secret!12" against "Secret!13", or against a null second
            // entry, sets the mismatch text. With an empty first password the second field shows
            // no error, but the form still fails.
            if ((NewPasswordFirst?.Length ?? 0) > 0)
            {
                if (!NewPasswordFirst.Equals(NewPasswordSecond))
                {
                    NewPasswordSecondErrorText = Translate.GetTranslation("login.error_passwordmismatch", "Passwords are not matching.");
                    isValid = false;
                }
                else
                {
                    NewPasswordSecondErrorText = null;
                }
            }
            else
            {
                NewPasswordSecondErrorText = null;
                isValid = false;
            }

            return isValid;
        }

        private void ResendAction()
        {
            // Asks the user to confirm before requesting a new code. The #MINUTES# placeholder in
            // the message is filled with "10" from the replacement dictionary, and the passed
            // callback runs the resend.
            Alerts.ShowAcceptDenyWarnDialog(
                Page,
                Translate.GetTranslation("dialog.confirm_resend_title", "Confirm resend"),
                Translate.GetTranslation("login.confirmcoderesend_message",
                    "It could take up to #MINUTES# minutes to receive the code. Do you want to wait a little longer before retrying?", new System.Collections.Generic.Dictionary<string, string> { { "MINUTES", "10" } }),
                Translate.GetTranslation("dialog.resend", "Resend"),
                Translate.GetTranslation("dialog.wait", "Wait"),
                async () =>
                {
                    await ResendConfirmationCodeAsync();
                }
            );
        }

        private async Task ResendConfirmationCodeAsync()
        {
            // Same busy guard as Continue, so a resend cannot start while a set-password request
            // is running; IsBusy is cleared in finally.
            if (!IsBusy)
            {
                IsBusy = true;

                try
                {
                    var request = new RequestConfirmationCode();
                    var requestData = new RequestConfirmationCode.RequestData
                    {
                        Email = LoginController.LoginData.Email
                    };
                    // Sent with isAuth false and only the email from LoginData. A successful
                    // response shows nothing, and only a failure opens the network error dialog.
                    var response = await request.DoRequestAsync(
                        requestData,
                        _restService,
                        _networkSettings.ApiEndpoint,
                        _networkSettings.AuthProvider,
                        isAuth: false
                    );

                    if (!response.IsSuccess())
                    {
                        Alerts.ShowConfirmInfoDialog(
                            Page,
                            QuickTranslate.DialogError,
                            QuickTranslate.DialogNetworkErrorGeneric,
                            QuickTranslate.DialogOk
                        );
                    }
                }
                finally
                {
                    IsBusy = false;
                }
            }
        }
    }
}
