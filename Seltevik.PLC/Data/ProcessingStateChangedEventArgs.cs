/*
 * Event data that holds one process state for a processing state change.
 */
namespace Seltevik.PLC.Data;

public class ProcessingStateChangedEventArgs : EventArgs
{
    public ProcessStatusData StateData { get; }

    public ProcessingStateChangedEventArgs(ProcessStatusData stateData)
    {
        StateData = stateData;
    }
}
