/*
 * Platform hook returning the app version in long and short form.
 */
namespace Client.Mobile.Services
{
    public interface IVersionService
    {
        string GetLongVersion();
        string GetShortVersion();
    }
}
