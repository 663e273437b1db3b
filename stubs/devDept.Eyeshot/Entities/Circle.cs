// Stand-in for Eyeshot's devDept.Eyeshot.Entities.Circle and Arc: centre, radius, plane and angle range with real curve queries.
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    public class Circle : Entity, ICurve
    {
        // the plane's origin is the centre; angles are measured from its X axis towards its Y axis
        public Plane Plane { get; set; }
        public double Radius { get; set; }
        protected double domainMin;
        protected double domainMax = 2 * Math.PI;

        public Circle(Plane plane, Point3D center, double radius)
        {
            Plane = new Plane((Point3D)center.Clone(), plane.AxisX, plane.AxisY);
            Radius = radius;
        }

        protected Circle() { }

        public Point3D Center
        {
            get => Plane.Origin;
            set => Plane.Origin = value;
        }

        public Interval Domain => new Interval(domainMin, domainMax);
        public Point3D StartPoint => PointAt(domainMin);
        public Point3D EndPoint => PointAt(domainMax);
        public Vector3D StartTangent => TangentAt(domainMin);
        public Vector3D EndTangent => TangentAt(domainMax);
        public virtual bool IsClosed => domainMax - domainMin >= 2 * Math.PI - 1e-12;

        public double Length() => Radius * (domainMax - domainMin);

        public Point3D PointAt(double t) => Plane.Origin + Plane.AxisX * (Radius * Math.Cos(t)) + Plane.AxisY * (Radius * Math.Sin(t));

        private Vector3D TangentAt(double t)
        {
            var v = Plane.AxisX * -Math.Sin(t) + Plane.AxisY * Math.Cos(t);
            v.Normalize();
            return v;
        }

        public override Point3D[] Vertices
        {
            get
            {
                int n = Math.Max(2, (int)Math.Ceiling((domainMax - domainMin) / (Math.PI / 32)) + 1);
                return Enumerable.Range(0, n).Select(i => PointAt(domainMin + (domainMax - domainMin) * i / (n - 1))).ToArray();
            }
            set { }
        }

        // angle of a point in the plane, within the domain if it is on the curve
        internal double AngleOf(Point3D p)
        {
            var d = p - Plane.Origin;
            double a = Math.Atan2(Vector3D.Dot(d, Plane.AxisY), Vector3D.Dot(d, Plane.AxisX));
            while (a < domainMin) a += 2 * Math.PI;
            while (a > domainMin + 2 * Math.PI) a -= 2 * Math.PI;
            return a;
        }

        internal bool ContainsAngleOf(Point3D p, double tol)
        {
            if (IsClosed) return true;
            double a = AngleOf(p);
            double at = Radius > 0 ? tol / Radius : 0;
            return a <= domainMax + at || a >= domainMin + 2 * Math.PI - at;
        }

        public Point3D[] IntersectWith(ICurve curve) => CurveMath.Intersect(this, curve, 0);
        public Point3D[] IntersectWith(ICurve curve, double tolerance) => CurveMath.Intersect(this, curve, tolerance);
        /// <summary>
        /// The sort flag is ignored here, so the points come in the order they are found, while
        /// Eyeshot sorts them along this curve when it is true.
        /// </summary>
        public Point3D[] IntersectWith(ICurve curve, double tolerance, bool sort) => CurveMath.Intersect(this, curve, tolerance);

        // runs the other way: the plane's Y axis flips, so the angles change sign
        public void Reverse()
        {
            Plane = new Plane(Plane.Origin, Plane.AxisX, -Plane.AxisY);
            (domainMin, domainMax) = (-domainMax, -domainMin);
        }

        /// <summary>
        /// Only the plane is transformed and Radius is not touched, so a scaling leaves the size as
        /// it was here, while Eyeshot scales the radius too.
        /// </summary>
        public override void TransformBy(Transformation transformation)
        {
            Plane.TransformBy(transformation);
        }

        public override object Clone()
        {
            var c = (Circle)MemberwiseClone();
            c.Plane = (Plane)Plane.Clone();
            return c;
        }
    }

    public class Arc : Circle
    {
        public Arc(Point3D center, double radius, double startAngleInRadians, double endAngleInRadians)
            : this(Plane.XY, center, radius, startAngleInRadians, endAngleInRadians) { }

        public Arc(Plane plane, Point3D center, double radius, double startAngleInRadians, double endAngleInRadians) : base(plane, center, radius)
        {
            // an end angle below the start one runs clockwise: the counter-clockwise arc from the end, reversed
            domainMin = Math.Min(startAngleInRadians, endAngleInRadians);
            domainMax = Math.Max(startAngleInRadians, endAngleInRadians);
            if (endAngleInRadians < startAngleInRadians) Reverse();
        }

        // centre, start and end point in the XY plane, counter-clockwise
        public Arc(Point3D center, Point3D start, Point3D end) : base(Plane.XY, center, center.DistanceTo(start))
        {
            domainMin = Math.Atan2(start.Y - center.Y, start.X - center.X);
            domainMax = Math.Atan2(end.Y - center.Y, end.X - center.X);
            while (domainMax < domainMin) domainMax += 2 * Math.PI;
        }

        // the arc through three points, from the first to the third
        public Arc(Point3D first, Point3D second, Point3D third, bool flip) : this(null, first, second, third, flip) { }

        public Arc(Plane plane, Point3D first, Point3D second, Point3D third, bool flip)
        {
            var u = second - first;
            var v = third - first;
            var n = Vector3D.Cross(u, v);
            if (n.Length < 1e-12) n = plane?.AxisZ ?? Vector3D.AxisZ;
            n.Normalize();
            // circumcentre of the three points
            double uu = Vector3D.Dot(u, u), vv = Vector3D.Dot(v, v), uv = Vector3D.Dot(u, v);
            double den = 2 * (uu * vv - uv * uv);
            var center = den == 0 ? Point3D.MidPoint(first, third) : first + u * (vv * (uu - uv) / den) + v * (uu * (vv - uv) / den);
            Radius = center.DistanceTo(first);
            var x = first - center;
            if (x.Length == 0) x = Vector3D.AxisX;
            x.Normalize();
            Plane = new Plane(center, x, Vector3D.Cross(n, x));
            domainMin = 0;
            domainMax = AngleOf(third);
        }

        public override bool IsClosed => false;

        public double AngleInRadians => domainMax - domainMin;
        public double AngleInDegrees => AngleInRadians * 180 / Math.PI;
        public Point3D MidPoint => PointAt((domainMin + domainMax) / 2);

        // unit vector from the start point to the end point
        public Vector3D Direction
        {
            get
            {
                var v = new Vector3D(StartPoint, EndPoint);
                v.Normalize();
                return v;
            }
        }
    }
}
