/*
 * Handles the first login screen, where the user enters an email and chooses to log in or
 * register. Both paths trim and check the email format, ask the server whether an enumerator id
 * exists for it and reject response codes outside the enum. The code is then mapped either to a
 * message in ErrorText or to the next screen. The chosen email and user type are written into the
 * login controller's shared LoginData, which the password and set-password screens read later;
 * OnHide saves the email there and OnShow restores it. The screen also puts a language button in
 * the footer, toggles an information panel and opens an external link.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using CATI.Core.Models;
using CATI.Core.Services;
using CATI.Core.UI.Components;
using CATI.Core.UI.Dialog;
using CATI.Core.UI.Pages;
using GarmeRia.Core;
using GarmeRia.Core.Extensions;
using GarmeRia.Device.Services;
using GarmeRia.InversionOfControl.Common;
using GarmeRia.Mobile.Web;
using GarmeRia.Network.Common.Services;
using GarmeRia.Package.Authentication;
using GarmeRia.Package.AuthenticationEmail;
using GarmeRia.Package.AuthenticationEmail.Network;
using GarmeRia.Package.Translator;
using GarmeRia.UI.PagesWithSubviews.Controllers;
using GarmeRia.UI.PagesWithSubviews.Services;
using Xamarin.Forms;

namespace CATI.Core.UI.ViewModels
{
    public class LoginHomeViewModel : CatiViewModelBase
    {
        #region Public Properties

        /// <summary>
        /// Null when no page is attached or the binding context is not a LoginPageController; the
        /// members below use it without a check.
        /// </summary>
        private LoginPageController LoginController => Page?.BindingContext as LoginPageController;

        /// <summary>
        /// Toggled by MoreInfoCommand, which inverts it on every tap.
        /// </summary>
        private bool _showInfoDialog;
        private string _emailEntry;
        private string _errorText;
        private string _infoText;
        private readonly IViewFactory _viewfactory;
        private readonly IDeviceService _deviceService;
        private readonly GarmeRia.Network.Common.Services.IRestService _restService;
        private readonly GarmeRia.Network.Common.Models.INetworkSettings _networkSettings;
        private readonly IAuthenticationSettings _authSettings;
        private readonly InterviewerPackageInfoBase _catiPackageInfo;

        public ICommand LoginCommand { get; }
        public ICommand RegisterCommand { get; }
        public ICommand MoreInfoCommand { get; }
        public ICommand GeoPollStoreCommand { get; }
        public ICommand ChangeLanguageCommand { get; }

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
                if (SetProperty(ref _emailEntry, value))
                {
                    // EmailLength is computed, so its watchers are notified here on every change,
                    // including when the login and register actions write back the trimmed value.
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

        public LoginHomeViewModel(
            IViewFactory viewFactory,
            IDeviceService deviceService,
            IRestService restService,
            GarmeRia.Network.Common.Models.INetworkSettings networkSettings,
            IAuthenticationSettings authSettings,
            InterviewerPackageInfoBase catiPackageInfo
            )
        {
            _viewfactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
            _deviceService = deviceService ?? throw new ArgumentNullException(nameof(deviceService));
            _restService = restService ?? throw new ArgumentException(nameof(restService));
            _networkSettings = networkSettings ?? throw new ArgumentNullException(nameof(networkSettings));
            _authSettings = authSettings ?? throw new ArgumentNullException(nameof(authSettings));
            _catiPackageInfo = catiPackageInfo ?? throw new ArgumentNullException(nameof(catiPackageInfo));

            LoginCommand = new Command(async () => await LoginActionAsync());
            RegisterCommand = new Command(async () => await RegisterActionAsync());
            MoreInfoCommand = new Command(() => ShowInfoDialog = !ShowInfoDialog);
            GeoPollStoreCommand = new Command(async () => await GeoPollStoreActionAsync());
            // The same command is assigned to the footer's language button in OnShow, so both open
            // the change-language page.
            ChangeLanguageCommand = new Command(ChangeLanguageAction);

            ErrorText = null;
            // Markup text loaded from translations with a built-in fallback. It is set here so it
            // exists before first display, and set again in OnAppearing.
            InfoText = Translate.GetTranslation("login.more_info_html", "This application allows trained survey enumerators to conduct telephone and face-to-face interviews for Example Research." +
                "<br /><br />Those who register will be asked questions around your research experience so that Example Research can best match you with a team, however not all who register will be placed in a team." +
                "<br /><br />If you are looking to take surveys for airtime credit instead, press <a>here</a>");
        }

        public override void OnAppearing()
        {
            base.OnAppearing();

            // Reloaded on every appearance, so the text follows whichever translation is in effect
            // at that moment.
            InfoText = Translate.GetTranslation("login.more_info_html", "This application allows trained survey enumerators to conduct telephone and face-to-face interviews for Example Research." +
                "<br /><br />Those who register will be asked questions around your research experience so that Example Research can best match you with a team, however not all who register will be placed in a team." +
                "<br /><br />If you are looking to take surveys for airtime credit instead, press <a>here</a>");
        }

        #region Overrides

        public override void OnShow()
        {
            base.OnShow();

            // Restores an email kept from an earlier visit.
            EmailEntry = LoginController.LoginData.Email;
            // Reset each time this screen shows, so a user type chosen on a previous path does not
            // carry into a new login or registration.
            LoginController.LoginData.UserType = UserType.Unknown;

            // Back is disabled on this first screen. The footer shows settings and a language
            // button that is created fresh on each show.
            LoginController.IsBackAvailable = false;
            LoginController.FooterViewModel.ShowSettings = true;
            LoginController.FooterViewModel.CustomView = _viewfactory.GetComponent<ChangeLanguageButtonModel>();

            // The command is wired only when the created view's binding context really is a
            // ChangeLanguageButtonModel.
            if (LoginController.FooterViewModel.CustomView.BindingContext is ChangeLanguageButtonModel changeLanguageButtonModel)
            {
                changeLanguageButtonModel.ChangeLanguageCommand = ChangeLanguageCommand;
            }
        }

        public override bool OnBackButton()
        {
            // Consumes the back press while a request runs; returning false leaves back handling
            // to the caller.
            if (IsBusy)
            {
                return true;
            }

            return false;
        }

        public override void OnHide()
        {
            base.OnHide();
            // Saves the typed email so later screens and the next OnShow see it.
            LoginController.LoginData.Email = EmailEntry;
        }

        #endregion

        #region Private Methods
        private async Task LoginActionAsync()
        {
            await Task.Delay(0);

            if (!IsBusy)
            {
                // Set before the first await and cleared in finally, so every return path below
                // releases it.
                IsBusy = true;
                try
                {
                    var email = EmailEntry?.Trim();
                    EmailEntry = email;

                    // A null email skips IsEmail and falls back to false, so an empty field gets
                    // the same format error.
                    if (!(email?.IsEmail() ?? false))
                    {
                        ErrorText = Translate.GetTranslation("login.invalid_email", "Incorrect email format");
                        return;
                    }
                    else
                    {
                        ErrorText = null;
                    }

                    // Any unsuccessful lookup response is shown as a no-network message, whatever
                    // its cause.
                    ResponseEnumeratorIdCheck result = await new RequestEnumeratorIdCheck(EmailEntry).DoRequestAsync(_restService, _networkSettings.ApiEndpoint, _authSettings.AppAuthToken);

                    if (!result.IsSuccess())
                    {
                        ErrorText = QuickTranslate.DialogNetworkErrorNoNetwork;
                        return;
                    }

                    // check enum defined first because if we try to do so without checking first and the value they returned is invalid, it will crash
                    if (!Enum.IsDefined(typeof(RequestEnumeratorIdCodes), result.Code))
                    {
                        Log.Critical($"Attempt to find enum in {nameof(RequestEnumeratorIdCodes)} but value {result.Code} is not valid.  Email address: {EmailEntry}");
                        ErrorText = Translate.GetTranslation("login.error_invalid_response", "Invalid Response");
                        return;
                    }

                    // Safe to cast because IsDefined has confirmed that the value is one of the
                    // enum's members.
                    var eidResult = (RequestEnumeratorIdCodes)result.Code;
                    switch (eidResult)
                    {
                        case RequestEnumeratorIdCodes.IdExists:
                            // Stored before navigating, because the following screens take the
                            // email from the shared login data.
                            LoginController.LoginData.Email = EmailEntry;

                            // When the server asks for a reset, a confirmation code is requested
                            // and the set-password page opens with its reset prompt.
                            if (result.NeedPWReset)
                            {
                                await LoadResetPasswordPageAsync(UserType.VendorAssigned, true, true);
                            }
                            else
                            {
                                // Vendor Assigned...
                                LoginController.LoginData.UserType = UserType.VendorAssigned;

                                // Otherwise the user goes on to the password screen.
                                var existingPage = _viewfactory.GetView<LoginExistingUserViewModel>();
                                PageController.LoadBody(existingPage);
                            }

                            break;

                        case RequestEnumeratorIdCodes.UserNeedsPermissions:
                            ErrorText = Translate.GetTranslation("login.error_user_needs_permissions", "Username does not have the correct permissions");
                            break;

                        // For an unconfirmed user, the email and type are saved now and a dialog
                        // offers to continue registration. Only the accept action navigates, and
                        // it opens the set-password page without requesting a new code.
                        case RequestEnumeratorIdCodes.UserNeedsConfirmation:
                            LoginController.LoginData.Email = EmailEntry;
                            LoginController.LoginData.UserType = UserType.VendorAssigned;
                            // The accept callback runs after this handler has returned and cleared
                            // IsBusy, so the busy guard does not cover it.
                            Alerts.ShowAcceptDenyInfoDialog(Page,
                              Translate.GetTranslation("login.error_user_id_exists", "User Exists"),
                              Translate.GetTranslation("login.error_has_registration_code", "If you have a registration code you can continue through the registration process."),
                              Translate.GetTranslation("login.register_now", "Register Now"),
                              QuickTranslate.DialogCancel,
                              async () => await LoadResetPasswordPageAsync(UserType.VendorAssigned, false, false));
                            break;

                        case RequestEnumeratorIdCodes.IdDoesNotExist:
                            ErrorText = Translate.GetTranslation("login.error_user_does_not_exist", "Username does not exist. Please contact your manager for support.");
                            break;

                        // Both codes share the blocked-account message.
                        case RequestEnumeratorIdCodes.UserBlacklisted:
                        case RequestEnumeratorIdCodes.MojoTraxVendorId:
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
        /// Runs the same email check and lookup as login, but maps the codes differently. An
        /// existing id gets an already-exists error, an unconfirmed user goes straight to the
        /// set-password page, and an unknown email is registered as a volunteer after a
        /// confirmation code is sent.
        /// </summary>
        private async Task RegisterActionAsync()
        {
            if (!IsBusy)
            {
                IsBusy = true;
                try
                {
                    var email = EmailEntry?.Trim();
                    EmailEntry = email;

                    if (!(email?.IsEmail() ?? false))
                    {
                        ErrorText = Translate.GetTranslation("login.invalid_email", "Incorrect email format");
                        return;
                    }

                    ResponseEnumeratorIdCheck result = null;
                    ErrorText = null;

                    result = await new RequestEnumeratorIdCheck(EmailEntry).DoRequestAsync(_restService, _networkSettings.ApiEndpoint, _authSettings.AppAuthToken);

                    if (!result.IsSuccess())
                    {
                        ErrorText = QuickTranslate.DialogNetworkErrorNoNetwork;
                        return;
                    }

                    // check enum defined first because if we try to do so without checking first and the value they returned is invalid, it will crash
                    if (!Enum.IsDefined(typeof(RequestEnumeratorIdCodes), result.Code))
                    {
                        Log.Critical($"Attempt to find enum in {nameof(RequestEnumeratorIdCodes)} but value {result.Code} is not valid.  Email address: {EmailEntry}");
                        ErrorText = Translate.GetTranslation("login.error_invalid_response", "Invalid Response");
                        return;
                    }

                    switch ((RequestEnumeratorIdCodes) result.Code)
                    {
                        // An existing id cannot register again, even when it only lacks
                        // permissions.
                        case RequestEnumeratorIdCodes.IdExists:
                        case RequestEnumeratorIdCodes.UserNeedsPermissions:

                            ErrorText = Translate.GetTranslation("login.error_user_id_exists", "User Id Exists");
                            break;

                        case RequestEnumeratorIdCodes.UserNeedsConfirmation:
                            // we do not need to reset the password. This is a brand new registration.

                            LoginController.LoginData.Email = EmailEntry;
                            LoginController.LoginData.UserType = UserType.VendorAssigned;
                            await LoadResetPasswordPageAsync(UserType.VendorAssigned, false, false);
                            break;

                        // A new email makes the user a Volunteer, and the code request inside
                        // LoadResetPasswordPageAsync must succeed before the creation page opens.
                        case RequestEnumeratorIdCodes.IdDoesNotExist:
                            LoginController.LoginData.Email = EmailEntry;
                            LoginController.LoginData.UserType = UserType.Volunteer;
                            await LoadResetPasswordPageAsync(UserType.Volunteer, true, false);
                            break;
                case RequestEnumeratorIdCodes.UserBlacklisted:
                case RequestEnumeratorIdCodes.MojoTraxVendorId:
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
        /// Sets the user type in the shared login data, optionally requests a confirmation code for
        /// the stored email, then opens the set-password page for that type. A failed code request
        /// sets ErrorText and returns without navigating. For example, (Volunteer, true, false)
        /// sends a code and then opens the page with default settings.
        /// </summary>
        private async Task LoadResetPasswordPageAsync(UserType userType, bool resetPassword, bool showResetPrompt)
        {
            LoginController.LoginData.UserType = userType;

            if (resetPassword)
            {
                var request = new RequestConfirmationCode();
                var resetEmail = new RequestConfirmationCode.RequestData { Email = LoginController.LoginData.Email };
                var resetEmailResponse = await request.DoRequestAsync(resetEmail, _restService, _networkSettings.ApiEndpoint, _authSettings.AppAuthToken);

                if (!resetEmailResponse.IsSuccess())
                {
                    ErrorText = QuickTranslate.CommonNetworkError;
                    return;
                }
            }

            // Switches on the value just written from userType, so the branch follows the
            // argument.
            switch (LoginController.LoginData.UserType)
            {
                case UserType.VendorAssigned:
                    // Only the VendorAssigned branch passes showResetPrompt on to the page's reset
                    // prompt flag.
                    var oldUserResetPasswordPage = _viewfactory.GetView<LoginSetPasswordViewModel>(vm => vm.ShowResetPwPrompt = showResetPrompt);
                    PageController.LoadBody(oldUserResetPasswordPage);
                    break;

                case UserType.Volunteer:
                    var createPage = _viewfactory.GetView<LoginSetPasswordViewModel>();
                    PageController.LoadBody(createPage);
                    break;

                // For Unknown or any other value, no page is loaded; the type is logged and shown
                // in an error dialog.
                case UserType.Unknown:
                default:
                    string msg = $"Unknown UserType {userType}";
                    Log.Error(msg);
                    Alerts.ShowNoActionErrorDialog(Page, QuickTranslate.DialogError, msg);
                    break;
            }
        }

        private async Task GeoPollStoreActionAsync()
        {
            // Opens the link held by the package info through the device service, with no busy
            // guard.
            var geopollLink = _catiPackageInfo.GeoPollLink;
            await _deviceService.LaunchUriAsync(geopollLink);
        }

        /// <summary>
        /// Replaces the body with the change-language page; both ChangeLanguageCommand and the
        /// footer button lead here.
        /// </summary>
        private void ChangeLanguageAction()
        {
            Xamarin.Forms.View changeLanguagePage = _viewfactory.GetView<LoginChangeLanguageViewModel>();
            PageController.LoadBody(changeLanguagePage);
        }

        #endregion
    }
}
