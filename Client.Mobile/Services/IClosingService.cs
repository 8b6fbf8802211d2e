/*
 * Platform hook that closes the application.
 */
namespace Client.Mobile.Services
{
    public interface IClosingService
    {
        void CloseApplication();
    }
}
