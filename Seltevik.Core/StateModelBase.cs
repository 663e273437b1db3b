/*
 * Provides a named base for models whose State changes raise ProcessStateChanged, which carries
 * the new state in ProcessStateChangedEventArgs.
 */
namespace Seltevik.Core
{
    public class ProcessStateChangedEventArgs<T> : EventArgs
    {
        public T State { get; }

        public ProcessStateChangedEventArgs(T state)
        {
            State = state;
        }
    }

    // a named model with a state that reports every change
    public abstract class StateModelBase<TState>
    {
        public event EventHandler<ProcessStateChangedEventArgs<TState>> ProcessStateChanged;

        public string Name { get; }

        public TState State
        {
            get => field;
            protected set
            {
                // Assigning an equal value raises no event, so subscribers see only real changes.
                // The event fires after the field is updated, so State already returns the new
                // value inside handlers.
                if (EqualityComparer<TState>.Default.Equals(field, value)) return;
                field = value;
                ProcessStateChanged?.Invoke(this, new ProcessStateChangedEventArgs<TState>(value));
            }
        }

        protected StateModelBase(string name)
        {
            Name = name;
        }
    }
}
