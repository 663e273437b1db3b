// Stand-in for Eyeshot's devDept.Geometry.Vector3D: a 3-D vector with real arithmetic, products and angles.
namespace devDept.Geometry
{
    public class Vector3D : Point3D
    {
        public Vector3D(double x, double y) : base(x, y, 0) { }

        public Vector3D(double x, double y, double z) : base(x, y, z) { }

        public Vector3D(Point3D from, Point3D to) : base(to.X - from.X, to.Y - from.Y, to.Z - from.Z) { }

        public static Vector3D AxisX => new Vector3D(1, 0, 0);
        public static Vector3D AxisY => new Vector3D(0, 1, 0);
        public static Vector3D AxisZ => new Vector3D(0, 0, 1);
        public static Vector3D AxisMinusY => new Vector3D(0, -1, 0);

        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

        public double AngleInXY => Math.Atan2(Y, X);

        public void Normalize()
        {
            double l = Length;
            if (l == 0) return;
            X /= l;
            Y /= l;
            Z /= l;
        }

        public void Negate()
        {
            X = -X;
            Y = -Y;
            Z = -Z;
        }

        public override void TransformBy(Transformation transformation)
        {
            var v = transformation.Apply(this);
            X = v.X;
            Y = v.Y;
            Z = v.Z;
        }

        public static Vector3D Cross(Vector3D a, Vector3D b) => new Vector3D(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

        internal static double Dot(Vector3D a, Vector3D b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

        internal static double AngleBetween(Vector3D a, Vector3D b)
        {
            double l = a.Length * b.Length;
            if (l == 0) return 0;
            return Math.Acos(Math.Max(-1, Math.Min(1, Dot(a, b) / l)));
        }

        internal static bool AreParallel(Vector3D a, Vector3D b) => Cross(a, b).Length <= 1e-9 * Math.Max(1, a.Length * b.Length);

        public override object Clone() => new Vector3D(X, Y, Z);

        public static Vector3D operator +(Vector3D a, Vector3D b) => new Vector3D(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3D operator -(Vector3D a) => new Vector3D(-a.X, -a.Y, -a.Z);
        public static Vector3D operator *(Vector3D a, double s) => new Vector3D(a.X * s, a.Y * s, a.Z * s);
    }
}
