/*
 * Event data that carries the value a PlcObject received in a notification.
 */
namespace Seltevik.PLC;

public class PlcObjectChangedEventArgs<T> : EventArgs
{
    public T Value { get; }

    public PlcObjectChangedEventArgs(T value)
    {
        Value = value;
    }
}
