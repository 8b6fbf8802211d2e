using System;

namespace Talmevio.Contracts
{
    public class WindowsVersion
    {
        public int Major { get; set; }
        public int Minor { get; set; }
        public int Build { get; set; }
        /// <summary>
        /// Explicit because Revision is dropped.
        /// </summary>
        public static explicit operator WindowsVersion(Version v)
        {
            return new WindowsVersion
            {
                Major=v.Major,
                Minor=v.Minor,
                Build=v.Build
            };
        }

        /// <summary>
        /// Implicit because the three parts always form a valid Version; negative values throw.
        /// </summary>
        public static implicit operator Version(WindowsVersion v)
        {
            return new Version(v.Major,v.Minor,v.Build);
        }
    }
}
