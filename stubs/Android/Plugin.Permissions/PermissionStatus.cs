// Stand-in for Plugin.Permissions.Abstractions.PermissionStatus.
namespace Plugin.Permissions.Abstractions
{
    /// <summary>
    /// The state of a permission.
    /// </summary>
    public enum PermissionStatus
    {
        /// <summary>Denied.</summary>
        Denied,
        /// <summary>Disabled.</summary>
        Disabled,
        /// <summary>Granted.</summary>
        Granted,
        /// <summary>Restricted.</summary>
        Restricted,
        /// <summary>Unknown.</summary>
        Unknown,
    }
}
