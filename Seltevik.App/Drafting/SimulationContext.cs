/*
 * Property bag of simulation state: last angle and bend direction, order, current and previous
 * bow, heights, finger, stopper and axis positions, and the sheet. The two ways of copying it
 * differ. The copy constructor takes only Order, Bow and PrevBow and leaves every other property
 * at its default, such as LastAngle 0 and LastBendDirection Unknown. Clone copies every property
 * shallowly, so referenced objects are shared with the original.
 */
using System;
using Seltevik.App.Core;
using Seltevik.App.ViewModels;
using Seltevik.Simulation.Sheet;
using devDept.Geometry;

namespace Seltevik.App.Drafting
{
    public class SimulationContext : ICloneable
    {
        public double LastAngle { get; set; } = 0;

        public BendDirection LastBendDirection { get; set; } = BendDirection.Unknown;

        public int Order { get; set; }

        public Core.Bow Bow { get; set; }

        public Core.Bow PrevBow { get; set; }

        public double PrevHeight { get; set; }

        public double PrevMaxHeight { get; set; }

        public double LastFingerPos { get; set; }

        public double FingerPos { get; set; }

        public double StopperPos { get; set; }

        public double ClampingHeight { get; set; }

        public double UpperBendAxisPos { get; set; }

        public double UpperWedgeAxisPos { get; set; }

        public double LowerBendAxisPos { get; set; }

        public double LowerWedgeAxisPos { get; set; }

        public Sheet Sheet { get; set; }

        public SimulationContext()
        {
            
        }

        public SimulationContext(SimulationContext context)
        {
            Order = context.Order;
            Bow = context.Bow;
            PrevBow = context.PrevBow;
        }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
