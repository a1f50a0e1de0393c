// Stand-in for Plugin.Permissions.Abstractions.Permission: the permissions the code asks about.
namespace Plugin.Permissions.Abstractions
{
    /// <summary>
    /// A runtime permission.
    /// </summary>
    public enum Permission
    {
        /// <summary>Unknown.</summary>
        Unknown,
        /// <summary>Camera.</summary>
        Camera,
        /// <summary>Contacts.</summary>
        Contacts,
        /// <summary>Location while in use.</summary>
        LocationWhenInUse,
        /// <summary>Photos.</summary>
        Photos,
        /// <summary>Storage.</summary>
        Storage,
        /// <summary>Microphone.</summary>
        Microphone,
    }
}
