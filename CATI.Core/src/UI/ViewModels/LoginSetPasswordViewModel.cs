/*
 * Drives the login step where a user types the confirmation code sent by email and a new password
 * twice, then exchanges them for a session. Entry values are loaded from the login controller's
 * shared LoginData on show and written back on hide, so they survive moving between login bodies.
 * Continue first validates the form locally, then sends an update-password request and stores the
 * returned token and user id. It then builds or fetches the profile config and passes control to
 * the profile config service. Resend asks for confirmation before requesting a new code, and both
 * actions do nothing while IsBusy is set.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using CATI.Core.Extensions;
using CATI.Core.Models;
using CATI.Core.Services;
using CATI.Core.UI.Dialog;
using CATI.Core.UI.Pages;
using CATI.Core.UI.View;
using GarmeRia.Device.Services;
using GarmeRia.Messaging.Common.Services;
using CATI.Core.UI.Components;
using GarmeRia.Package.Authentication;
using GarmeRia.Package.AuthenticationEmail;
using GarmeRia.Package.AuthenticationEmail.Models;
using GarmeRia.Package.AuthenticationEmail.Network;
using GarmeRia.Network.Common.Models;
using GarmeRia.Network.Common.Services;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Translator;
using GarmeRia.UI.PagesWithSubviews.Pages;
using Xamarin.Forms;
using GarmeRia.UI.PagesWithSubviews.Controllers;
using GarmeRia.Core;
using System.Threading.Tasks;
using GarmeRia.UI.PagesWithSubviews.Services;

namespace CATI.Core.UI.ViewModels
{
	/// <summary>
	/// Body view model hosted inside the login page; every lifecycle method and action reaches
	/// shared login state through LoginController.
	/// </summary>
	public class LoginSetPasswordViewModel : CatiBodyViewModelBase
	{

		//
		// Properties / Members...
		//

		private string _titleText;

		/// <summary>
		/// Backing fields for the three entries and their error texts; setters go through
		/// SetProperty so bindings hear only real changes.
		/// </summary>
		private string _confirmationCodeEntry;
		private string _confirmationErrorText;
		private string _continueErrorText;

		private string _newPasswordFirst;
		private string _newPasswordFirstErrorText;

		private string _newPasswordSecond;
		private string _newPasswordSecondErrorText;

		private readonly IViewFactory _viewFactory;
		private readonly EnumeratorService _enumeratorService;
		private readonly Authentication _auth;
		private readonly IRestService _restService;
		private readonly IAuthenticationSettings _authSettings;
		private readonly INetworkSettings _networkSettings;
		private readonly InterviewerAppService _catiService;

		/// <summary>
		/// Resolves to null when Page is unset or its binding context is not a LoginPageController.
		/// </summary>
		private LoginPageController LoginController => (Page?.BindingContext as LoginPageController);

		/// <summary>
		/// Set before this body is shown; OnShow displays the reset-password notice once and clears
		/// the flag so later shows do not repeat it.
		/// </summary>
		public bool ShowResetPwPrompt { get; set; } = false;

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
                // The length and IsFormFilledOut values are computed from this field, so their
                // watchers are notified only when SetProperty reports an actual change.
                if (SetProperty(ref _confirmationCodeEntry, value))
				{
					NotifyWatchers(nameof(ConfirmationCodeLength));
					NotifyWatchers(nameof(IsFormFilledOut));
				}
			}
		}

		/// <summary>
		/// A null entry counts as length 0, for example before OnShow copies values in from
		/// LoginData.
		/// </summary>
		public int ConfirmationCodeLength => (ConfirmationCodeEntry?.Length ?? 0);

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
				if (SetProperty(ref _newPasswordFirst, value))
				{
					NotifyWatchers(nameof(NewPasswordFirstLength));
					NotifyWatchers(nameof(IsFormFilledOut));
				}
			}
		}

		public int NewPasswordFirstLength => (NewPasswordFirst?.Length ?? 0);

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
				if (SetProperty(ref _newPasswordSecond, value))
				{
					NotifyWatchers(nameof(NewPasswordSecondLength));
					NotifyWatchers(nameof(IsFormFilledOut));
				}
			}
		}

		public int NewPasswordSecondLength => (NewPasswordSecond?.Length ?? 0);

		public string NewPasswordSecondErrorText
		{
			get => _newPasswordSecondErrorText;
			set => SetProperty(ref _newPasswordSecondErrorText, value);
		}


		/// <summary>
		/// True only when all three entries are non-empty; format and matching are checked
		/// separately by ValidateForm when Continue runs.
		/// </summary>
		public bool IsFormFilledOut
		{
			get => (ConfirmationCodeLength > 0 && NewPasswordFirstLength > 0 && NewPasswordSecondLength > 0);
		}

		//
		// Commands...
		//
		public ICommand ContinueCommand { get; }
		public ICommand ResendCommand { get; }



		//
		// Constructors...
		//

		public LoginSetPasswordViewModel(IViewFactory viewFactory, IMessagingService msgService, EnumeratorService enumeratorService, SurveySyncController surveySyncController, Authentication auth, IRestService restService, IAuthenticationSettings authSettings, INetworkSettings networkSettings, NetworkService networkService, InterviewerAppService catiService) :
			base(msgService, enumeratorService, networkService, surveySyncController)
		{
			_viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
			_enumeratorService = enumeratorService ?? throw new ArgumentNullException(nameof(enumeratorService));
			_auth = auth ?? throw new System.ArgumentNullException(nameof(auth));
			_restService = restService ?? throw new System.ArgumentNullException(nameof(restService));
			_authSettings = authSettings ?? throw new System.ArgumentNullException(nameof(authSettings));
			_networkSettings = networkSettings ?? throw new ArgumentNullException(nameof(networkSettings));
			_catiService = catiService ?? throw new System.ArgumentNullException(nameof(catiService));

			// The command starts the async action without awaiting it, so the IsBusy check inside
			// ContinueActionAsync is what blocks overlapping runs.
			ContinueCommand = new Command(async () => await ContinueActionAsync());
			ResendCommand = new Command(() => ResendAction());
		}

		public override void OnLoad(PageBase page)
		{
			base.OnLoad(page);

			// Operators and survey coordinators are creating a password; every other user type
			// gets the temporary-password title.
			if (LoginController.LoginData.UserType == CATI.Core.Models.UserType.Operator || LoginController.LoginData.UserType == CATI.Core.Models.UserType.SurveyCoordinator)
			{
				TitleText = Translate.GetTranslation("login.create_password", "Create Your Password");
			}
			else
			{
				TitleText = Translate.GetTranslation("login.enter_temp_password", "Enter Temporary Password");
			}
		}

		public override void OnShow()
		{
			base.OnShow();

			LoginController.IsBackAvailable = true;
			LoginController.FooterViewModel.CustomView = null;

			// Restores values saved by OnHide or ContinueActionAsync; each setter raises its
			// length and IsFormFilledOut notifications.
			ConfirmationCodeEntry = LoginController.LoginData.UserConfirmationCode;
			NewPasswordFirst = LoginController.LoginData.UserNewPassword;
			NewPasswordSecond = LoginController.LoginData.UserNewPasswordReenter;

			if (ShowResetPwPrompt)
			{
				// Cleared before the dialog is shown, so the prompt appears on one show only.
				ShowResetPwPrompt = false;
				Alerts.ShowConfirmInfoDialog(
					Page,
					Translate.GetTranslation("login.reset_password", "Reset Password"),
					Translate.GetTranslation("login.reset_password_reason_html", "QuaviVio has updated its password requirements for security reasons.<br /><br />You will be requested to set a new password."),
					QuickTranslate.DialogOk
				);
			}
		}

		/// <summary>
		/// Returning true always consumes the back press; while a request is running it is
		/// swallowed without navigating.
		/// </summary>
		public override bool OnBackButton()
		{
			if (!IsBusy)
			{
				Xamarin.Forms.View view = _viewFactory.GetView<LoginHomeViewModel>();
				PageController.LoadBody(view);
			}

			return true;
		}

		public override void OnHide()
		{
			base.OnHide();

			// Saves the entries so returning to this body, via OnShow, puts the same text back.
			LoginController.LoginData.UserConfirmationCode = ConfirmationCodeEntry;
			LoginController.LoginData.UserNewPassword = NewPasswordFirst;
			LoginController.LoginData.UserNewPasswordReenter = NewPasswordSecond;
		}


		//
		// Actions...
		//
		private async Task ContinueActionAsync()
		{
			// Calling Task.Delay will allow the button to show its click animation before continuing the async operation.
			await Task.Delay(0);

			// A second tap while a request is in flight falls through and does nothing.
			if (!IsBusy)
			{
				IsBusy = true;
				try
				{
					if (ValidateForm())
					{
						// Only these two user types have an update-password flow here; any other
						// type is logged and shown a generic error.
						if (LoginController.LoginData.UserType == CATI.Core.Models.UserType.Operator || LoginController.LoginData.UserType == CATI.Core.Models.UserType.SurveyCoordinator)
						{
							// Stored before the request so the values persist whatever the server
							// answers.
							LoginController.LoginData.UserConfirmationCode = ConfirmationCodeEntry;
							LoginController.LoginData.UserNewPassword = NewPasswordFirst;
							LoginController.LoginData.UserNewPasswordReenter = NewPasswordSecond;

							RequestUpdatePassword request = new RequestUpdatePassword();
							RequestUpdatePassword.RequestData payload = new RequestUpdatePassword.RequestData()
							{
								Email = LoginController.LoginData.Email,
								ConfirmationCode = ConfirmationCodeEntry,
								Password = NewPasswordFirst
							};
							// The new password is sent once; the re-entered copy was only used for
							// the local match check.
							ResponseUpdatePassword response = await request.DoRequestAsync(payload, _restService, _networkSettings.ApiEndpoint, _authSettings.AppAuthToken);

							// A 400 is split on the exact server message text; only "Invalid
							// ConfirmationCode" gets the specific wording.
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
							else if (!response.IsSuccess())
							{
								// Any other non-success response shows the common network error
								// instead.
								ContinueErrorText = QuickTranslate.CommonNetworkError;
							}
							else
							{
								// The server token is converted to client form before it is stored
								// in authentication.
								string token = AuthenticationMethodEmail.ConvertServerTokenToClientToken(response.SessionToken);
								_auth.SetToken(token);

								string userId = response.UserId;
								// An empty user id clears any stored id rather than keeping one
								// from an earlier session.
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

								// No user id means a new operator, so a blank enumerator is used
								// and setup only asks for profile info.
								if (string.IsNullOrEmpty(userId))
								{
									// New Operator... No known info.
									enumerator = new EnumeratorInfo();
									config = new ProfileConfigProcess()
									{
										ResetPassword = false,
										GetProfileInfo = true,
										SignNda = false
									};
								}
								else
								{
									// A known user has enumerator info and profile config fetched
									// from the server instead of built locally.
									var enumeratorInfoResponse = await _catiService.GetEnumeratorInfoNetworkUpdateAsync();

									// On failure enumerator and config stay null, so the check
									// below skips navigation and the user stays here with the
									// error shown.
									if (!enumeratorInfoResponse.IsSuccess())
									{
										ContinueErrorText = QuickTranslate.CommonNetworkError;
									}
									else
									{
										enumerator = enumeratorInfoResponse.CreateEnumeratorInfo();
										config = enumeratorInfoResponse.CreateProfileConfigProcess();
									}
								}

								if ((enumerator != null) && (config != null))
								{
									// If any setup step is required, the config is handed to the
									// profile config service and its first step view is loaded
									// into the body.
									if (EnumeratorProfileConfigService.UpdateRequired(config))
									{
										// Put user into login profile stage...
										LoginController.ProfileConfigService.SetProfileConfigProcess(config);
										Xamarin.Forms.View view = LoginController.ProfileConfigService.GetNextStep();
										PageController.LoadBody(view);
									}
									else
									{
										// No login setup needed, go directly to main page (SyncPage).
										LoginController.ProfileConfigService.EnterApplication();
									}
								}
							}
						}
						else
						{
							Log.Error($"UserType {LoginController.LoginData.UserType} not accounted for in this flow.");
							Alerts.ShowUnexpectedError(Page);
						}
					}
				}
				finally
				{
					// Reset in finally so an exception from the request or navigation does not
					// leave the form locked.
					IsBusy = false;
				}
                
			}
		}


		/// <summary>
		/// Every check runs even after one fails, so all three error texts are refreshed together.
		/// For example, an empty code with mismatched passwords sets both the confirmation and
		/// mismatch errors and returns false.
		/// </summary>
		private bool ValidateForm()
		{
			bool validated = true;

			if (!(ConfirmationCodeEntry?.Length > 0))
			{
				ConfirmationErrorText = Translate.GetTranslation("login.error_confirm_code_wrong", "Confirmation code provided is not valid. Please provide the code sent to your email and try again.");
				validated = false;
			}
			else
			{
				ConfirmationErrorText = null;
			}

			// A null password counts as invalid, the same as one that fails IsPasswordValid.
			if (!(NewPasswordFirst?.IsPasswordValid() ?? false))
			{
				NewPasswordFirstErrorText = Translate.GetTranslation("login.error_password_format", "Password must be at least 8 characters long and contain 1 special character (e.g. !#@&).");
				validated = false;
			}
			else
			{
				NewPasswordFirstErrorText = null;
			}

			// string.Equals is an ordinal, case-sensitive comparison; a null second entry never
			// matches.
			if (NewPasswordFirst?.Length > 0)
			{
				if (!NewPasswordFirst.Equals(NewPasswordSecond))
				{
					NewPasswordSecondErrorText = Translate.GetTranslation("login.error_passwordmismatch", "Passwords are not matching.");
					validated = false;
				}
				else
				{
					NewPasswordSecondErrorText = null;
				}
			}
			else
			{
				// With no first password, the mismatch error is cleared because the format error
				// already covers it, but validation still fails.
				NewPasswordSecondErrorText = null;
				validated = false;
			}

			return validated;
		}


		/// <summary>
		/// The #MINUTES# placeholder in the message is replaced with 10; the callback passed last
		/// performs the resend request.
		/// </summary>
		private void ResendAction()
		{
			Alerts.ShowAcceptDenyWarnDialog(
				Page,
				Translate.GetTranslation("dialog.confirm_resend_title", "Confirm resend"),
				Translate.GetTranslation("login.confirmcoderesend_message", "It could take up to #MINUTES# minutes to receive the code. Do you want to wait a little longer before retrying?",
					new Dictionary<string, string>() { { "MINUTES", "10" } }),
				Translate.GetTranslation("dialog.resend", "Resend"),
				Translate.GetTranslation("dialog.wait", "Wait"),
				async () => await ResendConfirmationCodeAsync()
			);
		}

		private async Task ResendConfirmationCodeAsync()
		{
			// Does nothing if another request is running, with no message to the user.
			if (!IsBusy)
			{
				IsBusy = true;
				try
				{
					RequestConfirmationCode request = new RequestConfirmationCode();
					RequestConfirmationCode.RequestData payload = new RequestConfirmationCode.RequestData()
					{
						Email = LoginController.LoginData.Email
					};
					ResponseGeneric response = await request.DoRequestAsync(payload, _restService, _networkSettings.ApiEndpoint, _authSettings.AppAuthToken);

					// Only failure shows a dialog; a successful resend gives no confirmation.
					if (!response.IsSuccess())
					{
						Alerts.ShowConfirmInfoDialog(Page, QuickTranslate.DialogError, QuickTranslate.DialogNetworkErrorGeneric, QuickTranslate.DialogOk);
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
