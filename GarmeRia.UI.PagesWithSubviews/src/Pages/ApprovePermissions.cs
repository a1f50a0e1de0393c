using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GarmeRia.AudioRecording.Services;
using GarmeRia.Device.Extensions;
using GarmeRia.Device.Services;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;

namespace GarmeRia.UI.PagesWithSubviews.Pages
{
    /// <summary>
    /// Checks and asks for what the app needs to run interviews on a page: the runtime permissions
    /// (through the device service) and the accessibility service that the call recording uses.
    /// </summary>
    public class ApprovePermissions
    {
        private readonly PageBase _page;
        private readonly IDeviceService _deviceService;
        private readonly IAccessibilityServicePermissions _accessibilityPermissions;

        /// <summary>
        /// The runtime permissions the app asks for, by the name shown to the user.
        /// </summary>
        public IList<PermissionAssociation> Permissions { get; } = new List<PermissionAssociation>
        {
            new PermissionAssociation("Microphone:", Permission.Microphone),
            new PermissionAssociation("Storage:", Permission.Storage),
            new PermissionAssociation("Location:", Permission.LocationWhenInUse),
        };

        /// <summary>
        /// Creates the checks for a page, on which its dialogs are shown.
        /// </summary>
        public ApprovePermissions(PageBase page, IDeviceService deviceService, IAccessibilityServicePermissions accessibilityPermissions)
        {
            _page = page;
            _deviceService = deviceService;
            _accessibilityPermissions = accessibilityPermissions;
        }

        private Permission[] AllPermissions => Permissions.SelectMany(p => p.PermissionSet).ToArray();

        /// <summary>
        /// True when every runtime permission is granted and the accessibility service is on; asks
        /// the user nothing.
        /// </summary>
        public async Task<bool> HasPermissionsAsync()
        {
            return await _deviceService.HasPermissionsAsync(AllPermissions)
                && _accessibilityPermissions.HasAccessibilityPermissions();
        }

        /// <summary>
        /// Explains first why the app needs the permissions; if the user goes on, asks for the
        /// missing ones as in the short flow. onEnd runs when the flow is over either way.
        /// </summary>
        public async Task CheckAndRequestPermissionsLongFlowAsync(Action onEnd)
        {
            bool goOn = await ShowDialogAsync(
                "The app records interview calls and the place of each interview. Without the microphone, storage, location and accessibility service permissions it cannot run interviews. Please allow them on the next screens.",
                "Continue", "Not now");
            if (goOn)
            {
                await RequestMissingAsync();
            }

            onEnd?.Invoke();
        }

        /// <summary>
        /// Asks the device for the missing runtime permissions, then asks the user to turn the
        /// accessibility service on if it is off. onEnd runs when the flow is over.
        /// </summary>
        public async Task CheckAndRequestPermissionsShortFlowAsync(Action onEnd)
        {
            await RequestMissingAsync();
            onEnd?.Invoke();
        }

        /// <summary>
        /// Shows the dialog that asks the user to turn the accessibility service on; its button
        /// opens the system screen for it. onEnd runs when the dialog closes.
        /// </summary>
        public void ShowMissingAccessibilityPopup(Action onEnd = null)
        {
            ShowAccessibilityPopupAsync().ContinueWith(_ => onEnd?.Invoke());
        }

        private async Task RequestMissingAsync()
        {
            if (!await _deviceService.HasPermissionsAsync(AllPermissions))
            {
                await _deviceService.GetAndRequestPermissionStatusAsync(AllPermissions);
            }

            if (!_accessibilityPermissions.HasAccessibilityPermissions())
            {
                await ShowAccessibilityPopupAsync();
            }
        }

        private async Task ShowAccessibilityPopupAsync()
        {
            bool open = await ShowDialogAsync(
                "Call recording needs the app's accessibility service. Please turn it on in the accessibility settings.",
                "Open settings", "Cancel");
            if (open)
            {
                _accessibilityPermissions.RequestAccessibilityPermissions();
            }
        }

        /// <summary>
        /// Shows a message with two buttons over the page; the task ends with true for the accept
        /// button and false for the other, once the dialog is closed.
        /// </summary>
        private Task<bool> ShowDialogAsync(string message, string acceptText, string denyText)
        {
            var answer = new TaskCompletionSource<bool>();
            Action<bool> close = accepted => ThreadHelper.RunOnUiThread(() =>
            {
                _page.HideAlert();
                answer.TrySetResult(accepted);
            });

            var accept = new Button { Text = acceptText, Command = new Command(() => close(true)) };
            var deny = new Button { Text = denyText, Command = new Command(() => close(false)) };
            var dialog = new Frame
            {
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(40),
                Content = new StackLayout
                {
                    Children = { new Label { Text = message }, accept, deny },
                },
            };

            ThreadHelper.RunOnUiThread(() => _page.ShowCustomAlert(dialog));
            return answer.Task;
        }
    }
}
