namespace Seltevik.PLC.Data;

/// <summary>
/// State of the clamping beam (global.Clamping.StateData)
/// </summary>
public class ClampingStateData
{
    /// <summary>
    /// In degrees: ClampingController converts it to radians for the machine view.
    /// </summary>
    public double ActualPosition;
}
