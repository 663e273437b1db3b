namespace Seltevik.PLC.Data;

/// <summary>
/// State of the grippers (global.Gripper.StateData)
/// </summary>
public class GripperStateData
{
    /// <summary>
    /// Indexed by gripper. The machine view reads entries 0 to 2.
    /// </summary>
    public double[] CurrentPosition = new double[GlobalConfig.NUMBER_OF_GRIPPERS];
    public bool FingerOpen;
    public bool FingerClosed;
    public bool FingerToggled;
    public bool FingerMustClose;
}
