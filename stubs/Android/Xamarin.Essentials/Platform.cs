// Stand-in for Xamarin.Essentials.Platform (Android): keeps the current activity.
namespace Xamarin.Essentials
{
    /// <summary>
    /// Ties Essentials to the Android activity.
    /// </summary>
    public static class Platform
    {
        /// <summary>The activity Essentials works with.</summary>
        public static Android.App.Activity CurrentActivity { get; private set; }

        /// <summary>Sets the current activity.</summary>
        public static void Init(Android.App.Activity activity, Android.OS.Bundle bundle)
        {
            CurrentActivity = activity;
        }

        /// <summary>Receives permission answers (Essentials asks for none on this device).</summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
        }
    }
}
