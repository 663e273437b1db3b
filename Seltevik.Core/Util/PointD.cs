/*
 * Holds a mutable point. Offset moves it in place, so every holder of the same instance sees the
 * change.
 */
namespace Seltevik.Core.Util
{
    public class PointD
    {
        public double X { get; set; }
        public double Y { get; set; }

        public PointD(double x, double y)
        {
            X = x;
            Y = y;
        }

        public void Offset(double dx, double dy)
        {
            X += dx;
            Y += dy;
        }

        public double DistanceTo(PointD p)
        {
            // Euclidean distance; for example, (0,0) to (3,4) is 5.
            return Math.Sqrt((p.X - X) * (p.X - X) + (p.Y - Y) * (p.Y - Y));
        }
    }
}
