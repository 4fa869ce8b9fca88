/*
 * Declares a single operation that hides the on-screen keyboard.
 */
namespace MelvaDex.VelvaRex.Services
{
    public interface IKeyboardHelper
    {
        void HideKeyboard();
    }
}
