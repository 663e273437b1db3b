namespace Seltevik.PLC.Data;

/// <summary>
/// Cutter configuration downloaded to the PLC (global.Cutter.Config)
/// </summary>
public class CutterConfig
{
    /// <summary>
    /// The cutter settings are written to the PLC as one structure.
    /// </summary>
    public double Distance;
    public bool EnableCutter;
    public bool EnableCuttingGap;
    public bool EnableCutBend;
    public double MaxThicknessCutBend;
    public double MaxLength;
}
