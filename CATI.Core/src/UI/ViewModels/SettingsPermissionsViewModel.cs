/*
 * Shows which device permissions are granted and lets the user request the missing ones. OnLoad
 * must run before OnShow, because it creates the ApprovePermissions from the page, and OnShow
 * reads that object's Permissions. OnShow rebuilds the list on a background task: it checks each
 * permission set with the device service, adds one accessibility-service entry, and assigns the
 * list on the UI thread. The enable command acts only on inactive entries, telling the
 * accessibility entry from the rest by its null PermissionAssociation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows.Input;
using CATI.Core.Services;
using CATI.Core.UI.Components;
using GarmeRia.AudioRecording.Services;
using GarmeRia.Core;
using GarmeRia.Device.Extensions;
using GarmeRia.Device.Services;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Translator;
using GarmeRia.UI.PagesWithSubviews.Pages;
using GarmeRia.UI.PagesWithSubviews.Services;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;

namespace CATI.Core.UI.ViewModels
{
    public class SettingsPermissionsViewModel : CatiBodyViewModelBase
    {
        private readonly IViewFactory _viewFactory;
        private readonly IDeviceService _deviceService;
        private readonly IAccessibilityServicePermissions _audioRecordingPermissions;

        /// <summary>
        /// Created in OnLoad. UpdatePermissionList and EnableButtonActionAsync dereference it, so
        /// neither may run before OnLoad.
        /// </summary>
        private ApprovePermissions _approvePermissions;

        private IEnumerable<KeyTranslation> _permissionsList;
        public IEnumerable<KeyTranslation> PermissionsList
        {
            get => _permissionsList;
            set => SetProperty(ref _permissionsList, value);

        }

        public ICommand EnableButtonSelected { get; }

        public SettingsPermissionsViewModel(IViewFactory viewFactory, IMessagingService msgService, EnumeratorService enumeratorService, NetworkService networkService, SurveySyncController surveySyncController, IDeviceService deviceService, IAccessibilityServicePermissions audioRecordingPermissions) : base(msgService, enumeratorService, networkService, surveySyncController)
        {
            _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
            _deviceService = deviceService ?? throw new ArgumentNullException(nameof(deviceService));
            _audioRecordingPermissions = audioRecordingPermissions ?? throw new ArgumentNullException(nameof(audioRecordingPermissions));

            // The command parameter is expected to be a SinglePermissionModel.
            // EnableButtonActionAsync ignores any other value.
            EnableButtonSelected = new Command(async (data) =>
            {
                await EnableButtonActionAsync(data);
            });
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

            // The list is rebuilt off the UI thread each time the page is shown, so the property
            // updates a little after the page appears.
            Task.Run(async () => { await UpdatePermissionList(); });
        }

        public override bool OnBackButton()
        {
            // Back navigation swaps the page body for the settings home view and reports the press
            // as handled.
            var view = _viewFactory.GetView<SettingsHomeViewModel>();
            PageController.LoadBody(view);
            return true;
        }

        private async Task UpdatePermissionList()
        {
            // Ids run in order from 0, and each id doubles as its key string. For example, three
            // permissions get ids 0, 1 and 2, and the accessibility entry then gets 3.
            int id = 0;
            List<SinglePermissionModel> permissionsList = new List<SinglePermissionModel>();
            foreach (PermissionAssociation pa in _approvePermissions.Permissions)
            {
                var item = new SinglePermissionModel(id, id.ToString(), pa.Name) {PermissionAssociation = pa};
                // Each permission set is awaited before the next is checked, so the entries keep
                // the order of _approvePermissions.Permissions.
                var status = await _deviceService.HasPermissionsAsync(pa.PermissionSet);
                item.IsActive = status;
                id++;
                permissionsList.Add(item);
            }

            // This entry gets no PermissionAssociation. EnableButtonActionAsync relies on that
            // null to show the accessibility popup instead of requesting a permission set.
            var spm = new SinglePermissionModel(id, id.ToString(), Translate.GetTranslation("settings.permission_accessibility", "Accessibility Service:"));
            spm.IsActive = _audioRecordingPermissions.HasAccessibilityPermissions();
            permissionsList.Add(spm);

            // The list was built on a background task, so the bound property is assigned on the UI
            // thread.
            ThreadHelper.RunOnUiThread(() =>
            {
                PermissionsList = permissionsList;
            });
        }

        private async Task EnableButtonActionAsync(object data)
        {
            // Entries that are already active, and parameters of any other type, do nothing.
            if (data is SinglePermissionModel spm && !spm.IsActive)
            {
                if (spm.PermissionAssociation == null)
                {
                    _approvePermissions.ShowMissingAccessibilityPopup();

                }
                else
                {
                    var status = await _deviceService.GetAndRequestPermissionStatusAsync(spm.PermissionAssociation.PermissionSet);
                    // Any status other than Granted, such as Denied, leaves the entry shown as
                    // inactive.
                    spm.IsActive = status == PermissionStatus.Granted;
                }
            }
        }
    }

    [SuppressMessage("ReSharper", "RedundantOverriddenMember")]
    public class SinglePermissionModel: KeyTranslation
    {
        /// <summary>
        /// Null only for the accessibility-service entry built in UpdatePermissionList.
        /// </summary>
        public PermissionAssociation PermissionAssociation { get; set; }

        public SinglePermissionModel(int id, string key, string translation = null): base(id, key, translation)
        {
        }

    }
}
