// Stand-in for Eyeshot's devDept.Geometry.Transformation and its kinds: a real 4x4 matrix applied to points and entities.
namespace devDept.Geometry
{
    public class Transformation
    {
        protected double[,] matrix = new double[4, 4];

        public Transformation()
        {
            Identity();
        }

        public void Identity()
        {
            matrix = new double[4, 4];
            for (int i = 0; i < 4; i++) matrix[i, i] = 1;
        }

        public void Translation(double dx, double dy, double dz = 0)
        {
            Identity();
            matrix[0, 3] = dx;
            matrix[1, 3] = dy;
            matrix[2, 3] = dz;
        }

        public void Rotation(double angleInRadians, Vector3D axis) => Rotation(angleInRadians, axis, Point3D.Origin);

        public void Rotation(double angleInRadians, Vector3D axis, Point3D center)
        {
            var u = new Vector3D(axis.X, axis.Y, axis.Z);
            u.Normalize();
            double c = Math.Cos(angleInRadians), s = Math.Sin(angleInRadians), t = 1 - c;
            double x = u.X, y = u.Y, z = u.Z;
            var r = new double[3, 3]
            {
                { t * x * x + c, t * x * y - s * z, t * x * z + s * y },
                { t * x * y + s * z, t * y * y + c, t * y * z - s * x },
                { t * x * z - s * y, t * y * z + s * x, t * z * z + c },
            };
            Identity();
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++) matrix[i, j] = r[i, j];
                matrix[i, 3] = center[i] - (r[i, 0] * center.X + r[i, 1] * center.Y + r[i, 2] * center.Z);
            }
        }

        // maps the frame of plane 'from' onto the frame of plane 'to'
        public void Rotation(Plane from, Plane to)
        {
            var f = FrameOf(from);
            var t = FrameOf(to);
            var inv = f.Inverse();
            matrix = (t * inv).matrix;
        }

        public void Scaling(double sx, double sy, double sz)
        {
            Identity();
            matrix[0, 0] = sx;
            matrix[1, 1] = sy;
            matrix[2, 2] = sz;
        }

        public static Transformation CreateTranslation(double dx, double dy, double dz = 0)
        {
            var t = new Transformation();
            t.Translation(dx, dy, dz);
            return t;
        }

        public static Transformation CreateTranslation(Vector3D v) => CreateTranslation(v.X, v.Y, v.Z);

        public static Transformation CreateRotation(double angleInRadians, Vector3D axis, Point3D center)
        {
            var t = new Transformation();
            t.Rotation(angleInRadians, axis, center);
            return t;
        }

        // rotation about the line through two points
        public static Transformation CreateRotation(double angleInRadians, Point3D axisStart, Point3D axisEnd) => CreateRotation(angleInRadians, axisEnd - axisStart, axisStart);

        public Point3D Apply(Point3D p)
        {
            double x = matrix[0, 0] * p.X + matrix[0, 1] * p.Y + matrix[0, 2] * p.Z + matrix[0, 3];
            double y = matrix[1, 0] * p.X + matrix[1, 1] * p.Y + matrix[1, 2] * p.Z + matrix[1, 3];
            double z = matrix[2, 0] * p.X + matrix[2, 1] * p.Y + matrix[2, 2] * p.Z + matrix[2, 3];
            return new Point3D(x, y, z);
        }

        public Vector3D Apply(Vector3D v)
        {
            double x = matrix[0, 0] * v.X + matrix[0, 1] * v.Y + matrix[0, 2] * v.Z;
            double y = matrix[1, 0] * v.X + matrix[1, 1] * v.Y + matrix[1, 2] * v.Z;
            double z = matrix[2, 0] * v.X + matrix[2, 1] * v.Y + matrix[2, 2] * v.Z;
            return new Vector3D(x, y, z);
        }

        internal Transformation Inverse()
        {
            // rigid/affine inverse: inverse of the 3x3 part, then the translation
            var m = matrix;
            double det = m[0, 0] * (m[1, 1] * m[2, 2] - m[1, 2] * m[2, 1])
                       - m[0, 1] * (m[1, 0] * m[2, 2] - m[1, 2] * m[2, 0])
                       + m[0, 2] * (m[1, 0] * m[2, 1] - m[1, 1] * m[2, 0]);
            var r = new Transformation();
            r.matrix[0, 0] = (m[1, 1] * m[2, 2] - m[1, 2] * m[2, 1]) / det;
            r.matrix[0, 1] = (m[0, 2] * m[2, 1] - m[0, 1] * m[2, 2]) / det;
            r.matrix[0, 2] = (m[0, 1] * m[1, 2] - m[0, 2] * m[1, 1]) / det;
            r.matrix[1, 0] = (m[1, 2] * m[2, 0] - m[1, 0] * m[2, 2]) / det;
            r.matrix[1, 1] = (m[0, 0] * m[2, 2] - m[0, 2] * m[2, 0]) / det;
            r.matrix[1, 2] = (m[0, 2] * m[1, 0] - m[0, 0] * m[1, 2]) / det;
            r.matrix[2, 0] = (m[1, 0] * m[2, 1] - m[1, 1] * m[2, 0]) / det;
            r.matrix[2, 1] = (m[0, 1] * m[2, 0] - m[0, 0] * m[2, 1]) / det;
            r.matrix[2, 2] = (m[0, 0] * m[1, 1] - m[0, 1] * m[1, 0]) / det;
            for (int i = 0; i < 3; i++)
                r.matrix[i, 3] = -(r.matrix[i, 0] * m[0, 3] + r.matrix[i, 1] * m[1, 3] + r.matrix[i, 2] * m[2, 3]);
            return r;
        }

        public static Transformation operator *(Transformation a, Transformation b)
        {
            var r = new Transformation();
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                {
                    double s = 0;
                    for (int k = 0; k < 4; k++) s += a.matrix[i, k] * b.matrix[k, j];
                    r.matrix[i, j] = s;
                }
            return r;
        }

        public static Point3D operator *(Transformation t, Point3D p) => t.Apply(p);

        public static Vector3D operator *(Transformation t, Vector3D v) => t.Apply(v);

        private static Transformation FrameOf(Plane p)
        {
            var t = new Transformation();
            var z = p.AxisZ;
            Vector3D[] axes = { p.AxisX, p.AxisY, z };
            for (int j = 0; j < 3; j++)
            {
                t.matrix[0, j] = axes[j].X;
                t.matrix[1, j] = axes[j].Y;
                t.matrix[2, j] = axes[j].Z;
            }
            t.matrix[0, 3] = p.Origin.X;
            t.matrix[1, 3] = p.Origin.Y;
            t.matrix[2, 3] = p.Origin.Z;
            return t;
        }
    }

    public class Translation : Transformation
    {
        public Translation(double dx, double dy, double dz = 0)
        {
            Translation(dx, dy, dz);
        }
    }

    public class Rotation : Transformation
    {
        public Rotation(double angleInRadians, Vector3D axis)
        {
            Rotation(angleInRadians, axis);
        }

        public Rotation(double angleInRadians, Vector3D axis, Point3D center)
        {
            Rotation(angleInRadians, axis, center);
        }
    }

    public class Scaling : Transformation
    {
        public Scaling(double sx, double sy, double sz)
        {
            Scaling(sx, sy, sz);
        }
    }
}
