/*
 * Settings home page: each command loads a settings sub-page into the current page controller
 * through the view factory, opens the privacy policy URL, or shows the logout dialog. OnAppearing
 * marks the page limited when it is hosted by the login page controller and full otherwise. The
 * contact entry chooses between the contact hub and the email form from the login state, that
 * mode, and whether any polls exist.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using CATI.Core.Services;
using CATI.Core.UI.Components;
using CATI.Core.UI.Dialog;
using CATI.Core.UI.Pages;
using GarmeRia.AudioRecording.Services;
using GarmeRia.Core;
using GarmeRia.Device.Services;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Network.Common.Models;
using GarmeRia.Package.Authentication;
using GarmeRia.Package.Authentication.Network;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Translator;
using GarmeRia.UI.Common.Extensions;
using GarmeRia.UI.PagesWithSubviews.Pages;
using GarmeRia.UI.PagesWithSubviews.Services;
using Xamarin.Forms;

namespace CATI.Core.UI.ViewModels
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
        private bool _isFull;
        private bool _isLimited;
        private DateTime _appReleaseDate;

        public ICommand UserCommand { get; }
        public ICommand AboutCommand { get; }
        public ICommand PrivacyCommand { get; }
        public ICommand PermissionsCommand { get; }
        public ICommand ChangeLanguageCommand { get; }
        public ICommand ContactCommand { get; }
        public ICommand LogOutCommand { get; }
        public ICommand DevCommand { get; }

        /// <summary>
        /// IsFull and IsLimited are always opposite values, set together in OnAppearing.
        /// </summary>
        public bool IsFull { get { return _isFull; } private set { SetProperty(ref _isFull, value); } }

        public bool IsLimited { get { return _isLimited; } private set { SetProperty(ref _isLimited, value); } }

        public DateTime AppReleaseDate
        {
            get { return _appReleaseDate; }
            set { SetProperty(ref _appReleaseDate, value); }
        }

        public SettingsHomeViewModel(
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
            : base(msgService, enumeratorService, networkService, surveySyncController)
        {
            _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
            _messagingService = msgService ?? throw new ArgumentNullException(nameof(msgService));
            _deviceService = deviceService ?? throw new ArgumentNullException(nameof(deviceService));
            _audioRecordingPermissions = audioRecordingPermissions ?? throw new ArgumentNullException(nameof(audioRecordingPermissions));
            _auth = auth;
            _catiPackageInfo = catiPackageInfo ?? throw new ArgumentNullException(nameof(catiPackageInfo));
            _interviewerPollManager = interviewerPollManager ?? throw new ArgumentNullException(nameof(interviewerPollManager));
            _enumeratorService = enumeratorService ?? throw new ArgumentNullException(nameof(enumeratorService));
            _surveyCacher = surveyCacher ?? throw new ArgumentNullException(nameof(surveyCacher));
            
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

            bool isLimited = PageController is LoginPageController;
            IsLimited = isLimited;
            IsFull = !isLimited;
            // Falls back to today's date when the configuration has no release date.
            AppReleaseDate = CatiApp.Config.ReleaseDate ?? DateTime.Today;
        }

        public override bool OnBackButton()
        {
            return base.OnBackButton();
        }

        private void UserAction()
        {
            var v = _viewFactory.GetView<SettingsUserProfileViewModel>();

            PageController.LoadBody(v);
        }

        private void AboutAction()
        {
            var v = _viewFactory.GetView<SettingsAboutViewModel>();

            PageController.LoadBody(v);
        }

        /// <summary>
        /// When the URL cannot be launched, a dialog shows the address in place of #URI# and the
        /// failure is logged.
        /// </summary>
        private async Task PrivacyActionAsync()
        {
            var uriPath = AppConsts.GetPrivacyUrl(false);
            bool isLaunched = await _deviceService.LaunchUriAsync(uriPath);
            if (!isLaunched)
            {
                var replacements = new System.Collections.Generic.Dictionary<string, string>();
                replacements.Add("URI", uriPath);
                Alerts.ShowConfirmWarnDialog(
                    Page,
                    string.Empty,
                    Translate.GetTranslation("settings.error_privacy_policy", "Please navigate to #URI# to see our privacy policy.", replacements),
                    QuickTranslate.DialogOk);

                Log.Error("Unable to launch Privacy uri " + uriPath);
            }
        }

        private async Task PermissionsActionAsync()
        {
            await Task.Delay(0);
            var v = _viewFactory.GetView<SettingsPermissionsViewModel>();

            PageController.LoadBody(v);
        }

        private void ChangeLanguageAction()
        {
            var v = _viewFactory.GetView<SettingsChangeLanguageViewModel>();

            PageController.LoadBody(v);
        }

        /// <summary>
        /// IsBusy keeps repeated taps from starting a second check while the poll query is running,
        /// and it is cleared in finally.
        /// </summary>
        private async Task ContactActionAsync()
        {
            if (IsBusy) return;
            IsBusy = true;

            try
            {
                var hasProjects = false;
                // Polls are queried only for a logged-in user; otherwise hasProjects stays false.
                if(_auth.IsLoggedIn)
                {
                    var projects = await _interviewerPollManager.HasActiveOrPastPollsAsync();
                    hasProjects = projects;
                }

                // The hub is shown only in full mode with polls. In every other case the email
                // form opens directly, prefilled in the same way as from the hub. For example, on
                // the login page with polls, HasProjects is true, but the email view sees the
                // login controller and skips loading the list.
                if (IsFull && hasProjects)
                {
                    var v = _viewFactory.GetView<SettingsContactHomeViewModel>();

                    PageController.LoadBody(v);
                }
                else
                {
                    var email = _enumeratorService.EnumeratorInfo?.Email;
                    bool hasSetEmail = !string.IsNullOrEmpty(email);
                    var v = _viewFactory.GetView<SettingsContactEmailViewModel>(vm =>
                    {
                        vm.Email = email;
                        vm.HasSetEmail = hasSetEmail;
                        vm.HasProjects = hasProjects;
                    });

                    PageController.LoadBody(v);
                }
            }
            finally
            {
                IsBusy = false;
            }
            
            
        }

        private async Task LogOutActionAsync()
        {
            // The dialog is built by the base class and shown as a custom alert on the page.
            var dialog = await CreateLogoutDialogAsync();
            Page.ShowCustomAlert(dialog);
        }

        private void DevAction()
        {
            var v = _viewFactory.GetView<DeveloperViewModel>();

            PageController.LoadBody(v);
        }
    }
}
