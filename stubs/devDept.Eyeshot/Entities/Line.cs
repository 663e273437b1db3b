// Stand-in for Eyeshot's devDept.Eyeshot.Entities.Line: a segment with real length, points, tangents and intersections.
using System.Runtime.Serialization;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    public class Line : Entity, ICurve
    {
        public Point3D StartPoint { get; set; }
        public Point3D EndPoint { get; set; }

        public Line(Point3D start, Point3D end)
        {
            StartPoint = start;
            EndPoint = end;
        }

        public Line(double x1, double y1, double x2, double y2) : this(new Point3D(x1, y1), new Point3D(x2, y2)) { }

        public Line(double x1, double y1, double z1, double x2, double y2, double z2) : this(new Point3D(x1, y1, z1), new Point3D(x2, y2, z2)) { }

        public Line(Segment2D segment) : this(new Point3D(segment.P0.X, segment.P0.Y), new Point3D(segment.P1.X, segment.P1.Y)) { }

        public Line(Segment3D segment) : this((Point3D)segment.P0.Clone(), (Point3D)segment.P1.Clone()) { }

        public Line(Plane sketchPlane, double x1, double y1, double x2, double y2) : this(sketchPlane.PointAt(x1, y1), sketchPlane.PointAt(x2, y2)) { }

        public Line(Plane sketchPlane, Point2D startPoint, Point2D endPoint) : this(sketchPlane, startPoint.X, startPoint.Y, endPoint.X, endPoint.Y) { }

        public Line(Line another, bool keepTessellation) : base(another)
        {
            StartPoint = (Point3D)another.StartPoint.Clone();
            EndPoint = (Point3D)another.EndPoint.Clone();
        }

        protected Line(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public override Point3D[] Vertices
        {
            get => new[] { StartPoint, EndPoint };
            set
            {
                StartPoint = value[0];
                EndPoint = value[value.Length - 1];
            }
        }

        public Vector3D Direction
        {
            get
            {
                var d = EndPoint - StartPoint;
                d.Normalize();
                return d;
            }
        }

        public Vector3D Tangent => Direction;
        public Point3D MidPoint => Point3D.MidPoint(StartPoint, EndPoint);
        public Interval Domain => new Interval(0, Length());

        public double Length() => StartPoint.DistanceTo(EndPoint);

        public Point3D PointAt(double t) => StartPoint + Direction * t;

        public bool ClosestPointTo(Point3D point, out double t)
        {
            t = Math.Max(0, Math.Min(Length(), Vector3D.Dot(point - StartPoint, Direction)));
            return true;
        }

        public Point3D[] IntersectWith(ICurve curve) => CurveMath.Intersect(this, curve, 0);
        public Point3D[] IntersectWith(ICurve curve, double tolerance) => CurveMath.Intersect(this, curve, tolerance);
        /// <summary>
        /// The sort flag is ignored in this stub, so the points come back in whatever order
        /// CurveMath.Intersect gives them; in Eyeshot, passing true sorts the intersection points
        /// along this curve.
        /// </summary>
        public Point3D[] IntersectWith(ICurve curve, double tolerance, bool sort) => CurveMath.Intersect(this, curve, tolerance);

        public void Reverse() => (StartPoint, EndPoint) = (EndPoint, StartPoint);

        public ICurve Offset(double amount, Vector3D planeNormal)
        {
            var side = Vector3D.Cross(Direction, planeNormal);
            side.Normalize();
            return new Line(StartPoint + side * amount, EndPoint + side * amount);
        }

        public override object Clone() => new Line(this, false);
    }
}
