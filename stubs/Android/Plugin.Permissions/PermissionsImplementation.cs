// Stand-in for Plugin.Permissions' PermissionsImplementation (Android): requests are answered at once on this device, so no request waits for an answer.
namespace Plugin.Permissions
{
    /// <summary>
    /// Receives the answers to permission requests from the activity.
    /// </summary>
    public class PermissionsImplementation
    {
        /// <summary>The shared instance.</summary>
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        /// <summary>Receives an answer; no request is pending on this device.</summary>
        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
        }
    }
}
