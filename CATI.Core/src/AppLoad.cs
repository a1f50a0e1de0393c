/*
 * Sets the app up in stages through the ILoadApp calls. RegisterLibraries fills the
 * inversion-of-control container with storage, network, device and app services and creates the
 * shared view factory. LoadPackages adds package libraries and package views, and LoadUi registers
 * each page controller and pairs views with their view models. The view factory field is assigned
 * only in RegisterLibraries, so that call has to come before LoadPackages and LoadUi, which
 * dereference it. LoadComplete then starts foreground checks and device events, and sends the
 * start-up action as an AppActionMessage, either directly or after a background lookup of
 * enumerator info.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using GarmeRia.Core;
using GarmeRia.Device.Services;
using GarmeRia.Device.Services.DeviceEvents;
using GarmeRia.InversionOfControl.Common;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Network.Common.Models;
using GarmeRia.Network.Common.Services;
using GarmeRia.Package.Authentication;
using CATI.Core.Messages;
using GarmeRia.UI.PagesWithSubviews.Services;
using GarmeRia.UI.PagesWithSubviews.Views;

namespace CATI.Core
{
    /// <summary>
    /// Implements the app's load sequence; the only state kept between the stage calls is the
    /// messaging service and the view factory.
    /// </summary>
    public class AppLoad : ILoadApp
    {
        /// <summary>
        /// Outlet for start-up decisions: LoadComplete and GetUserInfoAsync send every
        /// AppActionMessage through it.
        /// </summary>
        readonly IMessagingService _msgService;
        /// <summary>
        /// Null until RegisterLibraries assigns it; LoadPackages and LoadUi both register views on
        /// this same instance, so calling either before RegisterLibraries throws a
        /// NullReferenceException.
        /// </summary>
        IViewFactory _viewFactory;

        public AppLoad(IMessagingService msgService)
        {
            // Rejecting null here lets the later Send calls in LoadComplete and GetUserInfoAsync
            // use the field without checks.
            _msgService = msgService ?? throw new ArgumentNullException(nameof(msgService));
        }

        #region Load tier 1 - Libraries

        /// <summary>
        /// Tier one: registers core services by interface, by concrete type or as ready-made
        /// instances; the only UI work here is creating the view factory at the end.
        /// </summary>
        public void RegisterLibraries(IInversionOfControl ioc)
        {
            // One AppDatabase instance is built from the container and registered both under its
            // own type and as IKeyValueStorage, so both lookups return the same object; the same
            // instance is also handed to Authentication below.
            var appDatabase = new Storage.AppDatabase(ioc);
            ioc.RegisterObject(appDatabase);
            ioc.RegisterObject<GarmeRia.KeyValueStorage.Common.IKeyValueStorage>(appDatabase);

            // Network:
            ioc.RegisterInterface<IAuthenticationSettings, Settings.AuthenticationSettings>();
            // Like the database, one Authentication serves as itself and as the provider, so a
            // token set through one is seen through the other.
            var authentication = new Authentication(appDatabase);
            ioc.RegisterObject(authentication);
            ioc.RegisterObject<IAuthenticationProvider>(authentication);
            ioc.RegisterInterface<INetworkSettings, Settings.NetworkSettings>();
            // GrpcService is registered behind IGrpcService and again under its concrete type, so
            // callers can ask for either.
            ioc.RegisterInterface<IGrpcService, GarmeRia.Network.gRPC.Service.GrpcService>();
            ioc.RegisterType<GarmeRia.Network.gRPC.Service.GrpcService>();

            // Data Transfer/Cati network:
            ioc.RegisterInterface<GarmeRia.DataTransfer.Models.IGrpcMap, Services.CatiGrpcMap>();

            // Device:
            ioc.RegisterInterface<ILocationService, LocationService>();

            // The SQLite factory is likewise registered under its own type and as
            // IDatabaseRelationalFactory, both passing false like several other registrations in
            // this class.
            ioc.RegisterType<GarmeRia.Database.RelationalSqLite.DatabaseFactoryMobileSqLiteAsync>(false);
            ioc.RegisterInterface<GarmeRia.Database.Relational.IDatabaseRelationalFactory, GarmeRia.Database.RelationalSqLite.DatabaseFactoryMobileSqLiteAsync>(false);

            // These services are registered only by concrete type, so consumers have to request
            // the class itself rather than an interface.
            ioc.RegisterType<GarmeRia.Core.Services.LoggerMultiLog>();
            ioc.RegisterType<NetworkService>();
            ioc.RegisterType<MessagesTimerService>();
            ioc.RegisterType<Services.AppPeriodicCheckService>();

            // net http Service
            ioc.RegisterInterface<IHttpService, GarmeRia.Network.NetStandard.HttpServiceNetHttp>();
            // HTTP and REST access are both bound to the NetStandard implementations from the
            // network library.
            ioc.RegisterInterface<IRestService, GarmeRia.Network.NetStandard.RestServiceNetHttp>();

            // Package Mobile Survey:
            ioc.RegisterInterface<GarmeRia.Package.Survey.Services.IDomInterfaceInjector, Services.SurveyInterfaceInjector>();
            ioc.RegisterType<GarmeRia.Package.Survey.Services.SurveyEventLogger>();

            // Data Transfer has been moved to language package 
            ioc.RegisterType<Services.InterviewerAppService>();
            // EnumeratorService is reachable as itself and as IAppUserData; LoadComplete resolves
            // the concrete type to read EnumeratorInfo.
            ioc.RegisterType<Services.EnumeratorService>();
            ioc.RegisterType<Services.InterviewProcess>(false);
            ioc.RegisterInterface<IAppUserData, Services.EnumeratorService>();
            ioc.RegisterType<Info>();

            // Interviewer Profile Config Service i.e. Caller ID permissions
            ioc.RegisterType<Services.EnumeratorProfileConfigService>();

            // Reconnect Service
            ioc.RegisterType<Services.ReConnectService>();

            // Polls:
            ioc.RegisterType<Services.InterviewerPollManager>();
            
            // re-register for proper view controller
            ioc.RegisterType<Services.InterviewerAppService>();

            // data service
            ioc.RegisterType<Services.SampleService>();

            // survey quality check
            ioc.RegisterType<GarmeRia.Package.Survey.Services.SurveyQualityCheckService>();

            // Debugging Service
            ioc.RegisterType<Services.DebuggingService>();

            // Recovery Database and Service
            ioc.RegisterType<Storage.RecoveryDatabase>();
            // The recovery database and the recovery service are both registered by concrete type,
            // the database first.
            ioc.RegisterType<Services.RecoveryService>();

            // Built over the same container and stored both in the field and in the container;
            // LoadPackages and LoadUi rely on this assignment.
            _viewFactory = new ViewFactory(ioc);
            ioc.RegisterObject(_viewFactory);
        }
        #endregion

        #region Load tier 2 - packages
        /// <summary>
        /// Tier two: registers package libraries and their views, using the view factory created in
        /// RegisterLibraries.
        /// </summary>
        public void LoadPackages(IInversionOfControl ioc)
        {
            ioc.RegisterInterface<IAuthenticationMethod, GarmeRia.Package.AuthenticationEmail.AuthenticationMethodEmail>(false);

            // Translator (must be before ANY plugins that need language/localization):
            GarmeRia.Package.TranslatorFamilyLocalizations.GarmeRiaPackageTranslatorFamilyLocalizations.RegisterPackageLibraries(ioc);
            // The translator family package registers its own libraries first, then its translator
            // class is mapped to ITranslator.
            ioc.RegisterInterface<GarmeRia.Package.Translator.ITranslator, GarmeRia.Package.TranslatorFamilyLocalizations.Services.TranslatorFamilyLocalizations>();

            // Authentication:
            GarmeRia.Package.Authentication.GarmeRiaPackageAuthentication.RegisterPackageLibraries(ioc);
            ioc.RegisterInterface<IAuthenticationMethod, GarmeRia.Package.AuthenticationEmail.AuthenticationMethodEmail>(false);
            // The side-door email method is registered by concrete type only, next to the
            // IAuthenticationMethod mapping to the email method.
            ioc.RegisterType<GarmeRia.Package.AuthenticationEmail.AuthenticationMethodSideDoorEmail>(false);

            // Mobile Survey updating Database model
            GarmeRia.Package.Survey.UpdateDatabases.RegisterPackageLibraries(ioc);
            // Package views go onto the shared factory field; a null factory here would throw.
            GarmeRia.Package.Survey.UpdateDatabases.RegisterPackageViews(_viewFactory);
        }
        #endregion

        #region Load tier 3 (finally) - UI
        /// <summary>
        /// Tier three: each page gets its controller registered in the container and its views
        /// paired with view models in the factory; components and shared header and footer views go
        /// first.
        /// </summary>
        public void LoadUi(IInversionOfControl ioc)
        {
            // Register components:
            _viewFactory.RegisterComponent<UI.Components.ChangeLanguageButton, UI.Components.ChangeLanguageButtonModel>();

            // Shared views:
            _viewFactory.RegisterView<UI.Pages.Shared.HeaderView, UI.Pages.Shared.HeaderViewModel>();
            _viewFactory.RegisterView<UI.Pages.Shared.FooterView, UI.Pages.Shared.FooterViewModel>();
            _viewFactory.RegisterView<UI.Pages.Shared.FooterBackView, UI.Pages.Shared.FooterBackViewModel>();

            // Login Page:
            ioc.RegisterType<UI.Pages.Login.LoginPageController>(false);
            // Page controllers go into the container, passing false, while their views go into the
            // view factory; each page section below follows this pattern.
            _viewFactory.RegisterView<UI.Pages.Login.LoginHomeView, UI.Pages.Login.LoginHomeViewModel>();
            // The shared ChangeLanguageView is paired here with a login view model and again under
            // Settings with a settings view model.
            _viewFactory.RegisterView<UI.Pages.Shared.ChangeLanguageView, UI.Pages.Login.LoginChangeLanguageViewModel>();
            _viewFactory.RegisterView<UI.Pages.Login.LoginExistingUserView, UI.Pages.Login.LoginExistingUserViewModel>();
            _viewFactory.RegisterView<UI.Pages.Login.LoginSetPasswordView, UI.Pages.Login.LoginSetPasswordViewModel>();
            _viewFactory.RegisterView<UI.Pages.Login.OperatorNdaView, UI.Pages.Login.OperatorNdaViewModel>();
            _viewFactory.RegisterView<UI.Pages.Login.ProfileInfoGenericView, UI.Pages.Login.ProfileInfoGenericViewModel>();
            _viewFactory.RegisterView<UI.Pages.Login.ProfileInfoLanguagesView, UI.Pages.Login.ProfileInfoLanguagesViewModel>();
            _viewFactory.RegisterView<UI.Pages.Login.ProfileInfoHistoryView, UI.Pages.Login.ProfileInfoHistoryViewModel>();
            _viewFactory.RegisterView<UI.Pages.Shared.FooterLoginView, UI.Pages.Shared.FooterLoginViewModel>();

            // Tasks Page:
            ioc.RegisterType<UI.Pages.Tasks.TasksPageController>(false);
            _viewFactory.RegisterView<UI.Pages.Tasks.TasksHomeView, UI.Pages.Tasks.TasksHomeViewModel>();

            // Interview Page:
            ioc.RegisterType<UI.Pages.Interview.InterviewPageController>(false);
            _viewFactory.RegisterView<UI.Pages.Interview.InterviewHomeView, UI.Pages.Interview.InterviewHomeViewModel>();
            _viewFactory.RegisterView<UI.Pages.Interview.InterviewFinishedView, UI.Pages.Interview.InterviewFinishedViewModel>();
            _viewFactory.RegisterView<UI.Pages.Interview.InterviewActionDialog, UI.Pages.Interview.InterviewActionDialogModel>();
            _viewFactory.RegisterView<UI.Pages.Interview.InterviewCallBackIntroDialog, UI.Pages.Interview.InterviewCallBackIntroDialogModel>();
            _viewFactory.RegisterView<UI.Pages.Interview.InterviewCallBackScheduleDialog, UI.Pages.Interview.InterviewCallBackScheduleDialogModel>();
            _viewFactory.RegisterView<UI.Pages.Interview.InterviewCallBackConfirmDialog, UI.Pages.Interview.InterviewCallBackConfirmDialogModel>();
            _viewFactory.RegisterView<UI.Pages.Interview.InterviewLanguageProblemCallBackConfirmDialog, UI.Pages.Interview.InterviewLanguageProblemCallBackConfirmDialogModel>();
            _viewFactory.RegisterView<UI.Pages.Interview.InterviewNoContactDialog, UI.Pages.Interview.InterviewNoContactDialogModel>();
            _viewFactory.RegisterView<UI.Pages.Interview.InterviewPageLocvoxDialog, UI.Pages.Interview.InterviewPageLocvoxDialogModel>();
            _viewFactory.RegisterView<UI.Pages.Interview.InterviewChangeLanguageDialog, UI.Pages.Interview.InterviewChangeLanguageDialogModel>();
            _viewFactory.RegisterView<UI.Pages.Interview.InterviewLanguageProblemDialog, UI.Pages.Interview.InterviewLanguageProblemDialogModel>();
            _viewFactory.RegisterView<UI.Pages.Interview.InterviewNotesDialog, UI.Pages.Interview.InterviewNotesDialogModel>();
            // The case log comments dialog is registered among the Interview dialogs; the Case Log
            // section below adds only its home and details views.
            _viewFactory.RegisterView<UI.Pages.CaseLog.CaseLogCommentsDialog, UI.Pages.CaseLog.CaseLogCommentsDialogModel>();
            _viewFactory.RegisterView<UI.Pages.Interview.InterviewRedialDialog, UI.Pages.Interview.InterviewRedialDialogModel>();
            _viewFactory.RegisterView<UI.Pages.Interview.InterviewSendLogsDialog, UI.Pages.Interview.InterviewSendLogsDialogModel>();
            _viewFactory.RegisterView<UI.Pages.Interview.InterviewDynamicDispositionsDialog, UI.Pages.Interview.InterviewDynamicDispositionsDialogModel>();
            _viewFactory.RegisterView<UI.Pages.Interview.InterviewDebugDialog, UI.Pages.Interview.InterviewDebugDialogModel>();

            // Calls Page:
            ioc.RegisterType<UI.Pages.CallBack.CallsPageController>(false);
            // The Calls page groups call-back, reconnect and quality-check flows under a single
            // controller.
            _viewFactory.RegisterView<UI.Pages.CallBack.CallsManagerHomeView, UI.Pages.CallBack.CallsManagerHomeViewModel>();
            _viewFactory.RegisterView<UI.Pages.CallBack.CallBacksPollsView, UI.Pages.CallBack.CallBacksPollsViewModel>();
            _viewFactory.RegisterView<UI.Pages.CallBack.CallBacksInterviewsGroupedView, UI.Pages.CallBack.CallBacksInterviewsGroupedViewModel>();
            _viewFactory.RegisterView<UI.Pages.CallBack.CallBacksInterviewsFilteredView, UI.Pages.CallBack.CallBacksInterviewsFilteredViewModel>();
            _viewFactory.RegisterView<UI.Pages.CallBack.CallBackInterviewView, UI.Pages.CallBack.CallBackInterviewViewModel>();
            _viewFactory.RegisterView<UI.Pages.CallBack.CallBackInterviewIntroView, UI.Pages.CallBack.CallBackInterviewIntroViewModel>();
            _viewFactory.RegisterView<UI.Pages.CallBack.CallBackInterviewVerifyView, UI.Pages.CallBack.CallBackInterviewVerifyViewModel>();
            _viewFactory.RegisterView<UI.Pages.CallBack.ReconnectInterviewsListView, UI.Pages.CallBack.ReconnectInterviewsListViewModel>();
            _viewFactory.RegisterView<UI.Pages.CallBack.ReconnectInterviewView, UI.Pages.CallBack.ReconnectInterviewViewModel>();
            _viewFactory.RegisterView<UI.Pages.CallBack.QualityCheckPollsView, UI.Pages.CallBack.QualityCheckPollsViewModel>();
            _viewFactory.RegisterView<UI.Pages.CallBack.QualityCheckInterviewsPerformedView, UI.Pages.CallBack.QualityCheckInterviewsPerformedViewModel>();
            _viewFactory.RegisterView<UI.Pages.CallBack.QualityCheckInterviewView, UI.Pages.CallBack.QualityCheckInterviewViewModel>();
            _viewFactory.RegisterView<UI.Pages.CallBack.QualityCheckInterviewIntroView, UI.Pages.CallBack.QualityCheckInterviewIntroViewModel>();
            _viewFactory.RegisterView<UI.Pages.CallBack.QualityCheckInterviewReviewView, UI.Pages.CallBack.QualityCheckInterviewReviewViewModel>();
            _viewFactory.RegisterView<UI.Pages.CallBack.QualityCheckInterviewReviewEndView, UI.Pages.CallBack.QualityCheckInterviewReviewEndViewModel>();

            // Case Log
            ioc.RegisterType<UI.Pages.CaseLog.CaseLogPageController>(false);
            _viewFactory.RegisterView<UI.Pages.CaseLog.CaseLogHomeView, UI.Pages.CaseLog.CaseLogHomeViewModel>();
            _viewFactory.RegisterView<UI.Pages.CaseLog.CaseLogDetailsView, UI.Pages.CaseLog.CaseLogDetailsViewModel>();

            // Stats:
            ioc.RegisterType<UI.Pages.EnumeratorStats.StatsPageController>(false);
            // The Stats views are not registered: their view models were not shipped, and the Stats tab is hidden.

            // Billing:
            ioc.RegisterType<UI.Pages.Billing.BillingPageController>(false);
            // Billing pairs earnings and funds-transfer views with the verification, amount, tax
            // ID and cash-out confirmation dialogs.
            _viewFactory.RegisterView<UI.Pages.Billing.EarningsHomeView, UI.Pages.Billing.EarningsHomeViewModel>();
            _viewFactory.RegisterView<UI.Pages.Billing.EarningsTransactionView, UI.Pages.Billing.EarningsTransactionViewModel>();
            _viewFactory.RegisterView<UI.Pages.Billing.TransferFundsMethodSelectView, UI.Pages.Billing.TransferFundsMethodSelectViewModel>();
            _viewFactory.RegisterView<UI.Pages.Billing.TransferFundsMethodDetailsView, UI.Pages.Billing.TransferFundsMethodDetailsViewModel>();
            _viewFactory.RegisterView<UI.Pages.Billing.TransferFundsBankDetailsView, UI.Pages.Billing.TransferFundsBankDetailsViewModel>();
            _viewFactory.RegisterView<UI.Pages.Billing.DialogVerifyUser, UI.Pages.Billing.DialogVerifyUserModel>();
            _viewFactory.RegisterView<UI.Pages.Billing.DialogSelectAmount, UI.Pages.Billing.DialogSelectAmountModel>();
            _viewFactory.RegisterView<UI.Pages.Billing.DialogTaxId, UI.Pages.Billing.DialogTaxIdModel>();
            _viewFactory.RegisterView<UI.Pages.Billing.DialogConfirmCashOut, UI.Pages.Billing.DialogConfirmCashOutModel>();

            // Settings:
            ioc.RegisterType<UI.Pages.Settings.SettingsPageController>(false);
            // Besides user-facing settings, this page also holds the developer and
            // developer-recording views.
            _viewFactory.RegisterView<UI.Pages.Settings.SettingsHomeView, UI.Pages.Settings.SettingsHomeViewModel>();
            _viewFactory.RegisterView<UI.Pages.Settings.SettingsUserProfileView, UI.Pages.Settings.SettingsUserProfileViewModel>();
            _viewFactory.RegisterView<UI.Pages.Settings.SettingsAboutView, UI.Pages.Settings.SettingsAboutViewModel>();
            _viewFactory.RegisterView<UI.Pages.Settings.SettingsPermissionsView, UI.Pages.Settings.SettingsPermissionsViewModel>();
            _viewFactory.RegisterView<UI.Pages.Settings.SettingsContactHomeView, UI.Pages.Settings.SettingsContactHomeViewModel>();
            _viewFactory.RegisterView<UI.Pages.Settings.SettingsContactCallView, UI.Pages.Settings.SettingsContactCallViewModel>();
            _viewFactory.RegisterView<UI.Pages.Settings.SettingsContactEmailView, UI.Pages.Settings.SettingsContactEmailViewModel>();
            _viewFactory.RegisterView<UI.Pages.Shared.ChangeLanguageView, UI.Pages.Settings.SettingsChangeLanguageViewModel>();
            _viewFactory.RegisterView<UI.Pages.Settings.DeveloperView, UI.Pages.Settings.DeveloperViewModel>();
            _viewFactory.RegisterView<UI.Pages.Settings.DeveloperRecordingView, UI.Pages.Settings.DeveloperRecordingViewModel>();

            // Test:
            _viewFactory.RegisterView<UI.Pages.Shared.UiTestView, UI.Pages.Shared.UiTestViewModel>();
            // The test views are registered with no condition, alongside the production pages.
            _viewFactory.RegisterView<UI.Pages.Shared.DialogCatiMock, UI.Pages.Shared.DialogCatiMockModel>();
        }
        #endregion

        #region Load complete
        /// <summary>
        /// Final stage: resumes foreground checks, starts network-connectivity device events, then
        /// sends one start-up action or hands off to GetUserInfoAsync; failures to find the app or
        /// the device service are logged and the method carries on.
        /// </summary>
        public void LoadComplete(IInversionOfControl ioc)
        {
            // Register forgrund event/timer
            if ((Xamarin.Forms.Application.Current as CatiApp) != null)
            {
                // Runs only when the current Xamarin.Forms application is a CatiApp; the variables
                // are set before the periodic foreground checks resume.
                CatiApp catiApp = (Xamarin.Forms.Application.Current as CatiApp);
                catiApp.SetForegroundVaraiables();
                catiApp.ResumePeriodicForegroundChecks();
            }
            else
            {
                // Only logged; device events and the login decision below still run.
                GarmeRia.Core.Log.Error("Xamarin.Forms.Application.Current is not a CATI.Core.App type");
            }
            // Register device event listeners
            if (ioc.TryGet(typeof(IDeviceService)) is IDeviceService deviceService)
            {
                // Network connectivity is the only device event type started.
                deviceService.StartDeviceEvents(new[] { DeviceEventType.NetworkConnectivity });
            }
            else
            {
                // Without the device service no connectivity events are started, but the start-up
                // decision still runs.
                Log.Error("Unable to listen for device events because app was unable to get IDeviceService");
            }

            // Handled here instead of the login page due to Authentication having its own logic for
            // checking the session and logging out upon errors (i.e. unable to refresh token, etc.)
            // Goes to Login if no user; otherwise checks for and auto logins in

            // Authentication object might need to be obtained earlier; will be determined later
            Services.EnumeratorService enumeratorService = ioc.Get<Services.EnumeratorService>();
            // Decision order, first match wins: not logged in sends Enter; logged in with IsActive
            // false or IsBlacklisted true sends LogOut; anything else fetches user info. A null
            // EnumeratorInfo counts as active and not blacklisted, so it falls through to
            // GetUserInfoAsync, just as info with IsActive true and IsBlacklisted false does.
            if (!ioc.Get<Authentication>().IsLoggedIn)
                _msgService.Send(new AppActionMessage(AppAction.Enter));
            else if (!(enumeratorService.EnumeratorInfo?.IsActive ?? true))
            {
                // An inactive enumerator is logged out before any network call is made.
                _msgService.Send(new AppActionMessage(AppAction.LogOut));
            }
            else if (enumeratorService.EnumeratorInfo?.IsBlacklisted ?? false)
            {
                _msgService.Send(new AppActionMessage(AppAction.LogOut));
            }
            else
            {
                // Fire-and-forget: LoadComplete returns without waiting, the lookup runs on the
                // thread pool, and any exception it throws is not observed here.
                Task.Run(async () => await GetUserInfoAsync(ioc));
            }
        }

        /// <summary>
        /// Fetches enumerator info over the network and, on each path that completes, sends one
        /// AppActionMessage: Enter when the request fails or no profile update is needed,
        /// UpdateInfoFlow otherwise.
        /// </summary>
        async Task GetUserInfoAsync(IInversionOfControl ioc)
        {
            // Resolves InterviewerAppService from the container on each call and awaits its
            // network update of enumerator info.
            GarmeRia.Package.AuthenticationEmail.Network.ResponseGetEnumeratorInfo enumInfoResponse = await ioc.Get<Services.InterviewerAppService>().GetEnumeratorInfoNetworkUpdateAsync();

            // This top failure is basically saying we lack connectivity, but we already did the login process... so probably was successful (or is in offline mode).
            // Either way, we're way past the check-profile-info process and can just proceed.
            if (!enumInfoResponse.IsSuccess()) {
                _msgService.Send(new AppActionMessage(AppAction.Enter));
                return;
            }

            // The profile config process is derived from the successful response and decides,
            // through UpdateRequired, which flow follows.
            Models.ProfileConfigProcess profileConfigProcess = Models.EnumeratorConfigExtensions.CreateProfileConfigProcess(enumInfoResponse);

            if (Services.EnumeratorProfileConfigService.UpdateRequired(profileConfigProcess))
            {
                // The process travels in the message data under UPDATE_PROFILE_CONFIG_KEY, so the
                // receiver of UpdateInfoFlow can read it back by that key.
                Dictionary<string, object> data = new()
                {
                    { AppActionMessage.UPDATE_PROFILE_CONFIG_KEY, profileConfigProcess }
                };
                _msgService.Send(new AppActionMessage(AppAction.UpdateInfoFlow, data));
            }
            else
                _msgService.Send(new AppActionMessage(AppAction.Enter));
        }
        #endregion
    }
}
