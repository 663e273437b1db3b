/*
 * Immutable payload holding a component and its old and new values; the setters are private, so
 * only the constructor sets them.
 */
using System;

namespace Seltevik.Simulation.Controller
{
    public class ComponentChangedEventArgs : EventArgs
    {
        public ActiveComponents Componente { get; private set; }
        public double OldValue { get; private set; }
        public double NewValue { get; private set; }

        public ComponentChangedEventArgs(ActiveComponents c, double oldValue, double newValue)
        {
            Componente = c;
            OldValue = oldValue;
            NewValue = newValue;
        }
    }
}
