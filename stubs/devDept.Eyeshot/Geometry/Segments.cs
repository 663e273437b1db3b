// Stand-in for Eyeshot's devDept.Geometry.Segment2D/Segment3D and Interval: real segment distances and parameter ranges.
namespace devDept.Geometry
{
    public class Segment2D
    {
        public Point2D P0 { get; set; }
        public Point2D P1 { get; set; }

        public Segment2D(Point2D p0, Point2D p1)
        {
            P0 = p0;
            P1 = p1;
        }

        public double DistanceTo(Point2D p)
        {
            double dx = P1.X - P0.X, dy = P1.Y - P0.Y;
            double l2 = dx * dx + dy * dy;
            double t = l2 == 0 ? 0 : Math.Max(0, Math.Min(1, ((p.X - P0.X) * dx + (p.Y - P0.Y) * dy) / l2));
            return p.DistanceTo(new Point2D(P0.X + t * dx, P0.Y + t * dy));
        }
    }

    public class Segment3D
    {
        public Point3D P0 { get; set; }
        public Point3D P1 { get; set; }

        public Segment3D(Point3D p0, Point3D p1)
        {
            P0 = p0;
            P1 = p1;
        }
    }

    public class Interval
    {
        public double t0 { get; set; }
        public double t1 { get; set; }

        public Interval(double t0, double t1)
        {
            this.t0 = t0;
            this.t1 = t1;
        }

        // parameter at a fraction (0..1) of the interval
        public double ParameterAt(double fraction) => t0 + fraction * (t1 - t0);
    }
}
