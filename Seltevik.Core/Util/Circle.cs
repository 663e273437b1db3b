/*
 * Represents a circle by centre and radius and finds the points where two circles meet.
 */
namespace Seltevik.Core.Util
{
    public class Circle
    {
        public PointD Center { get; set; }
        public double Radius { get; set; }

        public Circle(PointD center, double r)
        {
            Center = center;
            Radius = r;
        }

        // intersection points of two circles, the one left of the line between the centres first; none if they do not cross
        public PointD[] IntersectWith(Circle c)
        {
            double d = Center.DistanceTo(c.Center);
            // Concentric circles, circles too far apart and one circle lying inside the other all
            // give no points.
            if (d == 0 || d > Radius + c.Radius || d < Math.Abs(Radius - c.Radius))
                return new PointD[0];

            // a is the distance from this centre to the chord midpoint and h is half the chord.
            // For example, centres (0,0) and (8,0), both with radius 5, give d=8, a=4, h=3 and the
            // points (4,3) then (4,-3).
            double a = (Radius * Radius - c.Radius * c.Radius + d * d) / (2 * d);
            // Math.Max keeps rounding from taking the root of a tiny negative number.
            double h = Math.Sqrt(Math.Max(0, Radius * Radius - a * a));
            double dx = (c.Center.X - Center.X) / d;
            double dy = (c.Center.Y - Center.Y) / d;
            double mx = Center.X + a * dx;
            double my = Center.Y + a * dy;

            if (h == 0)
                return new PointD[] { new PointD(mx, my) };
            return new PointD[] { new PointD(mx - h * dy, my + h * dx), new PointD(mx + h * dy, my - h * dx) };
        }
    }
}
