/*
 * Holds the file extension that marks a Windows driver file.
 */
namespace Talmevio.Contracts
{
    public class DriverConstants
    {
        public const string WindowsDriverFileExtension = ".inf";
    }
}
