// Stand-in for the Plugin.Permissions package, which no registry serves: only the members the phone
// app calls. The phone stand-in sets CrossPermissions.Current to its own IPermissions, which answers
// from what the phone's user has granted and asks the user when a permission is requested.
using System;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions
{
    /// <summary>
    /// Access to the platform's permissions.
    /// </summary>
    public static class CrossPermissions
    {
        private static IPermissions _current;

        /// <summary>
        /// The platform's permissions, set by the platform at start; reading it before then throws.
        /// </summary>
        public static IPermissions Current
        {
            get => _current ?? throw new InvalidOperationException(
                "CrossPermissions.Current has not been set by the platform.");
            set => _current = value;
        }
    }
}
