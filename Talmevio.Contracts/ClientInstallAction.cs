using System;

namespace Talmevio.Contracts
{
    /// <summary>
    /// Server reply telling a client whether to download an installer.
    /// </summary>
    public class ClientInstallAction
    {
        /// <summary>
        /// What action should the client take?
        /// </summary>
        public InstallAction Action { get; set; }
        /// <summary>
        /// Information of the install file
        /// </summary>
        public ClientInstallerInfo ClientInstallerInfo { get; set; }

        /// <summary>
        /// Builds a new instance on every read, so callers can change it without affecting others.
        /// </summary>
        public static ClientInstallAction None => new ClientInstallAction { Action = InstallAction.None };

        public static ClientInstallAction Unknown => new ClientInstallAction { Action = InstallAction.Unknown };

        /// <summary>
        /// What action should the client take?
        /// </summary>
        public enum InstallAction
        {
            /// <summary>
            /// Unknown is the default value, so an unset Action reads as Unknown. Value 2 is not
            /// defined.
            /// </summary>
            Unknown = 0,
            /// <summary>
            /// Download the file in ClientInstallAction => ClientInstallerInfo.Url // version, checksum and other information in ClientInstallerInfo
            /// </summary>
            Install = 1,
            /// <summary>
            /// No need to install stuff
            /// </summary>
            None = 3
        }
    }

}
