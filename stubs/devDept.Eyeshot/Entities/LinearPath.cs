// Stand-in for Eyeshot's devDept.Eyeshot.Entities.LinearPath: a polyline with real length, points and intersections.
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    public class LinearPath : Entity, ICurve
    {
        public LinearPath(IList<Point3D> points)
        {
            Vertices = points.ToArray();
        }

        public LinearPath(Plane plane, IList<Point2D> points) : this(points.Select(p => plane.PointAt(p.X, p.Y)).ToList()) { }

        public Point3D StartPoint => Vertices[0];
        public Point3D EndPoint => Vertices[Vertices.Length - 1];
        // the parameter runs over the vertex indices
        public Interval Domain => new Interval(0, Vertices.Length - 1);

        public double Length() => ConvertToLines().Sum(l => l.Length());

        public Line[] ConvertToLines() => Enumerable.Range(0, Math.Max(0, Vertices.Length - 1)).Select(i => new Line((Point3D)Vertices[i].Clone(), (Point3D)Vertices[i + 1].Clone())).ToArray();

        public Point3D PointAt(double t)
        {
            int i = Math.Max(0, Math.Min(Vertices.Length - 2, (int)Math.Floor(t)));
            return Vertices[i] + (Vertices[i + 1] - Vertices[i]) * (t - i);
        }

        public Point3D[] IntersectWith(ICurve curve) => CurveMath.Intersect(this, curve, 0);
        public Point3D[] IntersectWith(ICurve curve, double tolerance) => CurveMath.Intersect(this, curve, tolerance);
        /// <summary>
        /// The sort flag is ignored in this stub, unlike Eyeshot, where true sorts the intersection
        /// points along this curve.
        /// </summary>
        public Point3D[] IntersectWith(ICurve curve, double tolerance, bool sort) => CurveMath.Intersect(this, curve, tolerance);

        public void Reverse() => Vertices = Vertices.Reverse().ToArray();

        public Brep ExtrudeAsBrep(double dx, double dy, double dz, double tolerance) => new Region(this).ExtrudeAsBrep(dx, dy, dz);
    }
}
