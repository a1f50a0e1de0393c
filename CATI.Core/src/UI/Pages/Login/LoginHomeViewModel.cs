/*
 * Runs the first login screen. The user types an email, and the login and register commands trim
 * it, validate it and ask the server whether that enumerator id exists. Each command then branches
 * on the returned code: it shows an error text, opens the existing-user view or sends the user to
 * the set-password view, in some cases after requesting a confirmation code. State shared with the
 * following views lives in the LoginPageController reached through the page's binding context. Its
 * LoginData carries the email and user type between views, and OnHide and OnShow save and restore
 * the email when this view is swapped out and back in. IsBusy keeps a second tap from starting a
 * parallel request while one is in flight.
 */
using CATI.Core.Models;
using CATI.Core.Services;
using CATI.Core.UI.Components;
using CATI.Core.UI.Pages.Shared;
using CATI.Core.UI.Pages.Settings;
using GarmeRia.Core;
using GarmeRia.Core.Extensions;
using GarmeRia.Device.Services;
using GarmeRia.Network.Common.Models;
using GarmeRia.Network.Common.Services;
using GarmeRia.Package.Authentication;
using GarmeRia.Package.AuthenticationEmail.Network;
using GarmeRia.Package.Translator;
using GarmeRia.UI.PagesWithSubviews.Services;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.Login
{
    public class LoginHomeViewModel : CatiViewModelBase
    {
        #region Private fields
        private bool _showInfoDialog = false;
        /// <summary>
        /// Null until the user types or OnShow restores it from LoginData; EmailLength counts a
        /// null entry as 0.
        /// </summary>
        private string _emailEntry = null;
        private string _errorText = null;
        private string _infoText = null;
        #endregion
        #region Private links
        private readonly IViewFactory _viewfactory;
        private readonly IDeviceService _deviceService;
        private readonly IRestService _restService;
        private readonly INetworkSettings _networkSettings;
        private readonly IAuthenticationSettings _authSettings;
        private readonly InterviewerPackageInfoBase _catiPackageInfo;
        #endregion
        #region Private MVVM Links
        /// <summary>
        /// Looked up on every access from the hosting page's binding context, so it is null when
        /// Page is null or bound to another type; the members below use it directly and rely on
        /// this view being shown inside a LoginPageController page.
        /// </summary>
        private LoginPageController LoginController => Page?.BindingContext as LoginPageController;
        #endregion
        #region Commands
        public ICommand LoginCommand { get; }
        public ICommand RegisterCommand { get; }
        public ICommand MoreInfoCommand { get; }
        public ICommand GeoPollStoreCommand { get; }
        public ICommand ChangeLanguageCommand { get; }
        #endregion
        #region Public properties
        public bool ShowInfoDialog
        {
            get => _showInfoDialog;
            set => SetProperty(ref _showInfoDialog, value);
        }
        public string EmailEntry
        {
            get => _emailEntry;
            set
            {
                // EmailLength is computed and has no setter to raise its own change, so it is
                // announced here, and only when SetProperty reports that the text actually
                // changed.
                if (SetProperty(ref _emailEntry, value))
                {
                    NotifyWatchers(nameof(EmailLength));
                }
            }
        }
        public int EmailLength => _emailEntry?.Length ?? 0;
        public string ErrorText
        {
            get => _errorText;
            set => SetProperty(ref _errorText, value);
        }
        public string InfoText
        {
            get => _infoText;
            set => SetProperty(ref _infoText, value);
        }
        #endregion
        #region Constructor
        public LoginHomeViewModel(IViewFactory viewFactory, 
            IDeviceService deviceService,
            IRestService restService, 
            INetworkSettings networkSettings, 
            IAuthenticationSettings authSettings, 
            InterviewerPackageInfoBase catiPackageInfo)
        {
            // Every dependency is required, so a null argument fails here in the constructor
            // instead of later inside a command.
            _viewfactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
            _deviceService = deviceService ?? throw new ArgumentNullException(nameof(deviceService));
            _restService = restService ?? throw new ArgumentException(nameof(restService));
            _networkSettings = networkSettings ?? throw new ArgumentNullException(nameof(networkSettings));
            _authSettings = authSettings ?? throw new ArgumentNullException(nameof(authSettings));
            _catiPackageInfo = catiPackageInfo ?? throw new ArgumentNullException(nameof(catiPackageInfo));

            // Command takes a plain Action, so these async lambdas run fire-and-forget; repeated
            // taps on login or register are stopped by the IsBusy check inside those actions
            // rather than by a CanExecute rule.
            LoginCommand = new Command(async () => await LoginActionAsync());
            RegisterCommand = new Command(async () => await RegisterActionAsync());
            // Toggles the info dialog; a second tap hides it again.
            MoreInfoCommand = new Command(() => ShowInfoDialog = !ShowInfoDialog);
            GeoPollStoreCommand = new Command(async () => await GeoPollStoreActionAsync());
            ChangeLanguageCommand = new Command(() => ChangeLanguageAction());

            ErrorText = null;
            // Filling InfoText here means it has text before the view first appears; the same key
            // and text are used again in OnAppearing.
            InfoText = Translate.GetTranslation("login.more_info_html",
                "This application allows trained survey enumerators to conduct telephone and face-to-face interviews for SurveyHub.<br /><br />" +
                "Those who register will be asked questions around your research experience so that SurveyHub can best match you with a team, however not all who register will be placed in a team.<br /><br />" +
                "If you are looking to take surveys for airtime credit instead, press <a>here</a>");
        }
        #endregion
        #region Overrides
        public override void OnAppearing()
        {
            base.OnAppearing();
            // this needs to be here to update the text when the language is changed
            // while this view is live
            InfoText = Translate.GetTranslation("login.more_info_html",
                "This application allows trained survey enumerators to conduct telephone and face-to-face interviews for SurveyHub.<br /><br />" +
                "Those who register will be asked questions around your research experience so that SurveyHub can best match you with a team, however not all who register will be placed in a team.<br /><br />" +
                "If you are looking to take surveys for airtime credit instead, press <a>here</a>");
        }
        /// <summary>
        /// Resetting UserType to Unknown keeps a type chosen on an earlier pass through the flow
        /// from carrying over; each branch that moves on sets it again.
        /// </summary>
        public override void OnShow()
        {
            base.OnShow();
            // when our page comes back out of memory, make sure its data is restored
            EmailEntry = LoginController.LoginData.Email;

            // reset the user config for when it gets updated
            LoginController.LoginData.UserType = UserType.Unknown;

            // set the page footer to land on
            LoginController.IsBackAvailable = false;
            // The footer is rebuilt every time this view is shown: settings are turned on, and a
            // new language button component gets this model's ChangeLanguageCommand, so tapping it
            // loads the language view into this page's body.
            LoginController.FooterViewModel.ShowSettings = true;
            LoginController.FooterViewModel.CustomView = _viewfactory.GetComponent<ChangeLanguageButtonModel>();
            if (LoginController.FooterViewModel.CustomView.BindingContext is ChangeLanguageButtonModel vm)
            {
                vm.ChangeLanguageCommand = ChangeLanguageCommand;
            }
        }
        /// <summary>
        /// Returning true marks the back press as handled, which swallows it while a login or
        /// register request is running; otherwise false leaves it to the controller.
        /// </summary>
        public override bool OnBackButton()
        {
            if (IsBusy)
            {
                return true; // don't do anything (swallow input)
            }
            return false;
        }
        /// <summary>
        /// Pairs with OnShow: the email saved here is read back into EmailEntry when the view is
        /// shown again.
        /// </summary>
        public override void OnHide()
        {
            base.OnHide();
            // save off page info content
            LoginController.LoginData.Email = EmailEntry;
        }
        #endregion Overrides
        #region Actions

        /// <summary>
        /// Checks the email with the server and routes an existing user. UserFound goes to the
        /// existing-user view, or to the set-password view when the server flags a password reset.
        /// UserExistsButNotInvited asks for confirmation before going to the set-password view. The
        /// remaining handled codes only set ErrorText.
        /// </summary>
        private async Task LoginActionAsync()
        {
            await Task.Delay(0);
            // The finally block clears IsBusy on every exit path, including the early returns for
            // a bad email or a failed request.
            if (!IsBusy)
            {
                IsBusy = true;
                try
                {
                    EmailEntry = EmailEntry?.Trim();
                    // make sure we have email
                    if (EmailEntry?.IsEmail() != true)
                    {
                        ErrorText = Translate.GetTranslation("login.invalid_email", "Incorrect email format");
                        return;
                    }

                    // Clears any earlier error before the request so an old message does not stay
                    // on screen while waiting.
                    ErrorText = null;
                    var response = await new RequestEnumeratorIdCheck(EmailEntry)
                        .DoRequestAsync(_restService, _networkSettings.ApiEndpoint, _networkSettings.AuthProvider);
                    // Any unsuccessful response is reported with the no-network message, whatever
                    // the actual cause.
                    if (!response.IsSuccess())
                    {
                        ErrorText = QuickTranslate.DialogNetworkErrorNoNetwork;
                        return;
                    }
                    // A successful response can carry a code outside the enum; cast as is, it
                    // would match no case and fail silently, so it is logged and reported instead.
                    if (!Enum.IsDefined(typeof(RequestEnumeratorIdCodes), response.Code))
                    {
                        Log.Critical($"Attempt to find enum in {nameof(RequestEnumeratorIdCodes)} but value {response.Code} is not valid.  Email address: {EmailEntry}");
                        ErrorText = Translate.GetTranslation("login.error_invalid_response", "Invalid Response");
                        return;
                    }

                    // A defined code with no case here leaves ErrorText empty and the user stays
                    // on this view.
                    switch ((RequestEnumeratorIdCodes)response.Code)
                    {
                        case RequestEnumeratorIdCodes.UserFound:
                            // Stored before the branch because LoadResetPasswordPageAsync reads
                            // the email from LoginData, not from EmailEntry.
                            LoginController.LoginData.Email = EmailEntry;
                            if (response.NeedPWReset)
                            {
                                // resetPassword true requests a confirmation code first, and
                                // showResetPrompt true tells the set-password view to show its
                                // reset prompt.
                                await LoadResetPasswordPageAsync(UserType.VendorAssigned, true, true);
                                return;
                            }

                            LoginController.LoginData.UserType = UserType.VendorAssigned;
                            var loginExistingUserView = _viewfactory.GetView<LoginExistingUserViewModel>();
                            PageController.LoadBody(loginExistingUserView);
                            break;
                        case RequestEnumeratorIdCodes.UserDoesNotHaveAccess:
                            ErrorText = Translate.GetTranslation("login.error_user_needs_permissions", "Username does not have the correct permissions");
                            break;
                        case RequestEnumeratorIdCodes.UserExistsButNotInvited:
                            LoginController.LoginData.Email = EmailEntry;
                            LoginController.LoginData.UserType = UserType.VendorAssigned;
                            // Only the accept callback acts; it opens the set-password view
                            // without requesting a confirmation code, and cancelling leaves the
                            // user here.
                            Alerts.ShowAcceptDenyInfoDialog(Page,
                                Translate.GetTranslation("login.error_user_id_exists", "User Exists"),
                                Translate.GetTranslation("login.error_has_registration_code", "If you have a registration code you can continue through the registration process."),
                                Translate.GetTranslation("login.register_now", "Register Now"),
                                QuickTranslate.DialogCancel,
                                async () => await LoadResetPasswordPageAsync(UserType.VendorAssigned, false, false),
                                null, null);
                            break;
                        case RequestEnumeratorIdCodes.UserNotFound:
                            ErrorText = Translate.GetTranslation("login.error_user_does_not_exist", "Username does not exist. Please contact your manager for support.");
                            break;
                        case RequestEnumeratorIdCodes.UserInactive:
                        case RequestEnumeratorIdCodes.UserBlocked:
                            ErrorText = Translate.GetTranslation("login.error_user_blocked", "Account has been blocked. Please contact your manager for support.");
                            break;
                    }
                }
                finally
                {
                    IsBusy = false;
                }
            }
        }
        /// <summary>
        /// Mirrors LoginActionAsync for new users. An id that already exists or lacks access is
        /// rejected. A not-invited id goes to the set-password view without a code request. An id
        /// that is not found is treated as a volunteer, who is sent a confirmation code first.
        /// </summary>
        private async Task RegisterActionAsync()
        {
            if (!IsBusy)
            {
                IsBusy = true;
                try
                {
                    EmailEntry = EmailEntry?.Trim();
                    // make sure we have email
                    if (EmailEntry?.IsEmail() != true)
                    {
                        ErrorText = Translate.GetTranslation("login.invalid_email", "Incorrect email format");
                        return;
                    }

                    ResponseEnumeratorIdCheck response = null;
                    ErrorText = null;
                    response = await new RequestEnumeratorIdCheck(EmailEntry)
                        .DoRequestAsync(_restService, _networkSettings.ApiEndpoint, _networkSettings.AuthProvider);
                    if (!response.IsSuccess())
                    {
                        ErrorText = QuickTranslate.DialogNetworkErrorNoNetwork;
                        return;
                    }
                    if (!Enum.IsDefined(typeof(RequestEnumeratorIdCodes), response.Code))
                    {
                        Log.Critical($"Attempt to find enum in {nameof(RequestEnumeratorIdCodes)} but value {response.Code} is not valid.  Email address: {EmailEntry}");
                        ErrorText = Translate.GetTranslation("login.error_invalid_response", "Invalid Response");
                        return;
                    }

                    switch ((RequestEnumeratorIdCodes)response.Code)
                    {
                        case RequestEnumeratorIdCodes.UserFound:
                        case RequestEnumeratorIdCodes.UserDoesNotHaveAccess:
                            ErrorText = Translate.GetTranslation("login.error_user_id_exists", "User Id Exists");
                            return;
                        case RequestEnumeratorIdCodes.UserExistsButNotInvited:
                            LoginController.LoginData.Email = EmailEntry;
                            LoginController.LoginData.UserType = UserType.VendorAssigned;
                            await LoadResetPasswordPageAsync(UserType.VendorAssigned, false, false);
                            break;
                        case RequestEnumeratorIdCodes.UserNotFound:
                            LoginController.LoginData.Email = EmailEntry;
                            LoginController.LoginData.UserType = UserType.Volunteer;
                            await LoadResetPasswordPageAsync(UserType.Volunteer, true, false);
                            break;
                        case RequestEnumeratorIdCodes.UserInactive:
                        case RequestEnumeratorIdCodes.UserBlocked:
                            ErrorText = Translate.GetTranslation("login.error_user_blocked", "Account has been blocked. Please contact your manager for support.");
                            break;
                    }
                }
                finally
                {
                    IsBusy = false;
                }
            }
        }
        /// <summary>
        /// Stores the user type and, when resetPassword is true, requests a confirmation code for
        /// LoginData.Email. It then loads the set-password view, but if the code request fails it
        /// only sets ErrorText and stays on this view. showResetPrompt reaches the view only for
        /// VendorAssigned users.
        /// </summary>
        private async Task LoadResetPasswordPageAsync(UserType userType, bool resetPassword, bool showResetPrompt)
        {
            LoginController.LoginData.UserType = userType;
            if (resetPassword)
            {
                // start by sending a request to send a new password
                var requestCr = new RequestConfirmationCode();
                var requestCrData = new RequestConfirmationCode.RequestData { Email = LoginController.LoginData.Email };
                var resultConfirmationCode = await requestCr
                    .DoRequestAsync<RequestConfirmationCode.RequestData, ResponseGeneric>(
                        requestCrData, _restService, _networkSettings.ApiEndpoint, _networkSettings.AuthProvider);

                if (!resultConfirmationCode.IsSuccess())
                {
                    ErrorText = QuickTranslate.CommonNetworkError;
                    return;
                }
            }

            // this allows user control via the forget password link
            switch (LoginController.LoginData.UserType) 
            {
                case UserType.VendorAssigned:
                    // The lambda sets ShowResetPwPrompt on the view model this view is built with,
                    // so a sign-up that was not prompted by the server opens without the reset
                    // prompt.
                    var loginSetPwViewReset = _viewfactory.GetView<LoginSetPasswordViewModel>(vm => vm.ShowResetPwPrompt = showResetPrompt);
                    PageController.LoadBody(loginSetPwViewReset);
                    break;
                // load the password view
                 case UserType.Volunteer:
                    var loginSetPwView = _viewfactory.GetView<LoginSetPasswordViewModel>();
                    PageController.LoadBody(loginSetPwView);
                    break;
                // Reached when a caller passes UserType.Unknown or a value not listed above; the
                // error dialog shows this untranslated message and no view is loaded.
                case UserType.Unknown:
                default:
                    string message = $"Unknown UserType {userType}";
                    Log.Error(message);
                    Alerts.ShowNoActionErrorDialog(Page, QuickTranslate.DialogError, message);
                    break;
            }
        }
        /// <summary>
        /// Hands the link held in the package info to the device service to open outside the app.
        /// </summary>
        private async Task GeoPollStoreActionAsync()
        {
            var address = _catiPackageInfo.QuaviVioLink;
            await _deviceService.LaunchUriAsync(address);
        }
        /// <summary>
        /// Loads the language view into the same page body this view occupies; it runs both from
        /// the command property and from the footer button wired up in OnShow.
        /// </summary>
        private void ChangeLanguageAction()
        {
            var view = _viewfactory.GetView<LoginChangeLanguageViewModel>();
            PageController.LoadBody(view);
        }
        #endregion Actions

    }
}
