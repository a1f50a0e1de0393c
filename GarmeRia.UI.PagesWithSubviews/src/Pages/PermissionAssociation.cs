using Plugin.Permissions.Abstractions;

namespace GarmeRia.UI.PagesWithSubviews.Pages
{
    /// <summary>
    /// A named group of runtime permissions that the app asks for together.
    /// </summary>
    public class PermissionAssociation
    {
        /// <summary>
        /// The name shown to the user for the group.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The runtime permissions of the group.
        /// </summary>
        public Permission[] PermissionSet { get; }

        /// <summary>
        /// Creates a group of permissions shown under one name.
        /// </summary>
        public PermissionAssociation(string name, params Permission[] permissionSet)
        {
            Name = name;
            PermissionSet = permissionSet;
        }
    }
}
