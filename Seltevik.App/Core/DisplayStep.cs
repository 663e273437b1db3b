namespace Seltevik.App.Core
{
    /// <summary>
    /// Members have explicit values, so reordering them keeps their numbers.
    /// </summary>
    public enum DisplayStep
    {
        FlipHeldSheetFront = 0,
        RotateHeldSheet = 1,
        FlipAndRotateHeldSheet = 2
    }
}
