namespace Seltevik.PLC.Data;

/// <summary>
/// State of a bending beam (global.Bending.UpperStateData, global.Bending.LowerStateData)
/// </summary>
public class BendingBeamStateData
{
    /// <summary>
    /// Plain fields in the layout of the PLC structure named above.
    /// </summary>
    public bool InHomePosition;
    public double MasterPosition;
    public double ActualAngle;
    public double BendAxisPosition;
    public double WedgeAxisPosition;
}
