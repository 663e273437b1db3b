// Stand-in for Eyeshot's curve maths: intersections between lines and circular arcs (what polylines and composite curves break into).
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    internal static class CurveMath
    {
        private const double Eps = 1e-9;

        // lines and circles/arcs a curve is made of
        public static IEnumerable<ICurve> Explode(ICurve curve)
        {
            switch (curve)
            {
                case LinearPath lp:
                    return lp.ConvertToLines();
                case CompositeCurve cc:
                    return cc.CurveList.SelectMany(Explode);
                case Region r:
                    return r.ContourList.SelectMany(Explode);
                default:
                    return new[] { curve };
            }
        }

        public static Point3D[] Intersect(ICurve a, ICurve b, double tolerance)
        {
            double tol = Math.Max(tolerance, 1e-6);
            var result = new List<Point3D>();
            foreach (var pa in Explode(a))
                foreach (var pb in Explode(b))
                    foreach (var p in IntersectPrimitives(pa, pb, tol))
                        if (!result.Any(q => q.DistanceTo(p) <= tol))
                            result.Add(p);
            return result.ToArray();
        }

        private static IEnumerable<Point3D> IntersectPrimitives(ICurve a, ICurve b, double tol)
        {
            if (a is Line la && b is Line lb) return LineLine(la.StartPoint, la.EndPoint, lb.StartPoint, lb.EndPoint, tol);
            if (a is Line l1 && b is Circle c1) return LineCircle(l1, c1, tol);
            if (a is Circle c2 && b is Line l2) return LineCircle(l2, c2, tol);
            if (a is Circle ca && b is Circle cb) return CircleCircle(ca, cb, tol);
            // Any other pair, such as an ellipse or a NURBS curve, gives no points here, while
            // Eyeshot intersects those curves too.
            return Enumerable.Empty<Point3D>();
        }

        private static IEnumerable<Point3D> LineLine(Point3D p1, Point3D p2, Point3D p3, Point3D p4, double tol)
        {
            var d1 = p2 - p1;
            var d2 = p4 - p3;
            var r = p1 - p3;
            double a = Vector3D.Dot(d1, d1), e = Vector3D.Dot(d2, d2), f = Vector3D.Dot(d2, r);
            double c = Vector3D.Dot(d1, r), b = Vector3D.Dot(d1, d2);
            double den = a * e - b * b;
            if (a < Eps || e < Eps) yield break;
            if (Math.Abs(den) < Eps * a * e)
            {
                // parallel: report shared end points of overlapping segments
                foreach (var p in new[] { p1, p2 })
                    if (DistanceToSegment(p, p3, p4) <= tol) yield return (Point3D)p.Clone();
                foreach (var p in new[] { p3, p4 })
                    if (DistanceToSegment(p, p1, p2) <= tol && p.DistanceTo(p1) > tol && p.DistanceTo(p2) > tol) yield return (Point3D)p.Clone();
                yield break;
            }
            double s = (b * f - c * e) / den;
            double t = (a * f - b * c) / den;
            double ts = tol / Math.Sqrt(a), tt = tol / Math.Sqrt(e);
            if (s < -ts || s > 1 + ts || t < -tt || t > 1 + tt) yield break;
            var q1 = p1 + d1 * s;
            var q2 = p3 + d2 * t;
            if (q1.DistanceTo(q2) <= tol) yield return q1;
        }

        private static double DistanceToSegment(Point3D p, Point3D a, Point3D b)
        {
            var d = b - a;
            double l2 = Vector3D.Dot(d, d);
            double t = l2 == 0 ? 0 : Math.Max(0, Math.Min(1, Vector3D.Dot(p - a, d) / l2));
            return p.DistanceTo(a + d * t);
        }

        private static IEnumerable<Point3D> LineCircle(Line line, Circle circle, double tol)
        {
            var pl = circle.Plane;
            Func<Point3D, Point3D> local = p => { var d = p - pl.Origin; return new Point3D(Vector3D.Dot(d, pl.AxisX), Vector3D.Dot(d, pl.AxisY), Vector3D.Dot(d, pl.AxisZ)); };
            var a = local(line.StartPoint);
            var b = local(line.EndPoint);
            var candidates = new List<double>();
            if (Math.Abs(a.Z) <= tol && Math.Abs(b.Z) <= tol)
            {
                double dx = b.X - a.X, dy = b.Y - a.Y;
                double qa = dx * dx + dy * dy, qb = 2 * (a.X * dx + a.Y * dy), qc = a.X * a.X + a.Y * a.Y - circle.Radius * circle.Radius;
                double disc = qb * qb - 4 * qa * qc;
                if (qa < Eps) yield break;
                if (disc >= -tol * circle.Radius * qa)
                {
                    double sq = Math.Sqrt(Math.Max(0, disc));
                    candidates.Add((-qb - sq) / (2 * qa));
                    if (sq > 0) candidates.Add((-qb + sq) / (2 * qa));
                }
            }
            else if (Math.Abs(b.Z - a.Z) > Eps)
            {
                double t = -a.Z / (b.Z - a.Z);
                double x = a.X + t * (b.X - a.X), y = a.Y + t * (b.Y - a.Y);
                if (Math.Abs(Math.Sqrt(x * x + y * y) - circle.Radius) <= tol) candidates.Add(t);
            }
            double len = line.Length();
            foreach (var t in candidates)
            {
                if (t < -tol / len || t > 1 + tol / len) continue;
                var p = line.StartPoint + (line.EndPoint - line.StartPoint) * t;
                if (circle.ContainsAngleOf(p, tol)) yield return p;
            }
        }

        private static IEnumerable<Point3D> CircleCircle(Circle c1, Circle c2, double tol)
        {
            var pl = c1.Plane;
            var d = c2.Center - pl.Origin;
            if (!Vector3D.AreParallel(pl.AxisZ, c2.Plane.AxisZ) || Math.Abs(Vector3D.Dot(d, pl.AxisZ)) > tol) yield break;
            double x = Vector3D.Dot(d, pl.AxisX), y = Vector3D.Dot(d, pl.AxisY);
            double dist = Math.Sqrt(x * x + y * y);
            double r1 = c1.Radius, r2 = c2.Radius;
            if (dist < Eps || dist > r1 + r2 + tol || dist < Math.Abs(r1 - r2) - tol) yield break;
            double a = (r1 * r1 - r2 * r2 + dist * dist) / (2 * dist);
            double h = Math.Sqrt(Math.Max(0, r1 * r1 - a * a));
            double mx = a * x / dist, my = a * y / dist;
            var pts = new List<Point3D> { pl.PointAt(mx - h * y / dist, my + h * x / dist) };
            if (h > tol) pts.Add(pl.PointAt(mx + h * y / dist, my - h * x / dist));
            foreach (var p in pts)
                if (c1.ContainsAngleOf(p, tol) && c2.ContainsAngleOf(p, tol)) yield return p;
        }

        // signed area test in the XY plane (shoelace)
        public static bool IsClockwise(IList<Point3D> points)
        {
            double area = 0;
            for (int i = 0; i < points.Count; i++)
            {
                var p = points[i];
                var q = points[(i + 1) % points.Count];
                area += p.X * q.Y - q.X * p.Y;
            }
            return area < 0;
        }
    }
}
