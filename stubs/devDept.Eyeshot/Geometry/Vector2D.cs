// Stand-in for Eyeshot's devDept.Geometry.Vector2D: a 2-D vector with real arithmetic.
namespace devDept.Geometry
{
    public class Vector2D : Point2D
    {
        public Vector2D() { }

        public Vector2D(double x, double y) : base(x, y) { }

        public Vector2D(Point2D from, Point2D to) : base(to.X - from.X, to.Y - from.Y) { }

        public double Length => Math.Sqrt(X * X + Y * Y);

        public double Angle => Math.Atan2(Y, X);

        public void Normalize()
        {
            double l = Length;
            if (l == 0) return;
            X /= l;
            Y /= l;
        }

        public override object Clone() => new Vector2D(X, Y);

        public static Vector2D operator +(Vector2D a, Vector2D b) => new Vector2D(a.X + b.X, a.Y + b.Y);
        public static Vector2D operator -(Vector2D a, Vector2D b) => new Vector2D(a.X - b.X, a.Y - b.Y);
        public static Vector2D operator -(Vector2D a) => new Vector2D(-a.X, -a.Y);
        public static Vector2D operator *(Vector2D a, double s) => new Vector2D(a.X * s, a.Y * s);
        public static Vector2D operator *(double s, Vector2D a) => new Vector2D(a.X * s, a.Y * s);
        public static Vector2D operator /(Vector2D a, double s) => new Vector2D(a.X / s, a.Y / s);
    }
}
