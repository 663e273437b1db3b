/*
 * Event data that carries a bending beam state together with the cheek position it belongs to.
 */
namespace Seltevik.PLC.Data;

public class BendingBeamStateChangedEventArgs : EventArgs
{
    public BendCheekPosition Position { get; }
    public BendingBeamStateData Data { get; }

    public BendingBeamStateChangedEventArgs(BendCheekPosition position, BendingBeamStateData data)
    {
        Position = position;
        Data = data;
    }
}
