/*
 * Virtual keyboard layouts: full alphanumeric or numeric pad.
 */
namespace Seltevik.App.VirtualKeyboard
{
    public enum VirtualKeyboardType
    {
        AlphaNumeric = 0,
        NumPad = 1
    }
}
