namespace GarmeRia.AudioRecording.Services
{
    /// <summary>
    /// The accessibility permission the recording service needs.
    /// </summary>
    public interface IAccessibilityServicePermissions
    {
        /// <summary>Whether the user has turned the app's accessibility service on.</summary>
        bool HasAccessibilityPermissions();

        /// <summary>Opens the system screen where the user turns it on.</summary>
        void RequestAccessibilityPermissions();

        /// <summary>Opens the system screen where the user turns it on.</summary>
        void OpenAccessibilityPermissionsView()
        {
            RequestAccessibilityPermissions();
        }
    }
}
