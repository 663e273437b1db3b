/*
 * Event data that holds one clamping beam state for a state change.
 */
namespace Seltevik.PLC.Data;

public class ClampingStateChangedEventArgs : EventArgs
{
    public ClampingStateData ClampingState { get; }

    public ClampingStateChangedEventArgs(ClampingStateData clampingState)
    {
        ClampingState = clampingState;
    }
}
