/*
 * Duplex modes are numbered from 1, so the default value 0 names none.
 */
namespace Talmevio.Contracts
{
    public enum Duplex
    {
        Simplex = 1,
        LongEdge = 2,
        ShortEdge = 3
    }
}
