// Stand-in for Eyeshot's devDept.Geometry.Vector2D: a 2-D vector with real arithmetic.
namespace devDept.Geometry
{
    public class Vector2D : Point2D
    {
        public Vector2D(double x, double y) : base(x, y) { }

        public double Length => Math.Sqrt(X * X + Y * Y);

        public void Normalize()
        {
            double l = Length;
            if (l == 0) return;
            X /= l;
            Y /= l;
        }

        public override object Clone() => new Vector2D(X, Y);

        public static Vector2D operator *(Vector2D a, double s) => new Vector2D(a.X * s, a.Y * s);
    }
}
