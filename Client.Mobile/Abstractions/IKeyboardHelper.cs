/*
 * Platform hook that hides the on-screen keyboard.
 */
namespace Client.Mobile.Abstractions
{
    public interface IKeyboardHelper
    {
        void HideKeyboard();
    }
}
