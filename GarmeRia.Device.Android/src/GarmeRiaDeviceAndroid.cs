using Android.Content.PM;
using Android.OS;
using AndroidX.AppCompat.App;
using Plugin.CurrentActivity;
using Plugin.Permissions;

namespace GarmeRia.Device.Android
{
    /// <summary>
    /// Ties the device library to the app's activity.
    /// </summary>
    public static class GarmeRiaDeviceAndroid
    {
        /// <summary>
        /// Makes <paramref name="activity"/> the current activity the device services work with
        /// (popups, quitting, permission requests).
        /// </summary>
        public static void Init(AppCompatActivity activity, Bundle savedInstanceState)
        {
            CrossCurrentActivity.Current.Activity = activity;
        }

        /// <summary>
        /// Passes the answer to a permission request on to the permissions plugin, so its pending
        /// request completes.
        /// </summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }
}
