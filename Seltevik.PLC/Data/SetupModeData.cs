using Seltevik.Simulation.Util;

namespace Seltevik.PLC.Data;

/// <summary>
/// Setup mode of the bending beams (global.Machine.SetupMode)
/// </summary>
public class SetupModeData
{
    /// <summary>
    /// Selected cheek and axis group pick what the reference positions and offset apply to.
    /// </summary>
    public bool Enable;
    public CheekEnum SelectedCheek;
    public AxisGroupEnum SelectedAxisGroup;
    public bool DoReference;
    public double WedgeRefPosition;
    public double BendRefPosition;
    public double MaxOffset;
    public bool EnableSingleAxis;
    public short Axis;
}
