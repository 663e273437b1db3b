namespace Seltevik.PLC.Data;

/// <summary>
/// State of the machine (global.Machine.StateData)
/// </summary>
public class MachineStateData
{
    /// <summary>
    /// Ready gates MachineController.SwitchToManual.
    /// </summary>
    public MainMachineState MachineState;
    public bool Ready;
    public bool AutomaticRunning;
    public bool StartAutomatic;
}
