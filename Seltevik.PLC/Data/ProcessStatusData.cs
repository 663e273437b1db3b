/*
 * State of the running process as the PLC reports it: run flags, program counter and progress,
 * pedal assignments, per-module command IDs and safety modes.
 */
using Seltevik.PLC.CLI;

namespace Seltevik.PLC.Data;

/// <summary>
/// State of the running process (global.Process.StateData)
/// </summary>
public class ProcessStatusData
{
    public bool IsRunning;
    public bool IsAutomatic;
    public bool IsFinished;
    public bool IsStopped;
    public short pc;
    public short Progress;

    public MachineModule ModulPedal1;
    public MachineModule ModulPedal2;
    public MachineModule ModulPedal3;
    public bool IsSafetyMode;

    public CommandID ClampingCommand;
    public CommandID LowerBendingCommand;
    public CommandID UpperBendingCommand;
    public CommandID CutterCommand;
    public CommandID PendingCommand;
    public SafetyMode SafetyModeLowerBend;
    public SafetyMode SafetyModeUpperBend;
    public SafetyMode SafetyModeCutting;
    public bool RemainingAck;

    /// <summary>
    /// MemberwiseClone copies each field into a new object; it returns object, so callers cast back
    /// to ProcessStatusData.
    /// </summary>
    public object Clone()
    {
        return MemberwiseClone();
    }
}
