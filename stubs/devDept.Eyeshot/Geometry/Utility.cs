// Stand-in for Eyeshot's devDept.Geometry.Utility: the real unit conversion, orientation, convex hull and curve-joining functions the project calls.
using devDept.Eyeshot.Entities;

namespace devDept.Geometry
{
    public enum linearUnitsType { Unitless, Millimeters, Centimeters, Meters, Inches, Feet }

    public static class Utility
    {
        private static double Millimeters(linearUnitsType units) => units switch
        {
            linearUnitsType.Inches => 25.4,
            linearUnitsType.Feet => 304.8,
            linearUnitsType.Centimeters => 10,
            linearUnitsType.Meters => 1000,
            _ => 1,
        };

        // factor that turns a length in 'from' units into 'to' units
        public static double GetLinearUnitsConversionFactor(linearUnitsType from, linearUnitsType to) => Millimeters(from) / Millimeters(to);

        public static bool IsOrientedClockwise(IList<Point3D> points) => CurveMath.IsClockwise(points);

        // closed convex hull in the XY plane (monotone chain)
        public static LinearPath ConvexHull2D(IList<Point2D> points)
        {
            var sorted = points.Distinct(new XYComparer()).OrderBy(p => p.X).ThenBy(p => p.Y).ToList();
            if (sorted.Count < 3) return new LinearPath(sorted.Select(p => new Point3D(p.X, p.Y)).ToList());
            Func<Point2D, Point2D, Point2D, double> cross = (o, a, b) => (a.X - o.X) * (b.Y - o.Y) - (a.Y - o.Y) * (b.X - o.X);
            var hull = new List<Point2D>();
            foreach (var pass in new[] { sorted, Enumerable.Reverse(sorted).ToList() })
            {
                int start = hull.Count;
                foreach (var p in pass)
                {
                    while (hull.Count >= start + 2 && cross(hull[hull.Count - 2], hull[hull.Count - 1], p) <= 0) hull.RemoveAt(hull.Count - 1);
                    hull.Add(p);
                }
                hull.RemoveAt(hull.Count - 1);
            }
            hull.Add(hull[0]);
            return new LinearPath(hull.Select(p => new Point3D(p.X, p.Y)).ToList());
        }

        // joins curves that touch end to end into composite curves; curves that join nothing stay as they are
        public static ICurve[] GetConnectedCurves(IList<ICurve> curves, double tolerance = 1e-6)
        {
            var left = curves.ToList();
            var result = new List<ICurve>();
            while (left.Count > 0)
            {
                var chain = new List<ICurve> { left[0] };
                left.RemoveAt(0);
                bool grown = true;
                while (grown)
                {
                    grown = false;
                    for (int i = 0; i < left.Count; i++)
                    {
                        var c = left[i];
                        var end = chain[chain.Count - 1].EndPoint;
                        var start = chain[0].StartPoint;
                        if (c.StartPoint.DistanceTo(end) <= tolerance) chain.Add(c);
                        else if (c.EndPoint.DistanceTo(end) <= tolerance) { c.Reverse(); chain.Add(c); }
                        else if (c.EndPoint.DistanceTo(start) <= tolerance) chain.Insert(0, c);
                        else if (c.StartPoint.DistanceTo(start) <= tolerance) { c.Reverse(); chain.Insert(0, c); }
                        else continue;
                        left.RemoveAt(i);
                        grown = true;
                        break;
                    }
                }
                result.Add(chain.Count == 1 ? chain[0] : new CompositeCurve(chain));
            }
            return result.ToArray();
        }

        private class XYComparer : IEqualityComparer<Point2D>
        {
            public bool Equals(Point2D a, Point2D b) => a.X == b.X && a.Y == b.Y;
            public int GetHashCode(Point2D p) => HashCode.Combine(p.X, p.Y);
        }
    }
}
