/*
 * Drafting functions, with Nothing as zero and a Busy value.
 */
namespace Seltevik.App.ViewModels
{
    public enum DraftingFunction
    {
        Nothing = 0,
        Busy = 1,
        Copy = 2,
        Erase = 3,
        Align = 4,
        Measure = 5
    }
}
