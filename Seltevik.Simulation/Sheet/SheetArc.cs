/*
 * Models a bent zone of sheet as two concentric arcs one Thickness apart. Bend sets Angle, the
 * mid-thickness Length and both arcs. It places the centre above or below the sheet by the angle's
 * sign, and stores in MeasureOffset the X where tangents at the larger arc's ends meet. MinX and
 * MaxX need an earlier Bend with a nonzero angle.
 */
using Seltevik.Core.Util;

using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace Seltevik.Simulation.Sheet;

[Serializable]
public class SheetArc : SheetSegment
{
    /// <summary>
    /// Degrees; at 0, Bend leaves Inner and Outer unset.
    /// </summary>
    public double Angle { get; private set; }

    public Arc Inner { get; private set; }

    public Arc Outer { get; private set; }

    public double MeasureOffset { get; private set; }

    public SheetArc(double thickness, double yOffset = 0)
    {
        OffsetY = yOffset;
        Thickness = thickness;

        Angle = 0;
        Length = 0;
    }

    public void Bend(double angle, double radius)
    {
        Angle = angle;

        double df = radius+Thickness/2, c = -(radius-1.5)/2;
        c = 0;
        // Radius 2, thickness 2, angle 90 gives (2 + 1) · π/2 ≈ 4.71.
        Length = Math.Abs(df * MathUtil.Deg2Rad(angle));

        if (Angle < 0)
        {
            // Clearing lets a repeated Bend replace the stored arcs instead of adding to them.
            _entities.Clear();
            // The centre is radius+Thickness above OffsetY, so the larger arc bottoms out at
            // OffsetY; both arcs sweep from 3π/2+angle to the bottom point 3π/2.
            Inner = new Arc(new Point3D(c, radius + Thickness + OffsetY), radius,
                3 * Math.PI / 2 + MathUtil.Deg2Rad(angle),
                3 * Math.PI / 2);
            Outer = new Arc(new Point3D(c, radius + Thickness + OffsetY), radius + Thickness,
                3 * Math.PI / 2 + MathUtil.Deg2Rad(angle),
                3 * Math.PI / 2);

            Inner.Regen(0.001);
            Outer.Regen(0.001);

            Point3D[] pts;
            if (Angle > -90)
            {
                // End tangents stretched 1000 units become lines whose crossing is the corner.
                var p = Outer.StartPoint + Outer.StartTangent * 1000;
                var l1 = new Line(Outer.StartPoint.X, Outer.StartPoint.Y, p.X, p.Y);
                p = Outer.EndPoint + Outer.EndTangent * -1000;
                var l2 = new Line(Outer.EndPoint.X, Outer.EndPoint.Y, p.X, p.Y);

                pts = l1.IntersectWith(l2, 0, true);
            }
            else
            {
                // From -90 degrees on, the corner is fixed at x = -(radius+Thickness).
                pts = new Point3D[] { new Point3D(-radius - Thickness, 0) };
            }

            if (pts.Length > 0)
            {
                // With no crossing, MeasureOffset keeps its value from the previous Bend.
                MeasureOffset = pts[0].X;
            }

            _entities.Add("outer", Outer);
            _entities.Add("inner", Inner);
        }
        else if (Angle > 0)
        {
            _entities.Clear();
            // Centre is radius below OffsetY and the arcs rise from the top point π/2; here Outer
            // has the smaller radius.
            Outer = new Arc(new Point3D(c, -radius + OffsetY), radius,
                Math.PI / 2,
                Math.PI / 2 + MathUtil.Deg2Rad(angle));
            Inner = new Arc(new Point3D(c, -radius + OffsetY), radius + Thickness,
                Math.PI / 2 + MathUtil.Deg2Rad(angle),
                Math.PI / 2);

            Inner.Regen(0.001);
            Outer.Regen(0.001);

            Point3D[] pts;
            if (Angle < 90)
            {
                var p = Inner.StartPoint + Inner.StartTangent * 1000;
                var l1 = new Line(Inner.StartPoint.X, Inner.StartPoint.Y, p.X, p.Y);
                p = Inner.EndPoint + Inner.EndTangent * -1000;
                var l2 = new Line(Inner.EndPoint.X, Inner.EndPoint.Y, p.X, p.Y);

                pts = l1.IntersectWith(l2, 0, true);
            }
            else
            {
                pts = new Point3D[] { new Point3D(-radius - Thickness, Thickness) };
            }

            if (pts.Length > 0)
            {
                MeasureOffset = pts[0].X;
            }

            _entities.Add("outer", Outer);
            _entities.Add("inner", Inner);
        }
    }

    public override double MinX()
    {
        double res = double.MaxValue;

        if (Inner.BoxMin.X < res)
            res = Inner.BoxMin.X;
        if (Outer.BoxMin.X < res)
            res = Outer.BoxMin.X;

        return res;
    }

    public override double MaxX()
    {
        double res = double.MinValue;

        if (Inner.BoxMax.X > res)
            res = Inner.BoxMax.X;
        if (Outer.BoxMax.X > res)
            res = Outer.BoxMax.X;

        return res;
    }

    public override double MaxX2()
    {
        return MaxX();
    }
}
