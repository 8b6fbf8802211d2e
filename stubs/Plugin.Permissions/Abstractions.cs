// Stand-in for the Plugin.Permissions package, which no registry serves: the permission types the
// phone app names. The phone stand-in implements IPermissions.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Plugin.Permissions.Abstractions
{
    /// <summary>
    /// A permission the app can ask for.
    /// </summary>
    public enum Permission
    {
        /// <summary>Use of the camera.</summary>
        Camera
    }

    /// <summary>
    /// Whether a permission is held.
    /// </summary>
    public enum PermissionStatus
    {
        /// <summary>Not asked yet.</summary>
        Unknown,

        /// <summary>Refused by the user.</summary>
        Denied,

        /// <summary>Given by the user.</summary>
        Granted
    }

    /// <summary>
    /// Checks and requests the platform's permissions.
    /// </summary>
    public interface IPermissions
    {
        /// <summary>
        /// Whether the permission is held now, without asking the user.
        /// </summary>
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);

        /// <summary>
        /// Asks the user for the permissions not held yet; answers with the status of each one asked for.
        /// </summary>
        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
    }
}
