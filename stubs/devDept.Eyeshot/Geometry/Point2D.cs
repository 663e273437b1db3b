// Stand-in for Eyeshot's devDept.Geometry.Point2D: a 2-D point with real arithmetic and distances.
namespace devDept.Geometry
{
    public class Point2D : ICloneable
    {
        public double X { get; set; }
        public double Y { get; set; }

        public Point2D() { }

        public Point2D(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double DistanceTo(Point2D other) => Distance(this, other);

        internal static double Distance(Point2D a, Point2D b) => Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));

        public virtual object Clone() => new Point2D(X, Y);

        public static Point2D operator +(Point2D a, Vector2D b) => new Point2D(a.X + b.X, a.Y + b.Y);
        public static Point2D operator -(Point2D a, Vector2D b) => new Point2D(a.X - b.X, a.Y - b.Y);

        public override string ToString() => $"{X}, {Y}";
    }
}
