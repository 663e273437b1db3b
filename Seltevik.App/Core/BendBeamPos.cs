namespace Seltevik.App.Core
{
    /// <summary>
    /// Explicit values keep Up at 0 and Down at 1.
    /// </summary>
    public enum BendBeamPos
    {
        Up = 0,
        Down = 1
    }
}
