using System;

namespace Talmevio.Contracts
{
    /// <summary>
    /// Server configuration
    /// </summary>
    public class TargetEnvironment : IEquatable<TargetEnvironment>
    {
        public TargetSystem Target { get; set; }

        public string TargetDescription
        {
            get
            {
                switch (Target)
                {
                    case TargetSystem.Windows:
                        return "Windows";
                    case TargetSystem.Cups:
                        return "CUPS";
                    // Unlisted targets fall back to the enum name.
                    default:
                        return Target.ToString();
                }
            }
        }

        /// <summary>
        /// Version of underlying driver
        /// </summary>
        public CupsVersion CupsVersion { get; set; } = new CupsVersion(0,0);

        public override string ToString()
        {
            if (Target == TargetSystem.Windows)
            {
                return Target.ToString();
            }
            // Non-Windows targets append the version, e.g. "Cups 2.2", using the enum name rather
            // than TargetDescription.
            return $"{Target.ToString()} {CupsVersion.Major}.{CupsVersion.Minor}";
        }

        public bool Equals(TargetEnvironment other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Matches when targets agree and this version is at least the other's, so 2.3 equals
            // 2.2 but 2.2 does not equal 2.3.
            return Target == other.Target && IsCompatibleCupsVersion(other.CupsVersion);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((TargetEnvironment) obj);
        }

        /// <summary>
        /// Checks if current installation CUPS version is compatible with the requirement
        /// </summary>
        /// <param name="other">Minimal version to check</param>
        /// <returns><c>false</c> if installed version is lower than minimal, <c>true</c> otherwise</returns>
        public bool IsCompatibleCupsVersion(CupsVersion other)
        {
            // A missing version on either side counts as compatible.
            if (CupsVersion == null || other == null)
            {
                return true;
            }
            // A higher major wins regardless of minor: installed 3.0 meets required 2.9, and 2.1
            // meets 2.0, but 1.9 does not.
            if (CupsVersion.Major > other.Major)
            {
                return true;
            }
            if (CupsVersion.Major == other.Major && CupsVersion.Minor >= other.Minor)
            {
                return true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Overflow of the multiply wraps instead of throwing. Equals holds for any compatible or
            // missing CUPS version, so only the target goes into the hash.
            unchecked
            {
                return (int) Target*397;
            }
        }
    }
}
