/*
 * Event data that holds one table state for a state change.
 */
namespace Seltevik.PLC.Data;

public class TableStateChangedEventArgs : EventArgs
{
    public TableStateData TableState { get; }

    public TableStateChangedEventArgs(TableStateData tableState)
    {
        TableState = tableState;
    }
}
