/*
 * Generic event data that holds one module state of type T.
 */
namespace Seltevik.PLC.Data;

public class ModuleStateChangedEventArgs<T> : EventArgs
{
    public T State { get; }

    public ModuleStateChangedEventArgs(T state)
    {
        State = state;
    }
}
