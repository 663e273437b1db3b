/*
 * Models sheet bent into one arc from the origin down to y = -width that bulges height along X,
 * toward +X when isUp and -X otherwise.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;

using Vector2D = Seltevik.Core.Util.Vector2D;

namespace Seltevik.Simulation.Sheet;

[Serializable]
public class SheetCurve : SheetSegment
{
    public Arc Inner { get; private set; }

    public Arc Outer { get; private set; }

    public SheetCurve(double thickness, double width, double height, bool isUp)
    {
        double dir = isUp ? 1 : -1;
        Point3D p1 = new Point3D(0, 0);
        Point3D p2 = new Point3D(dir * height, -width / 2);
        Point3D p3 = new Point3D(0, -width);

        Outer = new Arc(p1, p2, p3, true);

        // Inner runs through points one thickness farther out at both ends and the apex.
        p1 = new Point3D(0, thickness);
        p2 = new Point3D(dir * (height + thickness), -width / 2);
        p3 = new Point3D(0, -width - thickness);

        Inner = new Arc(p1, p2, p3, true);

        _entities.Add("outer", Outer);
        _entities.Add("inner", Inner);
    }

    public Vector2D GetMoveDir(SheetArc arc)
    {
        // Vector from Outer's start to the arc's inner start.
        return new Vector2D(Outer.StartPoint.X, Outer.StartPoint.Y, arc.Inner.StartPoint.X, arc.Inner.StartPoint.Y);
    }
}
