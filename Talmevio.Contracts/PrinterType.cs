/*
 * Printer kinds with implicit values: Direct 0, Pull 1, Pool 2.
 */
namespace Talmevio.Contracts
{
    public enum PrinterType
    {
        Direct,
        Pull,
        Pool,
    }
}
