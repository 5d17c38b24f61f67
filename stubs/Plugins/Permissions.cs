// Stand-in for Plugin.Permissions (the v3 API): a permission is granted when the user grants it
// in the device's dialog (asked through the device hook); granted ones are remembered.
using System.Collections.Generic;
using System.Threading.Tasks;
using DeviceStandIn;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Unknown,
        Camera,
        Photos,
        Storage
    }

    public enum PermissionStatus
    {
        Denied,
        Disabled,
        Granted,
        Restricted,
        Unknown
    }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);
        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
        bool OpenAppSettings();
    }
}

namespace Plugin.Permissions
{
    public class CrossPermissions
    {
        public static IPermissions Current { get; } = new DevicePermissions();
    }

    internal class DevicePermissions : IPermissions
    {
        /// <summary>
        /// Grants live only in this in-memory set, so they are lost when the process ends and are
        /// never revoked; Plugin.Permissions reads each status from the operating system.
        /// </summary>
        private readonly HashSet<Permission> _granted = new HashSet<Permission>();

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            lock (_granted)
                return Task.FromResult(_granted.Contains(permission) ? PermissionStatus.Granted : PermissionStatus.Denied);
        }

        public async Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var result = new Dictionary<Permission, PermissionStatus>();
            foreach (var permission in permissions)
            {
                var granted = DeviceHook.RequestPermission != null && await DeviceHook.RequestPermission(permission.ToString());
                if (granted)
                    lock (_granted)
                        _granted.Add(permission);
                result[permission] = granted ? PermissionStatus.Granted : PermissionStatus.Denied;
            }
            return result;
        }

        public bool OpenAppSettings()
        {
            DeviceHook.OpenUri?.Invoke(new System.Uri("app-settings:"));
            return true;
        }
    }
}
