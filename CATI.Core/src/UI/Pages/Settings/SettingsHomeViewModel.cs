/*
 * Drives the settings home screen. Most of its commands ask the view factory for a settings
 * sub-view and pass it to PageController.LoadBody, so navigation works by swapping the body of the
 * hosting page. OnAppearing sets IsFull and IsLimited from whether the hosting controller is a
 * LoginPageController, and it also refreshes AppReleaseDate. The contact command reads IsFull, so
 * it depends on OnAppearing having run first. That command weighs login state, a poll query and
 * the enumerator's email to pick between two views. The privacy and log-out commands leave the
 * body alone: one opens a URI and the other shows a dialog.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using CATI.Core.Services;
using CATI.Core.UI.Components;
using CATI.Core.UI.Pages.Shared;
using CATI.Core.UI.Pages.Login;
using GarmeRia.AudioRecording.Services;
using GarmeRia.Core;
using GarmeRia.Device.Services;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Package.Authentication;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Translator;
using GarmeRia.UI.PagesWithSubviews.Pages;
using GarmeRia.UI.PagesWithSubviews.Services;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.Settings
{
    public class SettingsHomeViewModel : CatiBodyViewModelBase
    {
        private readonly IViewFactory _viewFactory;
        private readonly IMessagingService _messagingService;
        private readonly IDeviceService _deviceService;
        private readonly IAccessibilityServicePermissions _audioRecordingPermissions;
        private readonly Authentication _auth;
        private readonly InterviewerPackageInfoBase _catiPackageInfo;
        private readonly InterviewerPollManager _interviewerPollManager;
        private readonly EnumeratorService _enumeratorService;
        private readonly SurveyCacher _surveyCacher;

        public ICommand UserCommand { get; }
        public ICommand AboutCommand { get; }
        public ICommand PrivacyCommand { get; }
        public ICommand PermissionsCommand { get; }
        public ICommand ChangeLanguageCommand { get; }
        public ICommand ContactCommand { get; }
        public ICommand LogOutCommand { get; }
        public ICommand DevCommand { get; }

        /// <summary>
        /// Set only in OnAppearing, always to the opposite of IsLimited; both read false until the
        /// page first appears.
        /// </summary>
        private bool _isFull;
        public bool IsFull
        {
            get => _isFull;
            private set => SetProperty(ref _isFull, value);
        }

        private bool _isLimited;
        public bool IsLimited
        {
            get => _isLimited;
            private set => SetProperty(ref _isLimited, value);
        }

        /// <summary>
        /// Bound for display and refreshed on every OnAppearing rather than set once in the
        /// constructor.
        /// </summary>
        private DateTime _appReleaseDate;

        public DateTime AppReleaseDate
        {
            get => _appReleaseDate;
            set => SetProperty(ref _appReleaseDate, value);
        }

        public SettingsHomeViewModel(
            Info info,
            IViewFactory viewFactory,
            IMessagingService msgService,
            IDeviceService deviceService,
            IAccessibilityServicePermissions audioRecordingPermissions,
            Authentication auth,
            InterviewerPackageInfoBase catiPackageInfo,
            InterviewerPollManager interviewerPollManager,
            EnumeratorService enumeratorService, 
            NetworkService networkService,
            SurveySyncController surveySyncController,
            SurveyCacher surveyCacher)
            : base(info, msgService, enumeratorService, networkService, surveySyncController)
        {
            // Every dependency except auth is required, and a null one throws
            // ArgumentNullException at construction; auth is stored as given and is only
            // dereferenced later, in ContactActionAsync.
            _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
            _messagingService = msgService ?? throw new ArgumentNullException(nameof(msgService));
            _deviceService = deviceService ?? throw new ArgumentNullException(nameof(deviceService));
            _audioRecordingPermissions = audioRecordingPermissions ??
                                         throw new ArgumentNullException(nameof(audioRecordingPermissions));
            _auth = auth;
            _catiPackageInfo = catiPackageInfo ?? throw new ArgumentNullException(nameof(catiPackageInfo));
            _interviewerPollManager = interviewerPollManager ??
                                      throw new ArgumentNullException(nameof(interviewerPollManager));
            _enumeratorService = enumeratorService ?? throw new ArgumentNullException(nameof(enumeratorService));
            _surveyCacher = surveyCacher ?? throw new ArgumentNullException(nameof(surveyCacher));
            // The async lambdas make each command fire-and-forget: Execute returns at the first
            // await, so overlapping taps are only stopped where an action checks IsBusy itself, as
            // ContactActionAsync does.
            UserCommand = new Command(() => UserAction());
            AboutCommand = new Command(() => AboutAction());
            PrivacyCommand = new Command(async () => await PrivacyActionAsync());
            PermissionsCommand = new Command(async () => await PermissionsActionAsync());
            ChangeLanguageCommand = new Command(() => ChangeLanguageAction());
            ContactCommand = new Command(async () => await ContactActionAsync());
            LogOutCommand = new Command(async () => await LogOutActionAsync());
            DevCommand = new Command(() => DevAction());
        }

        public override void OnAppearing()
        {
            base.OnAppearing();

            // Example: when the page is opened from the login flow, the controller is a
            // LoginPageController. That gives IsLimited true and IsFull false, which later keeps
            // ContactActionAsync off the contact home view even for a logged-in user with polls.
            var hasLimitedSettings = PageController is LoginPageController;
            IsLimited = hasLimitedSettings;
            IsFull = !hasLimitedSettings;
            // Falls back to today's date when the config has no release date.
            AppReleaseDate = CatiApp.Config.ReleaseDate ?? DateTime.Today;
        }

        public override bool OnBackButton()
        {
            return base.OnBackButton();
        }

        private void UserAction()
        {
            var view = _viewFactory.GetView<SettingsUserProfileViewModel>();
            PageController.LoadBody(view);
        }

        private void AboutAction()
        {
            var view = _viewFactory.GetView<SettingsAboutViewModel>();
            PageController.LoadBody(view);
        }

        private async Task PrivacyActionAsync()
        {
            string uri = AppConsts.GetPrivacyUrl(false);
            bool success = await _deviceService.LaunchUriAsync(uri);
            // A false result from the device service leads to a warning dialog with an OK button
            // that shows the URI, plus an error log entry; the caller sees no exception.
            if (!success)
            {
                // The URI is passed under the key URI, matching the #URI# token in the fallback
                // text.
                Dictionary<string, string> parameters = new ()
                {
                    {"URI", uri}
                };
                Alerts.ShowConfirmWarnDialog(Page, string.Empty,
                    Translate.GetTranslation("settings.error_privacy_policy", "Please navigate to #URI# to see our privacy policy.", parameters),
                    QuickTranslate.DialogOk);

                Log.Error($"Unable to launch Privacy uri {uri}");
            }
        }

        private async Task PermissionsActionAsync()
        {
            await Task.Delay(0);
            var view = _viewFactory.GetView<SettingsPermissionsViewModel>();
            PageController.LoadBody(view);
        }

        private void ChangeLanguageAction()
        {
            var view = _viewFactory.GetView<SettingsChangeLanguageViewModel>();
            PageController.LoadBody(view);
        }

        private async Task ContactActionAsync()
        {
            // Guards against a second tap while the poll query is awaited. The finally block
            // clears IsBusy on every exit, including the early return after loading the contact
            // home view and any exception.
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;

            try
            {
                // Stays false when the user is not logged in, so no poll query is made for a
                // signed-out user.
                var hasProjects = false;
                if (_auth.IsLoggedIn)
                {
                    var hasActiveOrPastPollsAsync = await _interviewerPollManager.HasActiveOrPastPollsAsync();
                    hasProjects = hasActiveOrPastPollsAsync;
                }
                // Example: IsFull true, logged in and polls found gives the contact home view. If
                // any of the three is missing, control falls through to the email view, with
                // HasProjects carrying the poll result.
                if (IsFull && hasProjects)
                {
                    var view = _viewFactory.GetView<SettingsContactHomeViewModel>();
                    PageController.LoadBody(view);
                    return;
                }

                // Email is null when EnumeratorInfo is null, and HasSetEmail is false for both
                // null and empty strings.
                var email = _enumeratorService.EnumeratorInfo?.Email;
                var hasSetEmail = !string.IsNullOrEmpty(email);
                // The initializer callback copies the locals onto the new view model before the
                // view is loaded into the body.
                var emailView = _viewFactory.GetView<SettingsContactEmailViewModel>(vm =>
                {
                    vm.Email = email;
                    vm.HasSetEmail = hasSetEmail;
                    vm.HasProjects = hasProjects;
                });
                PageController.LoadBody(emailView);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task LogOutActionAsync()
        {
            // The dialog comes from CreateLogoutDialogAsync and is shown on Page rather than
            // loaded as a body view.
            var dialog = await CreateLogoutDialogAsync();
            Page.ShowCustomAlert(dialog);
        }

        private void DevAction()
        {
            var view = _viewFactory.GetView<DeveloperViewModel>();
            PageController.LoadBody(view);
        }

    }
}
