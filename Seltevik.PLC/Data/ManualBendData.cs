namespace Seltevik.PLC.Data;

/// <summary>
/// Manual bend mode of a bending beam (global.Bending.UpperManualBend, global.Bending.LowerManualBend)
/// </summary>
public class ManualBendData
{
    /// <summary>
    /// The same structure serves the upper and the lower beam.
    /// </summary>
    public bool Enable;
    public double TargetAngle;
    public bool SemiAutomatic;
}
