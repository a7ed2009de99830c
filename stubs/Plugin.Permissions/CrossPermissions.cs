// Stand-in for Plugin.Permissions (not the real library): a device whose user grants every permission the app
// asks for. A permission is Unknown until requested, then Granted.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum PermissionStatus
    {
        Denied,
        Disabled,
        Granted,
        Restricted,
        Unknown
    }
}

namespace Plugin.Permissions
{
    public abstract class BasePermission
    {
    }

    public class CameraPermission : BasePermission
    {
    }

    public class MicrophonePermission : BasePermission
    {
    }

    public class StoragePermission : BasePermission
    {
    }

    public class PhotosPermission : BasePermission
    {
    }

    public static class CrossPermissions
    {
        public static PermissionsImplementation Current => PermissionsImplementation.Current;
    }

    public class PermissionsImplementation
    {
        private readonly Dictionary<Type, PermissionStatus> _statuses = new Dictionary<Type, PermissionStatus>();

        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        public Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new()
        {
            lock (_statuses)
            {
                return Task.FromResult(_statuses.TryGetValue(typeof(T), out var status) ? status : PermissionStatus.Unknown);
            }
        }

        /// <summary>
        /// Always grants, unlike the library, where the user can refuse and the result can be
        /// Denied. The grant is kept per permission type, so later status checks return Granted.
        /// </summary>
        public Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new()
        {
            Console.WriteLine($"Permission requested: {typeof(T).Name} -> granted");
            lock (_statuses)
            {
                _statuses[typeof(T)] = PermissionStatus.Granted;
            }
            return Task.FromResult(PermissionStatus.Granted);
        }
    }
}
