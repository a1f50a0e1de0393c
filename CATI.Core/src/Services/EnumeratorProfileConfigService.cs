/*
 * Steps a user through profile setup after login. The caller first stores a ProfileConfigProcess,
 * whose boolean flags mark pending work: reset password, get profile info and sign NDA. On each
 * call, GetNextStep clears the first pending flag in that fixed order and returns the view for
 * that step. When no flag is left it returns null. HasNextStep and the static UpdateRequired
 * report whether any flag is still set, and EnterApplication posts an AppAction.Enter message
 * through the messaging service. SetProfileConfigProcess must be called before GetNextStep, which
 * reads ConfigProcess directly.
 */
using System;
using CATI.Core.Messages;
using CATI.Core.Models;
using CATI.Core.Network;
using CATI.Core.UI.Pages.Login;
using GarmeRia.Core;
using GarmeRia.Core.Extensions;
using GarmeRia.Device.Extensions;
using GarmeRia.Messaging.Common;
using GarmeRia.Messaging.Common.Model;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Network.Common;
using GarmeRia.Network.Common.Models;
using GarmeRia.Network.Common.Services;
using GarmeRia.Package.Authentication;
using GarmeRia.Package.AuthenticationEmail.Models;
using GarmeRia.Package.AuthenticationEmail.Network;
using GarmeRia.UI.PagesWithSubviews.Services;
using Xamarin.Forms;

namespace CATI.Core.Services
{
	public class EnumeratorProfileConfigService
	{
        private readonly IViewFactory _viewFactory;
        private readonly IMessagingService _messagingService;
        private readonly EnumeratorService _enumeratorService;
        private readonly IRestService _restService;
        private readonly INetworkSettings _networkSettings;
        private readonly IAuthenticationSettings _authSettings;

        /// <summary>
        /// True when any of the three flags is set. A null process gives false, because each
        /// null-conditional check yields null and null == true is false.
        /// </summary>
        public static bool UpdateRequired(ProfileConfigProcess pocess)
        {
            return pocess?.SignNda == true
                || pocess?.ResetPassword == true
                || pocess?.GetProfileInfo == true;
        }
        /// <summary>
        /// When no process is set, this logs a critical message and returns false instead of
        /// throwing.
        /// </summary>
        public bool HasNextStep
        {
            get
            {
                if (ConfigProcess == null)
                    Log.Critical($"There is no {nameof(ConfigProcess)} set, so {nameof(HasNextStep)} will return false");
                return UpdateRequired(ConfigProcess);
            }
        }

        public LoginPageController LoginPageController { get; private set; }
        public void SetLoginPageController(LoginPageController pageController)
        {
            LoginPageController = pageController;
        }

        /// <summary>
        /// This is the shared, mutable state of the flow, and GetNextStep changes its flags in
        /// place. The caller's object therefore also shows which steps have been handed out.
        /// </summary>
        public ProfileConfigProcess ConfigProcess { get; private set; }
        public void SetProfileConfigProcess(ProfileConfigProcess config)
        {
            ConfigProcess = config;
        }

        public EnumeratorProfileConfigService(IViewFactory viewFactory, IMessagingService messagingService,
            EnumeratorService enumeratorService, IRestService restService, INetworkSettings networkSettings,
            IAuthenticationSettings authSettings)
		{
            _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
            _messagingService = messagingService ?? throw new ArgumentNullException(nameof(messagingService));
            _enumeratorService = enumeratorService ?? throw new ArgumentNullException(nameof(enumeratorService));
            _restService = restService ?? throw new ArgumentNullException(nameof(restService));
            _networkSettings = networkSettings ?? throw new ArgumentNullException(nameof(networkSettings));
            _authSettings = authSettings ?? throw new ArgumentNullException(nameof(authSettings));
        }

        /// <summary>
        /// Method to get the next step based on the state of the <see cref="ConfigProcess"/> variable.
        /// </summary>
        /// <returns>A view for the next stop, or null if there is no next step</returns>
        public View GetNextStep()
        {
            // Each branch clears its flag before it returns, so repeated calls walk the steps. For
            // example, with all three flags set, four calls return the set-password view, the
            // profile info view, the NDA view and then null.
            if (ConfigProcess.ResetPassword)
            {
                // resend email
                ConfigProcess.ResetPassword = false;
                // The flag is already cleared here, so a missing email sends the user to the login
                // home view once. A later call moves on to the remaining steps.
                if (string.IsNullOrEmpty(_enumeratorService.EnumeratorInfo.Email))
                {
                    // Should not be able to reach this point
                    Log.Critical($"{nameof(ConfigProcess.ResetPassword)} is true but {nameof(_enumeratorService.EnumeratorInfo.Email)} is null or empty");
                    return _viewFactory.GetView<LoginHomeViewModel>();
                }
                // The email is copied into a local before the background lambda runs, so the
                // request uses the value read at this moment.
                string email = _enumeratorService.EnumeratorInfo.Email;
                // The confirmation code request runs off the UI thread and is not awaited. The
                // set-password view is returned at once, and the request's result is not checked
                // here.
                ThreadHelper.RunOffUiThread(async () =>
                {
                    RequestConfirmationCode request = new RequestConfirmationCode();
                    await request.DoRequestAsync(
                        new RequestConfirmationCode.RequestData { Email = email },
                        _restService, _networkSettings.ApiEndpoint, _networkSettings.AuthProvider
                    );
                });

                return _viewFactory.GetView<LoginSetPasswordViewModel>();
            }
            if (ConfigProcess.GetProfileInfo)
            {
                ConfigProcess.GetProfileInfo = false;
                // The profile info view is built with DoLocationCheck set to true through the
                // factory's initializer callback.
                return _viewFactory.GetView<ProfileInfoGenericViewModel>(x => x.DoLocationCheck = true);
            }
            if (ConfigProcess.SignNda)
            {
                ConfigProcess.SignNda = false;
                return _viewFactory.GetView<OperatorNdaViewModel>();
            }
            // No more steps
            return null;
        }

        public void EnterApplication()
        {
            _messagingService.Send(new AppActionMessage(AppAction.Enter));
        }
    }
}
