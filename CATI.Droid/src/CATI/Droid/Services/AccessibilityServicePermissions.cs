/*
 * Checks whether the recording accessibility service is enabled and opens the system accessibility
 * settings so the user can turn it on, using MainActivity.Instance's application context.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using com.garmeria.quaviviointerviewer;
using GarmeRia.AudioRecording.Services;

namespace CATI.Droid.Services
{
    public class AccessibilityServicePermissions : IAccessibilityServicePermissions
    {
        public AccessibilityServicePermissions()
        {
        }

        public bool HasAccessibilityPermissions()
        {
            return RecordingAccessibilityService.IsAccessibilityOn(MainActivity.Instance.ApplicationContext);
        }

        public void RequestAccessibilityPermissions()
        {
            Intent intent = new Intent("android.settings.ACCESSIBILITY_SETTINGS");
            // NewTask is needed because the settings screen is started from the application
            // context, not from an activity.
            intent.AddFlags(ActivityFlags.NewTask);
            MainActivity.Instance.ApplicationContext.StartActivity(intent);
        }
    }
}
