/*
 * Describes a client computer by id, address, host, start time, target environment and version,
 * and maps operating systems to OSPlatform values from the running process or from a short name.
 */
using System.Runtime.InteropServices;
using System;

namespace Talmevio.Contracts
{
    public class ClientComputer
    {
        public string ClientId { get; set; }
        public string Ipv4 { get; set; }
        public string Hostname { get; set; }
        public DateTime UtcStartTime { get; set; }
        public TargetEnvironment TargetEnvironment { get; set; }
        public ComputerVersion Version { get; set; }

        /// <summary>
        /// Computed on each read from the runtime where this code runs, not stored with the other
        /// values.
        /// </summary>
        public OSPlatform Platform => GetPlatform();

        public static OSPlatform GetPlatform()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                return OSPlatform.Windows;
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                return OSPlatform.OSX;
            return OSPlatform.Linux;
        }

        /// <summary>
        /// Case-insensitive: "win" gives Windows, "mac" gives OSX, any other name gives Linux; a
        /// null name throws.
        /// </summary>
        public static OSPlatform GetPlatform(string name)
        {
            switch (name.ToUpperInvariant())
            {
                case "WIN":
                    return OSPlatform.Windows;
                case "MAC":
                    return OSPlatform.OSX;
                default:
                    return OSPlatform.Linux;
            }
        }
    }
}
