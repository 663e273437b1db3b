// Stand-in for Eyeshot's devDept.Geometry.Point3D: a 3-D point with real arithmetic, distances and transforms.
namespace devDept.Geometry
{
    public class Point3D : Point2D
    {
        public double Z { get; set; }

        public Point3D() { }

        public Point3D(double x, double y) : base(x, y) { }

        public Point3D(double x, double y, double z) : base(x, y)
        {
            Z = z;
        }

        public double this[int index]
        {
            get => index == 0 ? X : index == 1 ? Y : Z;
            set
            {
                if (index == 0) X = value;
                else if (index == 1) Y = value;
                else Z = value;
            }
        }

        public static Point3D Origin => new Point3D(0, 0, 0);

        public double DistanceTo(Point3D other) => Distance(this, other);

        public double DistanceTo(Segment2D segment) => segment.DistanceTo(new Point2D(X, Y));

        internal static double Distance(Point3D a, Point3D b) => Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y) + (a.Z - b.Z) * (a.Z - b.Z));

        internal static Point3D MidPoint(Point3D a, Point3D b) => new Point3D((a.X + b.X) / 2, (a.Y + b.Y) / 2, (a.Z + b.Z) / 2);

        public virtual void TransformBy(Transformation transformation)
        {
            var p = transformation.Apply(this);
            X = p.X;
            Y = p.Y;
            Z = p.Z;
        }

        public override object Clone() => new Point3D(X, Y, Z);

        public static Point3D operator +(Point3D a, Vector3D b) => new Point3D(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3D operator -(Point3D a, Point3D b) => new Vector3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Point3D operator -(Point3D a, Vector3D b) => new Point3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        public override string ToString() => $"{X}, {Y}, {Z}";
    }
}
