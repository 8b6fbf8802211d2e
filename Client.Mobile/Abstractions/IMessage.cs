/*
 * Platform hook showing a message as a long or short alert.
 */
namespace Client.Mobile.Abstractions
{
    public interface IMessage
    {
        void LongAlert(string message);
        void ShortAlert(string message);
    }
}
