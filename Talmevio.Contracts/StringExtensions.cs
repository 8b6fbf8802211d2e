using System;
using System.Globalization;

namespace Talmevio.Contracts
{
    public static class StringExtensions
    {
        /// <summary>
        /// "KONICA minolta" gives "Konica Minolta"; null and empty come back as they are.
        /// </summary>
        public static string ToTitleCase(this string value)
        {
            return string.IsNullOrEmpty(value) ? value : CultureInfo.InvariantCulture.TextInfo.ToTitleCase(value.ToLowerInvariant());
        }

        /// <summary>
        /// Reads a target as TargetEnvironment.ToString writes it: "Cups 2.2" is CUPS 2.2, and
        /// anything else, "Windows" or empty, is Windows.
        /// </summary>
        public static TargetEnvironment CreateTargetEnvironmentFromTargetOsVersion(this string targetOsVersion)
        {
            var parts = targetOsVersion.Trim().Split(' ');
            if (!parts[0].Equals(nameof(TargetSystem.Cups), StringComparison.OrdinalIgnoreCase))
            {
                return new TargetEnvironment { Target = TargetSystem.Windows };
            }

            var cupsVersion = parts.Length > 1 && Version.TryParse(parts[1], out var v) ? new CupsVersion(v.Major, v.Minor) : new CupsVersion(0, 0);
            return new TargetEnvironment { Target = TargetSystem.Cups, CupsVersion = cupsVersion };
        }
    }
}
