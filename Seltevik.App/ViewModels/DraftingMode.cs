/*
 * Drafting editor modes; Unknown is zero, so an unset field defaults to it.
 */
namespace Seltevik.App.ViewModels
{
    public enum DraftingMode
    {
        Unknown = 0,
        Preview = 1,
        Select = 2,
        Draw = 3,
        Bendorder = 4,
        Erase = 5,
        Align = 6,
        Copy = 7,
        Measure = 8
    }
}
