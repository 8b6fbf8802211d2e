/*
 * Target platforms: Windows is 0 and so the default value, and Cups is 1.
 */
namespace Talmevio.Contracts
{
    public enum TargetSystem
    {
        Windows,
        Cups
    }
}
