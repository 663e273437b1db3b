/*
 * Event data carrying one double value, set by the constructor.
 */
using System;

namespace Seltevik.Simulation
{
    public class ValueChangedManualEventArgs : EventArgs
    {
        public double Value { get; set; }
        public ValueChangedManualEventArgs(double v)
        {
            Value = v;
        }
    }
}
