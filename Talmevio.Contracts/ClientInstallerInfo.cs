using System;
using System.Runtime.InteropServices;

namespace Talmevio.Contracts
{
    public class ClientInstallerInfo
    {
        /// <summary>
        /// True if this file is a critical version of the talmevio-runner
        /// </summary>
        public bool Critical { get; set; }

        /// <summary>
        /// The SHA 256 (256 bit) hash of the install file
        /// </summary>
        public string Checksum { get; set; }

        /// <summary>
        /// The download url
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// The filename of the install file
        /// </summary>
        public string Filename { get; set; }

        /// <summary>
        /// The version that this installer holds
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// The commandline arguments to run when executing -already downloaded installer file-
        /// </summary>
        public string CommandLineArguments { get; set; }

        /// <summary>
        /// And the size in bytes of the install file
        /// </summary>
        public long Size { get; set; }

        /// <summary>
        /// Example: "Talmevio Runner", Windows, "Test" gives
        /// "Talmevio.Runner.Test.Windows.InstallerInfo.json". An empty addition leaves out that
        /// segment and its dot.
        /// </summary>
        public static string GetInfoFilename(string applicationName, OSPlatform osPlatform, string environmentNameAddition)
        {
            if (!string.IsNullOrEmpty(environmentNameAddition))
                environmentNameAddition += ".";

            return applicationName.Replace(" ", ".") + "." + environmentNameAddition + GetPlatform(osPlatform) + ".InstallerInfo.json";
        }
        
        /// <summary>
        /// Any platform other than Windows or OSX is named "Linux".
        /// </summary>
        private static string GetPlatform(OSPlatform osPlatform)
        {
            if (osPlatform == OSPlatform.Windows)
                return "Windows";
            if (osPlatform == OSPlatform.OSX)
                return "Mac";
            return "Linux";
        }
    }
}
