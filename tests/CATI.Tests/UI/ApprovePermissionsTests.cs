/*
 * Checks ApprovePermissions against a fake device built with DispatchProxy and a fake
 * accessibility service, pressing dialog buttons through the page's alert subview. The device
 * proxy answers every IDeviceService call with a Task of its Granted flag, except the request
 * call. That call records the permissions and sets Granted to true, so status checks report false
 * until something has been requested. The test runs the long flow and declines, then runs the
 * short flow and checks the requests and the final state.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using CATI.Tests.Support;
using GarmeRia.AudioRecording.Services;
using GarmeRia.Device.Services;
using GarmeRia.UI.PagesWithSubviews.Controllers;
using GarmeRia.UI.PagesWithSubviews.Pages;
using GarmeRia.UI.PagesWithSubviews.Services;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;
using Xunit;

namespace CATI.Tests.UI
{
    public class ApprovePermissionsTests
    {
        /// <summary>A device whose permissions are denied until they are requested.</summary>
        public class Device : DispatchProxy
        {
            public bool Granted;
            public List<Permission> Requested = new List<Permission>();

            /// <summary>
            /// Dispatches on the method name alone; any member other than the request call gets a
            /// Task&lt;bool&gt; holding Granted.
            /// </summary>
            protected override object Invoke(MethodInfo method, object[] args)
            {
                if (method.Name == nameof(IDeviceService.GetAndRequestPermissionStatusAsync))
                {
                    // args[0] is taken as the Permission array passed to the request; the test
                    // compares this list in order.
                    Requested.AddRange((Permission[])args[0]);
                    Granted = true;
                    return Task.FromResult(PermissionStatus.Granted);
                }

                return Task.FromResult(Granted);
            }
        }

        /// <summary>An accessibility service that is off until the user is sent to turn it on.</summary>
        private class Accessibility : IAccessibilityServicePermissions
        {
            public bool On;
            public bool HasAccessibilityPermissions() => On;
            public void RequestAccessibilityPermissions() => On = true;
        }

        /// <summary>
        /// The alert subview is a Frame whose StackLayout holds the buttons. Single throws if the
        /// text matches no button or more than one.
        /// </summary>
        private static void Tap(PageBase page, string text)
        {
            var dialog = (Frame)page.Controller.GetSubview((int)PageViewType.Alert);
            var button = ((StackLayout)dialog.Content).Children.OfType<Button>().Single(b => b.Text == text);
            button.Command.Execute(null);
        }

        [Fact]
        public async Task AsksForWhatIsMissingAndReportsTheDevicesAnswers()
        {
            TestPlatformServices.Init();
            var deviceService = DispatchProxy.Create<IDeviceService, Device>();
            var device = (Device)(object)deviceService;
            var accessibility = new Accessibility();
            var page = new HeaderBodyFooterPage { BindingContext = new HeaderBodyFooterPageController() };
            var approve = new ApprovePermissions(page, deviceService, accessibility);

            // Nothing is granted yet: the device's checks return false and the accessibility
            // service is off.
            Assert.False(await approve.HasPermissionsAsync());

            // The long flow explains first; "Not now" asks the device for nothing.
            bool ended = false;
            // The flow is not awaited here, so it stays waiting on its dialog until the tap below
            // answers it.
            var flow = approve.CheckAndRequestPermissionsLongFlowAsync(() => ended = true);
            Tap(page, "Not now");
            await flow;
            Assert.True(ended);
            Assert.Empty(device.Requested);
            // Once the dialog is answered, the alert subview is gone.
            Assert.Null(page.Controller.GetSubview((int)PageViewType.Alert));

            // The short flow asks the device for every permission, then waits on the
            // accessibility dialog, whose button sends the user to turn the service on.
            ended = false;
            flow = approve.CheckAndRequestPermissionsShortFlowAsync(() => ended = true);
            // The proxy's tasks complete at once, so the request is already recorded, in this
            // order, before the dialog is tapped.
            Assert.Equal(new[] { Permission.Microphone, Permission.Storage, Permission.LocationWhenInUse }, device.Requested);
            // The flow is still waiting because accessibility is off and its dialog is open.
            Assert.False(flow.IsCompleted);
            Tap(page, "Open settings");
            await flow;
            Assert.True(ended);
            // Both the device and the accessibility service now report granted.
            Assert.True(await approve.HasPermissionsAsync());
        }
    }
}
