/*
 * Snapshot of all module states in one structure, received as a whole for diagnosis. Fields are
 * grouped per module: the module's current command ID, an error flag, a ready-for-command flag
 * where present, and its axis positions. The gripper arrays have GlobalConfig.NUMBER_OF_GRIPPERS
 * elements, one per gripper.
 */
using Seltevik.PLC.CLI;

namespace Seltevik.PLC.Data;

/// <summary>
/// Summary of the state of all modules for diagnosis (global.Diagnostic.Summary)
/// </summary>
public class MachineStatusSummary
{
    /// <summary>
    /// Main block: overall machine state, readiness, the pending command ID and the automatic
    /// flags.
    /// </summary>
    public MainMachineState MachineState;
    public bool MachineReady;
    public CommandID PendingCommandId;
    public bool ErrorMain;
    public bool StartAutomatic;
    public bool AutomaticRunning;

    public CommandID CommandIdClamping;
    public bool ErrorClamping;
    public bool ClampingReadyForCommand;
    public double PosClamping1;
    public double PosClamping2;

    public CommandID CommandIdGripper;
    public bool ErrorGripper;
    public bool GripperReadyForCommand;
    public bool FingerClosed;
    /// <summary>
    /// OpenState, CloseState and PosGripper share the same index for the same gripper.
    /// </summary>
    public bool[] OpenState = new bool[GlobalConfig.NUMBER_OF_GRIPPERS];
    public bool[] CloseState = new bool[GlobalConfig.NUMBER_OF_GRIPPERS];
    public double[] PosGripper = new double[GlobalConfig.NUMBER_OF_GRIPPERS];

    public CommandID CommandIdUpperBend;
    public bool ErrorUpperBend;
    public double PosUpperBend;
    public bool UpperBendingReadyForCommand;

    public CommandID CommandIdLowerBend;
    public bool ErrorLowerBend;
    public double PosLowerBend;
    public bool LowerBendingReadyForCommand;

    public CommandID CommandIdCutter;
    public bool ErrorCutter;
    public bool CutterReadyForCommand;
    public double PosCutter;
    public double PosCutterGap;

    public CommandID CommandIdTable;
    public bool ErrorTable;
    public double PosTable1;
    public double PosTable2;
}
