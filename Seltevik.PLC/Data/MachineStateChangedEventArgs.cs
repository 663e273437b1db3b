/*
 * Event data that holds one machine state for a state change.
 */
namespace Seltevik.PLC.Data;

public class MachineStateChangedEventArgs : EventArgs
{
    public MachineStateData StateData { get; }

    public MachineStateChangedEventArgs(MachineStateData stateData)
    {
        StateData = stateData;
    }
}
