/*
 * Referencing requests for machine setup: one flag per axis group, plus a reference position for
 * gripper, clamping and cutter; the bending beams only have an initial-reference flag.
 */
namespace Seltevik.PLC.Data;

/// <summary>
/// Referencing of the axes during machine setup (global.Machine.SetupData)
/// </summary>
public class MachineSetupControl
{
    public double GripperRefPosition;
    public bool GripperDoReference;
    public double ClampingRefPosition;
    public bool ClampingDoReference;
    public bool TableDoReference;
    public bool FenceDoReference;
    public double CutterRefPosition;
    public bool CutterDoReference;
    public bool UpperBendingDoInitialReference;
    public bool LowerBendingDoInitialReference;
}
