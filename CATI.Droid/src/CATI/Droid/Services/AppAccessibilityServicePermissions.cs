/*
 * Checks and requests the Android accessibility permission that recording depends on, through
 * MainActivity.Instance's application context, so MainActivity must have run OnCreate before
 * either method is called.
 */
using GarmeRia.AudioRecording.Services;
using com.garmeria.quaviviointerviewer;

namespace CATI.Droid.Services
{
    public class AppAccessibilityServicePermissions : IAccessibilityServicePermissions
    {
        public AppAccessibilityServicePermissions()
        {
        }

        /// <summary>
        /// is checked if access permission has been granted
        /// </summary>
        public bool HasAccessibilityPermissions()
        {
            return AppAccessibilityService.IsAccessibilityOn(MainActivity.Instance.ApplicationContext);
        }

        public void RequestAccessibilityPermissions()
        {
            Android.Content.Intent intent = new Android.Content.Intent(Android.Provider.Settings.ActionAccessibilitySettings);
            // NewTask is needed because the settings screen is started from the application
            // context and not from an activity.
            intent.AddFlags(Android.Content.ActivityFlags.NewTask);
            MainActivity.Instance.ApplicationContext.StartActivity(intent);
        }
    }
}
