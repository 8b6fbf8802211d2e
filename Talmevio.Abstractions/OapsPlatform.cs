/*
 * Print settings for duplex mode, color and collation; DuplexType is stored as a short, with
 * Unknown as zero.
 */
namespace Talmevio.Abstractions
{
    public enum DuplexType : short
    {
        Unknown = 0,
        Simplex,
        DuplexVertical,
        DuplexHorizontal,
    }

    public class OapsPlatform
    {
        public DuplexType Duplex { get; set; }
        public bool Color { get; set; }
        public bool Collate { get; set; }
    }
}
