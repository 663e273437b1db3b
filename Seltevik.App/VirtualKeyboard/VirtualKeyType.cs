/*
 * Key kinds on the virtual keyboard: characters, editing and mode keys, evaluation keys, and a
 * Spacer value.
 */
namespace Seltevik.App.VirtualKeyboard
{
    public enum VirtualKeyType
    {
        Character = 0,
        Spacebar = 1,
        Backspace = 2,
        Shift = 3,
        Enter = 4,
        Evaluate = 5,
        EvalEnter = 6,
        EvalPercent = 7,
        EvalNegative = 8,
        ToggleSymbols = 9,
        DecimalSeparator = 10,
        CapsLock = 11,
        Close = 12,
        Clear = 13,
        Spacer = 14
    }
}
