/*
 * Per-gripper settings and shared gripper options sent to the PLC as one structure; index i of
 * Position, Enable and EnableSwitch refers to the same gripper, in gripper order.
 */
namespace Seltevik.PLC.Data;

/// <summary>
/// Gripper configuration downloaded to the PLC (global.Gripper.Config)
/// </summary>
public class GripperConfig
{
    public int NumberOfGrippers;
    public double[] Position = new double[GlobalConfig.NUMBER_OF_GRIPPERS];
    public bool[] Enable = new bool[GlobalConfig.NUMBER_OF_GRIPPERS];
    public bool[] EnableSwitch = new bool[GlobalConfig.NUMBER_OF_GRIPPERS];
    public bool IsSegmentedGripper;
    public int NumberOfGrippersSeg1;
    public int GripperOpenPressure;
    public bool ForceTipBack;
    public bool LimitGripperStrength;
}
