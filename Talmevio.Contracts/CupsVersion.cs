namespace Talmevio.Contracts
{
    /// <summary>
    /// The CUPS version a deployment needs or a client has.
    /// </summary>
    public class CupsVersion
    {
        public CupsVersion(int major, int minor)
        {
            Major = major;
            Minor = minor;
        }

        public int Major { get; set; }

        public int Minor { get; set; }
    }
}
