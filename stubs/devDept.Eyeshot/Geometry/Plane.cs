// Stand-in for Eyeshot's devDept.Geometry.Plane: origin and axes of a plane, its equation and real transforms.
namespace devDept.Geometry
{
    public class Plane : ICloneable
    {
        public Point3D Origin { get; set; }
        public Vector3D AxisX { get; set; }
        public Vector3D AxisY { get; set; }
        public Vector3D AxisZ => Normalized(Vector3D.Cross(AxisX, AxisY));

        public Plane(Point3D origin, Vector3D axisX, Vector3D axisY)
        {
            Origin = origin;
            AxisX = Normalized(axisX);
            AxisY = Normalized(axisY);
        }

        public Plane(Point3D origin, Vector3D normal)
        {
            Origin = origin;
            var n = Normalized(normal);
            var x = Vector3D.AreParallel(n, Vector3D.AxisZ) ? Vector3D.AxisX : Vector3D.Cross(Vector3D.AxisZ, n);
            AxisX = Normalized(x);
            AxisY = Normalized(Vector3D.Cross(n, AxisX));
        }

        public static Plane XY => new Plane(Point3D.Origin, Vector3D.AxisX, Vector3D.AxisY);
        public static Plane XZ => new Plane(Point3D.Origin, Vector3D.AxisX, Vector3D.AxisZ);
        public static Plane ZY => new Plane(Point3D.Origin, new Vector3D(0, 0, -1), Vector3D.AxisY);

        public PlaneEquation Equation
        {
            get
            {
                var n = AxisZ;
                return new PlaneEquation(n.X, n.Y, n.Z, -(n.X * Origin.X + n.Y * Origin.Y + n.Z * Origin.Z));
            }
        }

        // point at plane coordinates (u, v)
        internal Point3D PointAt(double u, double v) => Origin + AxisX * u + AxisY * v;

        public void Flip()
        {
            AxisY = -AxisY;
        }

        public void Rotate(double angleInRadians, Vector3D axis) => Rotate(angleInRadians, axis, Point3D.Origin);

        public void Rotate(double angleInRadians, Vector3D axis, Point3D center) => TransformBy(new Rotation(angleInRadians, axis, center));

        public void TransformBy(Transformation t)
        {
            Origin = t * Origin;
            AxisX = Normalized(t * AxisX);
            AxisY = Normalized(t * AxisY);
        }

        public object Clone() => new Plane((Point3D)Origin.Clone(), (Vector3D)AxisX.Clone(), (Vector3D)AxisY.Clone());

        private static Vector3D Normalized(Vector3D v)
        {
            var c = new Vector3D(v.X, v.Y, v.Z);
            c.Normalize();
            return c;
        }
    }

    public class PlaneEquation
    {
        public double A, B, C, D;

        public PlaneEquation(double a, double b, double c, double d)
        {
            A = a;
            B = b;
            C = c;
            D = d;
        }

        public static explicit operator Vector3D(PlaneEquation e) => new Vector3D(e.A, e.B, e.C);
    }
}
