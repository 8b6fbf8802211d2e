using System;

namespace Talmevio.Contracts
{
    public class WindowsVersion
    {
        public int Major { get; set; }
        public int Minor { get; set; }
        public int Build { get; set; }
        /// <summary>
        /// Explicit because Revision is dropped. A version without a build part (Build -1) gets
        /// build 0, so it converts back.
        /// </summary>
        public static explicit operator WindowsVersion(Version v)
        {
            return new WindowsVersion
            {
                Major=v.Major,
                Minor=v.Minor,
                Build=Math.Max(v.Build, 0)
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
