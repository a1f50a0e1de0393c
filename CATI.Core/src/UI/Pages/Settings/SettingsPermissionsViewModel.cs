/*
 * Drives a settings page that lists device permissions with their granted state and lets the user
 * request any that are missing. OnLoad builds an ApprovePermissions helper from the page. Each
 * OnShow rebuilds the list off the UI thread by asking the device service about each permission
 * set, adds an accessibility-service row when audio recording needs it, and then publishes the
 * list on the UI thread. The enable command either requests the selected permission or shows the
 * accessibility popup, and the back button returns to the settings home view.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using CATI.Core.Services;
using CATI.Core.UI.Components;
using CATI.Core.UI.Pages.Shared;
using GarmeRia.UI.PagesWithSubviews.Pages;
using GarmeRia.UI.PagesWithSubviews.Services;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Device.Services;
using GarmeRia.Device.Extensions;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Translator;
using GarmeRia.AudioRecording.Services;
using INetworkService = GarmeRia.Device.Services.NetworkService;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.Settings
{
    public class SettingsPermissionsViewModel : CatiBodyViewModelBase
    {
        private readonly IViewFactory _viewFactory;

        private readonly IDeviceService _deviceService;
        private readonly IAccessibilityServicePermissions _audioRecordingPermissions;
        private readonly IAudioRecordingService _audioRecordingService;

        /// <summary>
        /// Created in OnLoad and null until then, so UpdatePermissionList and
        /// EnableButtonActionAsync depend on OnLoad having run first.
        /// </summary>
        private ApprovePermissions _approvePermissions;

        private IEnumerable<KeyTranslation> _permissionsList;

        public IEnumerable<KeyTranslation> PermissionsList
        {
            get { return _permissionsList; }
            set { SetProperty(ref _permissionsList, value); }
        }

        public ICommand EnableButtonSelected { get; }

        public SettingsPermissionsViewModel(
            Info info,
            IViewFactory viewFactory,
            IMessagingService msgService,
            EnumeratorService enumeratorService,
            INetworkService networkService,
            SurveySyncController surveySyncController,
            IDeviceService deviceService,
            IAudioRecordingService audioRecordingService,
            IAccessibilityServicePermissions audioRecordingPermissions
        ) : base(info, msgService, enumeratorService, networkService, surveySyncController)
        {
            _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
            _deviceService = deviceService ?? throw new ArgumentNullException(nameof(deviceService));
            _audioRecordingPermissions = audioRecordingPermissions ?? throw new ArgumentNullException(nameof(audioRecordingPermissions));
            _audioRecordingService = audioRecordingService ?? throw new ArgumentNullException(nameof(audioRecordingService));

            // The command parameter is expected to be the SinglePermissionModel of the tapped row;
            // any other value is ignored by EnableButtonActionAsync.
            EnableButtonSelected = new Command(async data => await EnableButtonActionAsync(data));
        }

        public override void OnLoad(PageBase page)
        {
            base.OnLoad(page);

            _approvePermissions = new ApprovePermissions(page, _deviceService, _audioRecordingPermissions);
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
        }

        public override void OnShow()
        {
            base.OnShow();

            // The list is re-queried on every show, so it reflects permission changes made since
            // the page was last displayed.
            ThreadHelper.RunOffUiThread(async () => await UpdatePermissionList());
        }

        public override bool OnBackButton()
        {
            var view = _viewFactory.GetView<SettingsHomeViewModel>();
            PageController.LoadBody(view);

            // Returning true marks the back press as handled once the body has been swapped to the
            // settings home view.
            return true;
        }

        private async Task UpdatePermissionList()
        {
            // The running index is both the model id and, as a string, its key. Ids follow the
            // order of _approvePermissions.Permissions: three permissions get ids 0 to 2, and an
            // accessibility row would get 3.
            var permissionIndex = 0;
            var permissionsList = new List<SinglePermissionModel>();

            foreach (var permissionAssociation in _approvePermissions.Permissions)
            {
                // Each status check is awaited before the next one starts, so the checks run one
                // after another.
                var m = new SinglePermissionModel(permissionIndex, permissionIndex.ToString(), permissionAssociation.Name)
                {
                    PermissionAssociation = permissionAssociation,
                    IsActive = await _deviceService.HasPermissionsAsync(
                        permissionAssociation.PermissionSet
                    )
                };

                permissionIndex++;
                permissionsList.Add(m);
            }

            // This row gets no PermissionAssociation, and EnableButtonActionAsync uses that null
            // to show a popup instead of making a runtime request.
            if (_audioRecordingService.UsesAccessibilityService)
            {
                var m = new SinglePermissionModel(
                    permissionIndex, permissionIndex.ToString(), Translate.GetTranslation("settings.permission_accessibility", "Accessibility Service:")
                )
                {
                    IsActive = _audioRecordingPermissions.HasAccessibilityPermissions()
                };

                permissionsList.Add(m);
            }

            // PermissionsList is bound to the view, so the assignment is marshalled to the UI
            // thread, and the whole list is replaced at once.
            ThreadHelper.RunOnUiThread(() =>
            {
                PermissionsList = permissionsList;
            });
        }

        private async Task EnableButtonActionAsync(object data)
        {
            // Taps on rows that are already active do nothing.
            if (data is SinglePermissionModel spm && !spm.IsActive)
            {
                if (spm.PermissionAssociation == null)
                {
                    _approvePermissions.ShowMissingAccessibilityPopup(null);
                }
                else
                {
                    var state = await _deviceService.GetAndRequestPermissionStatusAsync(spm.PermissionAssociation.PermissionSet);

                    // Any status other than Granted leaves the row inactive.
                    spm.IsActive = state == PermissionStatus.Granted;
                }
            }
        }
    }

    /// <summary>
    /// A list row carrying the permission set to request; a null PermissionAssociation marks the
    /// accessibility-service row.
    /// </summary>
    public class SinglePermissionModel : KeyTranslation
    {
        public PermissionAssociation PermissionAssociation { get; set; }

        public SinglePermissionModel(int id, string key, string translation = null) : base(id, key, translation)
        {

        }
    }
}
