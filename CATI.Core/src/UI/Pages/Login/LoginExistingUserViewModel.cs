/*
 * Drives the password step of sign-in for a user whose email is already held in the controller's
 * shared LoginData. Continue sends the email and password either to the regular email
 * authentication method or, once the hidden entry is showing, to the side-door method with an
 * extra email. On success it stores the user id and token and fetches enumerator info. It then
 * either loads the next profile configuration step or enters the application. The typed password
 * is copied into LoginData on hide, back and login, so it survives navigation, and ten quick taps
 * on a hidden control reveal the extra email entry.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using CATI.Core.Services;
using CATI.Core.UI.Pages.Shared;
using Xamarin.CommunityToolkit.ObjectModel;
using GarmeRia.Core;
using GarmeRia.Device.Extensions;
using GarmeRia.Package.Authentication;
using GarmeRia.Package.Authentication.Network;
using Command = Xamarin.Forms.Command;
using View = Xamarin.Forms.View;
using GarmeRia.Package.Translator;
using GarmeRia.UI.PagesWithSubviews.Services;
using GarmeRia.Package.AuthenticationEmail;
using GarmeRia.Package.AuthenticationEmail.Network;
using GarmeRia.Network.Common.Models;
using GarmeRia.Network.Common.Services;
using CATI.Core.Models;
using GarmeRia.Core.Extensions;
using System.Threading;
using CATI.Core.UI.Components;

namespace CATI.Core.UI.Pages.Login
{
    public class LoginExistingUserViewModel : CatiViewModelBase
    {
        /// <summary>
        /// Resolves the controller from the page's binding context on every access. It is null
        /// until a page is bound, and members such as OnShow dereference it without a check, so
        /// they depend on the page being bound first.
        /// </summary>
        LoginPageController LoginController => Page?.BindingContext as LoginPageController;

        public ICommand ContinueCommand { get; }
        public ICommand ForgotPasswordCommand { get; }
        public ICommand HiddenCommand { get; }
        public ICommand ExitHiddenInterfaceCommand { get; }

        bool _hiddenEntry;

        /// <summary>
        /// Set to true by the tap sequence in HiddenAction and to false by
        /// ExitHiddenInterfaceCommand. While it is true, Continue uses the side-door login and also
        /// records the side-door user after success.
        /// </summary>
        public bool HiddenEntryVisible
        {
            get { return _hiddenEntry; }
            set => SetProperty(ref _hiddenEntry, value);
        }

        string _passwordEntry;

        public string PasswordEntry
        {
            get { return _passwordEntry; }
            set
            {
                // SetProperty returns true only when the value actually changed, so the
                // PasswordLength notification fires only then.
                if (SetProperty(ref _passwordEntry, value))
                {
                    NotifyWatchers(nameof(PasswordLength));
                }
            }
        }

        /// <summary>
        /// Counts the characters of the entered password, for example 3 for "abc", and gives 0 when
        /// nothing has been entered (null).
        /// </summary>
        public int PasswordLength => _passwordEntry?.Length ?? 0;

        /// <summary>
        /// Holds the account to sign in as through the side door; BackdoorLoginAsync trims it and
        /// checks its format before use.
        /// </summary>
        string _backdoorEmail;

        public string BackdoorEmail
        {
            get { return _backdoorEmail; }
            set => SetProperty(ref _backdoorEmail, value);
        }


        /// <summary>
        /// Holds the message shown to the user. It is cleared before each login request and set by
        /// the validation checks, by a network failure and by ProcessLoginFailure.
        /// </summary>
        string _errorText;

        public string ErrorText
        {
            get { return _errorText; }
            set => SetProperty(ref _errorText, value);
        }

        readonly IViewFactory _viewFactory;
        readonly EnumeratorService _enumeratorService;
        readonly Authentication _auth;
        readonly IAuthenticationMethod _authMethod;
        readonly IAuthenticationSettings _authSettings;
        readonly GarmeRia.Package.AuthenticationEmail.AuthenticationMethodSideDoorEmail _authSideDoor;
        readonly GarmeRia.Network.Common.Services.IRestService _restService;
        readonly GarmeRia.Network.Common.Models.INetworkSettings _networkSettings;
        readonly InterviewerAppService _catiService;

        /// <summary>
        /// Tunes the tap gesture in HiddenAction: CLICKS_NEEDED taps must land before the 15-second
        /// timer started by the first tap clears the count.
        /// </summary>
        const int CLICK_TIME_SPAN_MS = 15000;
        const int CLICKS_NEEDED = 10;
        int _clickCount = 0;
        /// <summary>
        /// Guards the increment and reset of _clickCount, which is shared by the command handler
        /// and the background reset task; _cancelationSource is non-null while a reset timer is
        /// pending.
        /// </summary>
        object _clickCountLock = new object();
        CancellationTokenSource _cancelationSource;

        public LoginExistingUserViewModel(
            IViewFactory viewFactory,
            EnumeratorService enumeratorService,
            Authentication auth,
            IAuthenticationMethod authMethod,
            IAuthenticationSettings authSettings,
            GarmeRia.Network.Common.Services.IRestService restService,
            GarmeRia.Network.Common.Models.INetworkSettings networkSettings,
            InterviewerAppService catiService,
            GarmeRia.Package.AuthenticationEmail.AuthenticationMethodSideDoorEmail authSideDoor
        )
        {
            // Every dependency is required, and a null argument throws ArgumentNullException
            // naming that parameter.
            _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
            _enumeratorService = enumeratorService ?? throw new ArgumentNullException(nameof(enumeratorService));
            _auth = auth ?? throw new ArgumentNullException(nameof(auth));
            _authMethod = authMethod ?? throw new ArgumentNullException(nameof(authMethod));
            _authSettings = authSettings ?? throw new ArgumentNullException(nameof(authSettings));
            _restService = restService ?? throw new ArgumentNullException(nameof(restService));
            _networkSettings = networkSettings ?? throw new ArgumentNullException(nameof(networkSettings));
            _catiService = catiService ?? throw new ArgumentNullException(nameof(catiService));
            _authSideDoor = authSideDoor ?? throw new System.ArgumentNullException(nameof(authSideDoor));

            // Command runs these async lambdas fire-and-forget, so re-entry is blocked by the
            // IsBusy checks inside each action rather than by the command itself.
            ContinueCommand = new Command(async () => await ContinueActionAsync());
            ForgotPasswordCommand = new Command(async () => await ForgotPasswordActionAsync());

            HiddenCommand = new Command(() => HiddenAction());
            ExitHiddenInterfaceCommand = new Command(() => ExitHiddenInterfaceAction());
        }

        public override void OnShow()
        {
            base.OnShow();

            // Each time this view appears, back navigation is re-enabled and any footer left by a
            // previous login view is cleared.
            LoginController.IsBackAvailable = true;
            LoginController.FooterViewModel.CustomView = null;

            // Restores any password kept in LoginData by OnHide or OnBackButton, so returning to
            // this view shows what was typed before.
            PasswordEntry = LoginController.LoginData.UserPassword;
        }

        public override bool OnBackButton()
        {
            // While a request is running the back press is ignored; otherwise the typed password
            // is saved and the home login view replaces this body.
            if (!IsBusy)
            {
                LoginController.LoginData.UserPassword = PasswordEntry;
                var v = _viewFactory.GetView<LoginHomeViewModel>();
                LoginController.LoadBody(v);
            }
            return true; // we swallow this button because it is up to us to handle it
        }

        public override void OnHide()
        {
            base.OnHide();
            LoginController.LoginData.UserPassword = PasswordEntry; // keep the password entry if anything has been put in
        }

        /// <summary>
        /// Performs the whole sign-in: it validates, authenticates, stores credentials, then routes
        /// to profile configuration or the application. IsBusy covers the whole run and is reset in
        /// finally, so every early return and any exception release it.
        /// </summary>
        async Task ContinueActionAsync()
        {
            if (IsBusy)
                return;

            AuthenticationResponse authResp = null;

            IsBusy = true;
            try
            {

                if (string.IsNullOrEmpty(PasswordEntry))
                {
                    ErrorText = Translate.GetTranslation("login.error_no_password", "Please enter password.");
                    return;
                }

                // HiddenEntryVisible chooses the login path here, and the same flag is read again
                // after success to decide whether to record the side-door user.
                if (!HiddenEntryVisible)
                {
                    //Normal user trying to login as their enumerator account
                    authResp = await RegularLoginAsync();
                }
                else
                {
                    //Supervisor or Developer trying to emulate an enumerator
                    authResp = await BackdoorLoginAsync();
                }

                //An error has occured process it.
                if (authResp == null)
                {
                    // A null response comes from BackdoorLoginAsync's input checks, which have
                    // already set ErrorText.
                    return;
                }

                if (authResp.ResponseCode == AuthenticationResponseCode.Success)
                {
                    //Set authentication tokens
                    _auth.SetUserId(authResp.UserId);
                    _auth.SetToken(authResp.Token);

                    if (HiddenEntryVisible)
                    {
                        //set backdoor email if activated
                        string email = LoginController.LoginData.Email;
                        // The email recorded is LoginData.Email, the signed-in person's own
                        // address, not BackdoorEmail.
                        _auth.SetSideDoorUser(email);
                    }

                    //Get enumerator information.
                    ResponseGetEnumeratorInfo loginResp = await _catiService.GetEnumeratorInfoNetworkUpdateAsync();

                    //If getting the enumerator information failed, stop performing the enumerator update,
                    //display that an error occured and return. The user will have to try again or install a completely
                    //new app.
                    if (!loginResp.IsSuccess())
                    {
                        // Authentication succeeded but the follow-up request failed, so the
                        // generic network message is shown and the view stays on this step.
                        ErrorText = QuickTranslate.CommonNetworkError;
                        return;
                    }

                    //Get profile configuration. This is how we detect if the user is new or if
                    //they are updating their profile.
                    ProfileConfigProcess profileConfig = loginResp.CreateProfileConfigProcess();

                    // When configuration is required, the profile service is given the process and
                    // asked for its first view, which replaces this one; otherwise the service
                    // enters the application directly.
                    if (EnumeratorProfileConfigService.UpdateRequired(profileConfig))
                    {
                        //Enter configuration or another step based on what is returned from the server.
                        LoginController.ProfileConfigService.SetProfileConfigProcess(profileConfig);

                        //Must be from the next step.
                        View v = LoginController.ProfileConfigService.GetNextStep();
                        PageController.LoadBody(v);
                    }
                    else
                    {
                        //Update not required
                        //No update configuration required and shortcut to main menu.
                        LoginController.ProfileConfigService.EnterApplication();
                    }
                }
                else
                {
                    // Every non-success code, including wrong credentials, is turned into a
                    // message by ProcessLoginFailure.
                    ProcessLoginFailure(authResp);
                }
            }
            finally
            {
                IsBusy = false;
            }
        }


        /// <summary>
        /// Builds the email-method parameters from LoginData.Email and the typed password and
        /// returns the method's response unchanged. The password is saved to LoginData first so it
        /// is kept if the user navigates away.
        /// </summary>
        async Task<AuthenticationResponse> RegularLoginAsync()
        {
            LoginController.LoginData.UserPassword = PasswordEntry;
            string email = LoginController.LoginData.Email;
            string password = PasswordEntry;

            ErrorText = null;

            var parameters = new System.Collections.Generic.Dictionary<string, string>
            {
                [AuthenticationMethodEmail.EmailKey] = email,
                [AuthenticationMethodEmail.PasswordKey] = password
            };


            return await _authMethod.Authenticate(parameters);
        }

        /// <summary>
        /// Validates the password and the trimmed target email and returns null with ErrorText set
        /// if either check fails. Otherwise it sends the caller's own email and password, plus the
        /// target email, to the side-door method.
        /// </summary>
        async Task<AuthenticationResponse> BackdoorLoginAsync()
        {
            LoginController.LoginData.UserPassword = PasswordEntry;
            string password = PasswordEntry;

            if (string.IsNullOrEmpty(password))
            {
                ErrorText = Translate.GetTranslation("login.error_no_password", "Please enter password.");
                return null;
            }

            string backDoorEmail = BackdoorEmail?.Trim();
            // A null BackdoorEmail stays null after ?.Trim() and is rejected here, as is any value
            // IsEmail does not accept; surrounding spaces are removed before the format check.
            if (backDoorEmail is null || !backDoorEmail.IsEmail())
            {
                ErrorText = Translate.GetTranslation("login.invalid_email", "Incorrect email format");
                return null;
            }


            //The email of the person attempting to enter the backdoor
            string realEmail = LoginController.LoginData.Email;

            ErrorText = null;
            var parameters = new System.Collections.Generic.Dictionary<string, string>
            {
                [AuthenticationMethodSideDoorEmail.EmailKey] = realEmail,
                [AuthenticationMethodSideDoorEmail.PasswordKey] = password,
                [AuthenticationMethodSideDoorEmail.BackdoorEmail] = backDoorEmail
            };


            return await _authSideDoor.Authenticate(parameters);
        }


        /// <summary>
        /// Requests a confirmation code for LoginData.Email and moves to the set-password view only
        /// on success. A failure shows an error dialog and leaves this view in place, and the
        /// IsBusy guard blocks a second request while one is running.
        /// </summary>
        async Task ForgotPasswordActionAsync()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                var req = new RequestConfirmationCode();

                var data = new RequestConfirmationCode.RequestData
                {
                    Email = LoginController.LoginData.Email,
                };

                var resp = await req.DoRequestAsync(data, _restService, _networkSettings.ApiEndpoint, _networkSettings.AuthProvider);

                if (!resp.IsSuccess())
                {
                    Alerts.ShowConfirmInfoDialog(Page, QuickTranslate.DialogError, QuickTranslate.DialogNetworkErrorGeneric, QuickTranslate.DialogOk);
                    return;
                }

                View view = _viewFactory.GetView<LoginSetPasswordViewModel>();
                PageController.LoadBody(view);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Maps each failure code to a translated message and a log entry at a matching level. Any
        /// code not listed falls to default, which logs the unhandled code and shows the generic
        /// unexpected-error text.
        /// </summary>
        void ProcessLoginFailure(AuthenticationResponse resp)
        {
            switch (resp.ResponseCode)
            {
                case AuthenticationResponseCode.AuthFailure:
                    ErrorText = Translate.GetTranslation("login.error_password_failed", "Either your email does not exist or the email/password combination do not match.");
                    break;
                case AuthenticationResponseCode.NetworkNotAvailable:
                    Log.Info("Unstable/No network connection");
                    ErrorText = Translate.GetTranslation("dialog.error_nonetwork", "No network connection available. Please connect to a stable network connection and try again later.");
                    break;
                case AuthenticationResponseCode.SocketException:
                    Log.Warning("Network excption occurred", resp.NetworkEx);
                    ErrorText = Translate.GetTranslation("dialog.error_unexpected", "An unexpected error has occurred, please try again later. If the problem persists please try restarting your device.");
                    break;
                case AuthenticationResponseCode.AuthenticationUriError:
                    Log.Error($"Malformed URL. {resp.ErrorMessage}", resp.NetworkEx);
                    ErrorText = Translate.GetTranslation("dialog.error_unexpected", "An unexpected error has occurred, please try again later. If the problem persists please try restarting your device.");
                    break;
                default:
                    Log.Error($"{resp.ResponseCode} not handled in the switch statement");
                    ErrorText = Translate.GetTranslation("dialog.error_unexpected", "An unexpected error has occurred, please try again later. If the problem persists please try restarting your device.");
                    break;
            }
        }

        /// <summary>
        /// Counts taps toward revealing the hidden entry. The first tap of a sequence starts a
        /// background task that sets the count back to zero after CLICK_TIME_SPAN_MS; reaching
        /// CLICKS_NEEDED taps first shows the entry and resets the count. For example, ten taps
        /// within 15 seconds reveal it, while nine taps and then a 15-second pause start again from
        /// zero.
        /// </summary>
        void HiddenAction()
        {
            // Once the entry is visible, further taps do nothing until ExitHiddenInterfaceCommand
            // hides it.
            if (HiddenEntryVisible)
            {
                //Already on
                return;
            }

            try
            {
                //Check to see if on small tap click window and
                bool resetTimer = false;
                bool startTime = false;
                bool specialWindowEntered = false;

                // startTime is read from the count before the increment, so only a tap that begins
                // a sequence starts a timer.
                resetTimer = startTime = _clickCount == 0;

                lock (_clickCountLock)
                {
                    ++_clickCount;
                    // At exactly CLICKS_NEEDED the count is zeroed inside the same lock, so the
                    // next tap begins a fresh sequence.
                    specialWindowEntered = _clickCount == CLICKS_NEEDED;
                    if (specialWindowEntered)
                        _clickCount = 0;
                }

                Log.Info($"Special Click {_clickCount}");

                if (specialWindowEntered)
                {
                    resetTimer = true;
                    // Visibility is set on the UI thread because it raises a property change that
                    // bound views react to.
                    ThreadHelper.RunOnUiThread(() =>
                    {
                        HiddenEntryVisible = true;
                    });
                }

                //If we need to reset the timer because the timer has not finished (which is needed if they
                //click enough again)
                if (resetTimer && _cancelationSource != null)
                {
                    // On the revealing tap the pending source is cancelled and cleared, so the
                    // next first tap finds it null and can start a new timer.
                    _cancelationSource.Cancel();
                    _cancelationSource = null;
                }

                //Start the cancelation timer after they click
                if (startTime)
                {
                    // A first tap should never find a pending source. If it does, the error is
                    // logged and the throw is caught by the outer catch below, so no timer starts.
                    if (_cancelationSource != null)
                    {
                        //This should always be null
                        string errMsg = "_cancelationSource should be null in this method";
                        Log.Error(errMsg);
                        throw new ArgumentException(errMsg);
                    }

                    _cancelationSource = new CancellationTokenSource();

                    // The token comes from the new source; when the delay ends, the task itself
                    // zeroes the count and clears the source.
                    Task.Run(async () =>
                    {
                        try
                        {
                            await Task.Delay(CLICK_TIME_SPAN_MS);

                            lock (_clickCountLock)
                            {
                                _clickCount = 0;
                            }
                            _cancelationSource = null;
                        }
                        catch (Exception e)
                        {
                            Log.Error("async crash", e);
                        }
                    }, _cancelationSource.Token);
                }

            }
            catch (Exception e)
            {
                // Exceptions are logged here rather than passed on, so a failing tap never reaches
                // the command.
                Log.Error("Crash in action", e);
            }
        }

        /// <summary>
        /// Hides the side-door entry on the UI thread. The tap count is left alone because it was
        /// already reset when the entry was revealed.
        /// </summary>
        void ExitHiddenInterfaceAction()
        {
            ThreadHelper.RunOnUiThread(() =>
            {
                HiddenEntryVisible = false;
            });
        }
    }
}
