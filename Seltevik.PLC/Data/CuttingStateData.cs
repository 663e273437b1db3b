namespace Seltevik.PLC.Data;

/// <summary>
/// State of the cutter (global.Cutter.StateData)
/// </summary>
public class CuttingStateData
{
    /// <summary>
    /// The only value the HMI reads from the cutter state.
    /// </summary>
    public double Position;
}
