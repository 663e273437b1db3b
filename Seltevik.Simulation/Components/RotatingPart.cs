/*
 * Base for parts that turn about their own axis through their own centre point, both set by
 * subclasses in their constructors.
 */
using devDept.Geometry;
using System.Windows;

namespace Seltevik.Simulation.Components
{
    // Eine part welche sich bewegt und rotiert.
    // Dreht sich um ein angegebenen Punkt.
    public class RotatingPart : MachinePart
    {
        /// <summary>
        /// This is updated only by Rotate(double) below.
        /// </summary>
        protected double _currentAngle;

        public devDept.Geometry.Point3D Center { get; protected set; }
        public devDept.Geometry.Vector3D RotAxis { get; protected set; }

        protected object lockObj = new object();

        public RotatingPart(string name) : base(name)
        {
            this._currentAngle = 0;
        }

        /// <summary>
        /// Rotates by offset about RotAxis through Center and adds offset to the running angle.
        /// Center and RotAxis must already be set.
        /// </summary>
        public virtual void Rotate(double offset)
        {
            this.Rotate(offset, this.RotAxis, this.Center);
            this._currentAngle += offset;
        }
    }
}
