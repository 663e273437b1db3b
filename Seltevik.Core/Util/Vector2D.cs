/*
 * Holds a mutable 2D vector with its length and direction, plus operators that scale vectors, add
 * them and move a point by a vector.
 */
namespace Seltevik.Core.Util
{
    public class Vector2D
    {
        public double X { get; set; }
        public double Y { get; set; }

        /// <summary>
        /// Returns a new instance on each read, so changing it does not affect later reads.
        /// </summary>
        public static Vector2D UnitX => new Vector2D(1, 0);

        // length of the vector
        public double Length => Math.Sqrt(X * X + Y * Y);

        // direction of the vector in rad (-PI..PI)
        public double Angle => Math.Atan2(Y, X);

        public Vector2D()
        {
        }

        public Vector2D(double x, double y)
        {
            X = x;
            Y = y;
        }

        // vector from point 1 to point 2
        public Vector2D(double x1, double y1, double x2, double y2)
        {
            // End minus start; for example, (1,2) to (4,6) gives (3,4), with Length 5 and Angle of
            // about 0.927 rad.
            X = x2 - x1;
            Y = y2 - y1;
        }

        public Vector2D(PointD from, PointD to) : this(from.X, from.Y, to.X, to.Y)
        {
        }

        /// <summary>
        /// A zero vector normalizes to (0,0).
        /// </summary>
        public Vector2D Normalize()
        {
            return VectorUtil.Normalize(this);
        }

        public static Vector2D operator *(Vector2D v, double f) => new Vector2D(v.X * f, v.Y * f);
        public static Vector2D operator *(double f, Vector2D v) => new Vector2D(v.X * f, v.Y * f);
        public static Vector2D operator +(Vector2D a, Vector2D b) => new Vector2D(a.X + b.X, a.Y + b.Y);
        /// <summary>
        /// Adding a vector to a point yields a new PointD and leaves the point itself unchanged.
        /// </summary>
        public static PointD operator +(Vector2D v, PointD p) => new PointD(p.X + v.X, p.Y + v.Y);
    }
}
