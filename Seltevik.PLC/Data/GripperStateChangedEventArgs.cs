/*
 * Event data that holds one gripper state for a state change.
 */
namespace Seltevik.PLC.Data;

public class GripperStateChangedEventArgs : EventArgs
{
    public GripperStateData GripperState { get; }

    public GripperStateChangedEventArgs(GripperStateData gripperState)
    {
        GripperState = gripperState;
    }
}
