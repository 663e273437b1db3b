/*
 * Adds a translation helper on top of a rotating part; Offset just forwards to Translate and can
 * be overridden.
 */
using devDept.Geometry;
using System.Windows;

namespace Seltevik.Simulation.Components
{
    public class MovingPart : RotatingPart
    {
        public MovingPart(string name) : base(name)
        {
        }
 
        public virtual void Offset(double dx, double dy, double dz)
        {
            this.Translate(dx, dy, dz);
        }
    }
}
