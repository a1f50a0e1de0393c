// Stand-in for Plugin.Permissions' CrossPermissions: every permission is granted on this device.
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions
{
    /// <summary>
    /// Checks and requests runtime permissions.
    /// </summary>
    public class CrossPermissions
    {
        /// <summary>The shared instance.</summary>
        public static CrossPermissions Current { get; } = new CrossPermissions();

        /// <summary>The status of a permission: granted.</summary>
        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            return Task.FromResult(PermissionStatus.Granted);
        }

        /// <summary>Whether to explain a request first: no, nothing was denied.</summary>
        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission)
        {
            return Task.FromResult(false);
        }

        /// <summary>Requests permissions: each is granted.</summary>
        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var results = new Dictionary<Permission, PermissionStatus>();
            foreach (var permission in permissions)
            {
                results[permission] = PermissionStatus.Granted;
            }

            return Task.FromResult(results);
        }
    }
}
