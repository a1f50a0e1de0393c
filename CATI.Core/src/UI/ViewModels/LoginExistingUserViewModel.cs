/*
 * Drives the password step for signing in an existing user, after an earlier screen has collected
 * the email and stored it in the login controller's shared LoginData. The password is copied back
 * into that shared data when the screen hides, when back is pressed and when Continue runs, and it
 * is restored on show, so it survives moving between login screens. Continue authenticates the
 * email and password, then does one of three things: forces a password reset, walks through any
 * required profile configuration after fetching enumerator info, or enters the application. Both
 * commands check IsBusy, so a second tap during a request is ignored.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using CATI.Core.Extensions;
using CATI.Core.Models;
using CATI.Core.Services;
using CATI.Core.UI.Components;
using CATI.Core.UI.Dialog;
using CATI.Core.UI.Pages;
using GarmeRia.Core;
using GarmeRia.Core.Extensions;
using GarmeRia.InversionOfControl.Common;
using GarmeRia.Mobile.Web;
using GarmeRia.Network.Common.Services;
using GarmeRia.Package.Authentication;
using GarmeRia.Package.Authentication.Network;
using GarmeRia.Package.AuthenticationEmail;
using GarmeRia.Package.AuthenticationEmail.Network;
using GarmeRia.Package.Survey;
using GarmeRia.Package.Translator;
using GarmeRia.UI.PagesWithSubviews.Controllers;
using GarmeRia.UI.PagesWithSubviews.Services;
using Xamarin.Forms;

namespace CATI.Core.UI.ViewModels
{
    public class LoginExistingUserViewModel : CatiViewModelBase
    {
        #region Public Properties

        /// <summary>
        /// Backing field for the password box; it stays null until OnShow copies in the shared
        /// value or the user types.
        /// </summary>
        private string _passwordEntry;
        private string _errorText;
        private readonly IViewFactory _viewFactory;
        private readonly EnumeratorService _enumeratorService;
        private readonly Authentication _auth;
        private readonly IAuthenticationMethod _authMethod;
        private readonly IAuthenticationSettings _authSettings;
        private readonly IRestService _restService;
        private readonly GarmeRia.Network.Common.Models.INetworkSettings _networkSettings;
        private readonly InterviewerAppService _catiService;

        public ICommand ContinueCommand { get; }
        public ICommand ForgotPasswordCommand { get; }

        public string PasswordEntry
        {
            get => _passwordEntry;
            set
            {
                if (SetProperty(ref _passwordEntry, value))
                {
                    // PasswordLength has no setter, so its watchers are told here whenever the
                    // password changes, which keeps anything bound to the length in step.
                    NotifyWatchers(nameof(PasswordLength));
                }
            }
        }

        /// <summary>
        /// Counts the characters of the current entry and reads null as 0; for "abc" it gives 3.
        /// </summary>
        public int PasswordLength => _passwordEntry?.Length ?? 0;
        public string ErrorText
        {
            get => _errorText;
            set => SetProperty(ref _errorText, value);
        }

        #endregion

        /// <summary>
        /// Resolved from the page's binding context on every access, and null when no page is
        /// attached or the context is not a LoginPageController. The overrides and handlers below
        /// dereference it without a check, so they rely on this screen being hosted by that
        /// controller.
        /// </summary>
        private LoginPageController LoginController => Page?.BindingContext as LoginPageController;

        public LoginExistingUserViewModel(
            IViewFactory viewFactory,
            EnumeratorService enumeratorService,
            Authentication auth,
            IAuthenticationMethod authMethod,
            IAuthenticationSettings authSettings,
            IRestService restService,
            GarmeRia.Network.Common.Models.INetworkSettings networkSettings,
            InterviewerAppService catiService
            )
        {
            // Every dependency is required, so a null argument throws here at construction rather
            // than later inside a command.
            _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
            _enumeratorService = enumeratorService ?? throw new ArgumentNullException(nameof(enumeratorService));
            _auth = auth ?? throw new ArgumentNullException(nameof(auth));
            _authMethod = authMethod ?? throw new ArgumentNullException(nameof(authMethod));
            _authSettings = authSettings ?? throw new ArgumentNullException(nameof(authSettings));
            _restService = restService ?? throw new ArgumentNullException(nameof(restService));
            _networkSettings = networkSettings ?? throw new ArgumentNullException(nameof(networkSettings));
            _catiService = catiService ?? throw new ArgumentNullException(nameof(catiService));

            // Each tap starts its own task, and the IsBusy check at the top of each handler is the
            // only thing that stops runs from overlapping.
            ContinueCommand = new Command(async () => await ContinueActionAsync());
            ForgotPasswordCommand = new Command(async () => await ForgotPasswordActionAsync());
        }

        #region Overrides

        public override void OnShow()
        {
            base.OnShow();

            // Back is enabled because this screen follows the email screen. Clearing the footer's
            // custom view removes whatever that screen placed there.
            LoginController.IsBackAvailable = true;
            LoginController.FooterViewModel.CustomView = null;

            // Restores a password kept from an earlier visit, so leaving and returning does not
            // clear the field.
            PasswordEntry = LoginController.LoginData.UserPassword;
        }

        public override bool OnBackButton()
        {
            // While a request is running, the back press is swallowed without navigating. True is
            // returned in both cases, so default back handling never runs from this screen.
            if (!IsBusy)
            {
                // The password is saved before the body is swapped back to the email screen, so it
                // is still there if the user comes forward again.
                LoginController.LoginData.UserPassword = PasswordEntry;
                Xamarin.Forms.View existingPage = _viewFactory.GetView<LoginHomeViewModel>();
                LoginController.LoadBody(existingPage);
            }

            return true;
        }

        public override void OnHide()
        {
            base.OnHide();
            // Also saves on hide, which covers navigation that does not go through OnBackButton.
            LoginController.LoginData.UserPassword = PasswordEntry;
        }

        #endregion

        #region Private Methods

        private async Task ContinueActionAsync()
        {
            if (!IsBusy)
            {
                // Set before the first await and cleared in the finally block, so every exit below
                // unblocks the screen, including early validation returns and exceptions.
                IsBusy = true;
                try
                {
                    LoginController.LoginData.UserPassword = PasswordEntry;
                    string email = LoginController.LoginData.Email;
                    string password = PasswordEntry;

                    // A null or empty password is rejected locally, with no network call.
                    if (string.IsNullOrEmpty(password))
                    {
                        ErrorText = Translate.GetTranslation("login.error_no_password", "Please enter password.");
                        return;
                    }
                    else
                    {
                        ErrorText = null;
                    }

                    // Credentials are passed under the email method's own key names, and the email
                    // comes from the shared login data set by the previous screen.
                    var auth = new Dictionary<string, string>
                {
                    { AuthenticationMethodEmail.EmailKey, email },
                    { AuthenticationMethodEmail.PasswordKey, password}
                };
                    AuthenticationResponse authResponse = await _authMethod.Authenticate(auth);

                    if (authResponse.ResponseCode == AuthenticationResponseCode.AuthSuccess)
                    {
                        // The server has just accepted this password, but it fails the local
                        // IsPasswordValid check. Instead of logging in, the user is sent a
                        // confirmation code and taken to the set-password page with its reset
                        // prompt shown.
                        if (!password.IsPasswordValid())
                        {
                            var request = new RequestConfirmationCode();
                            var resetEmail = new RequestConfirmationCode.RequestData { Email = LoginController.LoginData.Email };
                            var resetEmailResponse = await request.DoRequestAsync(resetEmail, _restService, _networkSettings.ApiEndpoint, _authSettings.AppAuthToken);

                            if (!resetEmailResponse.IsSuccess())
                            {
                                ErrorText = QuickTranslate.CommonNetworkError;
                                return;
                            }

                            Xamarin.Forms.View resetPasswordPage = _viewFactory.GetView<LoginSetPasswordViewModel>(vm => vm.ShowResetPwPrompt = true);
                            PageController.LoadBody(resetPasswordPage);
                            return;
                        }

                        // The user id and token are stored only after the password check passes,
                        // and before the enumerator info request that follows.
                        _auth.SetUserId(authResponse.UserId);
                        _auth.SetToken(authResponse.Token);

                        // If this request fails, the user sees a generic network error and stays
                        // here, and can press Continue again to repeat the whole sign-in.
                        var signup = await _catiService.GetEnumeratorInfoNetworkUpdateAsync();
                        
                        if (!signup.IsSuccess())
                        {
                            ErrorText = QuickTranslate.CommonNetworkError;
                            return;
                        }

                        // Determine if meta data needs update & if there is any application data that needs to be fetched before entering application settings
                        var profileConfigProcess = signup.CreateProfileConfigProcess();
                        // When an update is required, the process is handed to the controller's
                        // profile config service and its first step becomes the body; otherwise
                        // the application is entered directly.
                        if (EnumeratorProfileConfigService.UpdateRequired(profileConfigProcess))
                        {
                            LoginController.ProfileConfigService.SetProfileConfigProcess(profileConfigProcess);
                            Xamarin.Forms.View enterProfileConfigProcess = LoginController.ProfileConfigService.GetNextStep();
                            PageController.LoadBody(enterProfileConfigProcess);
                        }
                        else
                        {
                            LoginController.ProfileConfigService.EnterApplication();
                        }
                    }
                    else
                    {
                        // Any code other than success, including network problems during
                        // authentication, is turned into an ErrorText message.
                        ProcessLoginFailure(authResponse);
                    }
                }
                finally
                {
                    IsBusy = false;
                }
            }
        }

        /// <summary>
        /// Requests a confirmation code for the email in the shared login data and opens the
        /// set-password page only if that request succeeds. Unlike ContinueActionAsync, it leaves
        /// the reset prompt flag at its default and reports a network failure in a modal dialog
        /// rather than in ErrorText.
        /// </summary>
        private async Task ForgotPasswordActionAsync()
        {
            if (!IsBusy)
            {
                IsBusy = true;
                try
                {
                    var request = new RequestConfirmationCode();
                    var requestData = new RequestConfirmationCode.RequestData { Email = LoginController.LoginData.Email };
                    var requestResponse = await request.DoRequestAsync(requestData, _restService, _networkSettings.ApiEndpoint, _authSettings.AppAuthToken);
                    
                    if (!requestResponse.IsSuccess())
                    {
                        Alerts.ShowConfirmInfoDialog(Page, QuickTranslate.DialogError, QuickTranslate.DialogNetworkErrorGeneric, QuickTranslate.DialogOk);
                        return;
                    }

                    var resetPasswordPage = _viewFactory.GetView<LoginSetPasswordViewModel>();
                    PageController.LoadBody(resetPasswordPage);
                }
                finally
                {
                    IsBusy = false;
                }
            }
        }

        /// <summary>
        /// Maps a failed authentication code to a translated message. Network exceptions and
        /// malformed URLs are logged with the exception and share the generic unexpected-error
        /// text, and any code not listed is logged as unhandled and gets that same text.
        /// </summary>
        private void ProcessLoginFailure(AuthenticationResponse resp)
        {
            switch (resp.ResponseCode)
            {
                case AuthenticationResponseCode.InvalidAuthentication:
                    ErrorText = Translate.GetTranslation("login.error_password_failed", "Either your email does not exist or the email/password combination do not match.");
                    break;
                case AuthenticationResponseCode.NetDisconnected:
                    Log.Info("Unstable/No network connection");
                    ErrorText = Translate.GetTranslation("dialog.error_nonetwork", "No network connection available. Please connect to a stable network connection and try again later.");
                    break;
                case AuthenticationResponseCode.NetworkException:
                    Log.Warning($"Network excption occurred", resp.NetworkEx);
                    ErrorText = Translate.GetTranslation("dialog.error_unexpected", "An unexpected error has occurred, please try again later. If the problem persists please try restarting your device.");
                    break;
                case AuthenticationResponseCode.MalformedUrl:
                    Log.Error($"Malformed URL. {resp.ErrorMessage}", resp.NetworkEx);
                    ErrorText = Translate.GetTranslation("dialog.error_unexpected", "An unexpected error has occurred, please try again later. If the problem persists please try restarting your device.");
                    break;
                default:
                    Log.Error($"{resp.ResponseCode} not handled in the switch statement");
                    ErrorText = Translate.GetTranslation("dialog.error_unexpected", "An unexpected error has occurred, please try again later. If the problem persists please try restarting your device.");
                    break;
            }
        }

        #endregion
    }
}
