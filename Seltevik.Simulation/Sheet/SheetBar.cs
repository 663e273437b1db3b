/*
 * Models a straight stretch of sheet as a rectangle of four lines: long edges _a1 and _a2 and end
 * caps _b1 and _b2, stored by key in the inherited entity collection. Bend marker lines sit beside
 * them under BEND keys. IsBendPos, Split and the extent methods test or cut the rectangle against
 * the vertical line x = 0. Reduce shortens the bar by the growth of a neighbouring SheetArc's
 * length and records the vector toward that arc, while CreateMeasure builds a linear dimension
 * along _a1.
 */
using Seltevik.Core.Util;

using devDept.Eyeshot.Entities;
using devDept.Geometry;

using Vector2D = Seltevik.Core.Util.Vector2D;

namespace Seltevik.Simulation.Sheet;

[Serializable]
public class SheetBar : SheetSegment
{
    /// <summary>
    /// yAxis is the line x = 0 from y = 1000 to -1000 that IsBendPos tests crossings against.
    /// </summary>
    private Line _a1, _b1, _a2, _b2, yAxis;
    private Point3D _p1, _p2;

    public Vector2D MoveDir { get; private set; }

    private LinearDim? dim;
    /// <summary>
    /// Arc length already subtracted by Reduce, so each call removes only the growth since the last
    /// one.
    /// </summary>
    double reduction;

    public SheetBar(double length, double thickness, double yOffset = 0)
    {
        OffsetY = yOffset;
        Length = length;
        Thickness = thickness;

        // Vertical line
        yAxis = new Line(0, 1000, 0, -1000);

        // The rectangle runs from x = 0 leftward to -length: _a1 along y = yOffset, _a2 along
        // yOffset+thickness, _b1 closing the x = 0 end and _b2 the far end.
        _a1 = new Line(Plane.XY, 0, 0 + yOffset, -length, 0 + yOffset);
        _b1 = new Line(Plane.XY, 0, 0 + yOffset, 0, thickness + yOffset);
        _a2 = new Line(Plane.XY, 0, thickness + yOffset, -length, thickness + yOffset);
        _b2 = new Line(Plane.XY, -length, thickness + yOffset, -length, 0 + yOffset);

        _p1 = new Point3D(0, thickness / 2);
        _p2 = new Point3D(-length, thickness / 2);
        _entities.Add("a1", _a1);
        _entities.Add("b1", _b1);
        _entities.Add("a2", _a2);
        _entities.Add("b2", _b2);
    }

    public Entity[] GetBendEntity()
    {
        return _entities.Where(e => e.Key.StartsWith("BEND")).Select(e => e.Value).ToArray();
    }

    public SheetBar(Point3D from, Point3D to)
    {
        // v2 is the direction turned a quarter turn clockwise and as long as the segment; the two
        // long edges are offset by it to either side.
        Vector3D v = new Vector3D(from, to);
        Vector3D v2 = new Vector3D(v.Y, -v.X);
        _a1 = new Line(from + v2, to + v2);
        _a2 = new Line(from - v2, to - v2);

        _b1 = new Line(_a1.StartPoint, _a2.StartPoint);
        _b2 = new Line(_a1.EndPoint, _a2.EndPoint);

        _entities.Add("a1", _a1);
        _entities.Add("b1", _b1);
        _entities.Add("a2", _a2);
        _entities.Add("b2", _b2);
    }

    public void AddBendPos(double[] pos, double position)
    {
        for (int i = 0; i < pos.Length; i++)
        {
            // Each marker is vertical at pos[i] left of _a1's start and overhangs the sheet by 1
            // above and below; keys restart at BEND0 on every call.
            Line l1 = new Line(_a1.StartPoint.X - pos[i], -1, (_a1.StartPoint.X - pos[i]), Thickness + 1);

            _entities.Add($"BEND{i}", l1);
        }
    }

    private void ShortenLine(Line l)
    {
        // Moves whichever end lies at negative X onto x = 0, checking the start first, and throws
        // when neither does.
        if (l.StartPoint.X < 0)
        {
            l.StartPoint.X = 0;
        }
        else if (l.EndPoint.X < 0)
        {
            l.EndPoint.X = 0;
        }
        else
            throw new Exception("Invalid line in shorten line");
    }

    public void Reduce(SheetArc arc)
    {
        // Arc lengths 3 then 5 over two calls subtract 3 and then 2, so Length drops by 5 in
        // total.
        double l = arc.Length - reduction;
        reduction = arc.Length;
        Length -= l;

        // End points stay fixed; both long edges get start points Length away from them along
        // _a1's direction, and _b1 is rebuilt between those starts.
        Vector2D v1 = new Vector2D(_a1.EndPoint.X, _a1.EndPoint.Y, _a1.StartPoint.X, _a1.StartPoint.Y);
        v1 = VectorUtil.Normalize(v1) * Length;
        _a1.StartPoint.X = _a1.EndPoint.X + v1.X;
        _a1.StartPoint.Y = _a1.EndPoint.Y + v1.Y;
        _a1.StartPoint.Z = 0;

        _a2.StartPoint.X = _a2.EndPoint.X + v1.X;
        _a2.StartPoint.Y = _a2.EndPoint.Y + v1.Y;
        _a2.StartPoint.Z = 0;

        _b1.StartPoint.X = _a1.StartPoint.X;
        _b1.StartPoint.Y = _a1.StartPoint.Y;
        _b1.StartPoint.Z = 0;

        _b1.EndPoint.X = _a2.StartPoint.X;
        _b1.EndPoint.Y = _a2.StartPoint.Y;
        _b1.EndPoint.Z = 0;

        _a1.Regen(0.001);
        _a2.Regen(0.001);
        _b1.Regen(0.001);

        // Vector between _a2's new start and the arc's inner start; GetMoveDir computes the same
        // without changing the bar.
        MoveDir = new Vector2D(_a2.StartPoint.X, _a2.StartPoint.Y, arc.Inner.StartPoint.X, arc.Inner.StartPoint.Y);
    }

    public Vector2D GetMoveDir(SheetArc arc)
    {
        return new Vector2D(_a2.StartPoint.X, _a2.StartPoint.Y, arc.Inner.StartPoint.X, arc.Inner.StartPoint.Y);
    }

    public SheetSegment Split()
    {
        double l = 0;

        // Cuts off the part at negative X: with _b1 at x = -4 and Length 10, l is 4, the bar keeps
        // 6 and a new 4-long bar is returned; throws if neither cap is left of 0.
        if (_b1.StartPoint.X < 0)
        {
            l = -_b1.StartPoint.X;

            _b1.StartPoint.X = 0;
            _b1.EndPoint.X = 0;
            _b1.StartPoint.Z = 0;
            _b1.EndPoint.Z = 0;
        }
        else if (_b2.StartPoint.X < 0)
        {
            l = -_b2.StartPoint.X;

            _b2.StartPoint.X = 0;
            _b2.EndPoint.X = 0;
            _b2.StartPoint.Z = 0;
            _b2.EndPoint.Z = 0;
        }
        else
        {
            throw new Exception("Invalid split position");
        }

        ShortenLine(_a1);
        ShortenLine(_a2);

        _a1.Regen(0.001);
        _a2.Regen(0.001);
        _b1.Regen(0.001);
        _b2.Regen(0.001);

        Length -= l;
        // The cut piece starts at the lower Y of _b1.
        return new SheetBar(l, Thickness, Math.Min(_b1.StartPoint.Y, _b1.EndPoint.Y));
    }

    public Entity[] RemoveBendLine()
    {
        // Returns the BEND lines that no longer cross _a1; they stay in the collection.
        return _entities.Where(e => e.Key.StartsWith("BEND")).Select(e => e.Value).Where(e => ((Line)e).IntersectWith(_a1, 0, true).Length == 0).ToArray();
    }

    public override bool IsBendPos(out double offset)
    {
        offset = 0;

        // With an edge lying on y = 0 (to 3 decimals), the bar is at a bend position only if _a1
        // crosses x = 0.
        if ((Math.Round(_a1.StartPoint.Y, 3) == 0 && Math.Round(_a1.EndPoint.Y, 3) == 0) || (Math.Round(_a2.StartPoint.Y, 3) == 0 && Math.Round(_a2.EndPoint.Y, 3) == 0))
        {
            return _a1.IntersectWith(yAxis, 0, true).Length > 0;
        }
        else if ((Math.Round(_a1.StartPoint.Y, 3) == Math.Round(_a1.EndPoint.Y, 3)) && (Math.Abs(_a1.EndPoint.Y) < Thickness) && _a1.IntersectWith(yAxis, 0, true).Length > 0)
        {
            // Reached when _a1 is horizontal within Thickness of y = 0 and crosses x = 0: _a1 at y
            // = -0.5 and _a2 at 1.5 give offset 0.5 and true; offset 0 reports false.
            if ((_a1.StartPoint.Y < 0 || _a2.StartPoint.Y < 0) || (_a1.StartPoint.Y > 0 && _a2.StartPoint.Y > 0))
            {
                offset = -Math.Min(_a1.StartPoint.Y, _a2.StartPoint.Y);
            }

            if (offset == 0)
                return false;

            return true;
        }
        return false;
    }

    public void CreateMeasure(double offsetL, double offsetR)
    {
        _dim.Clear();

        Vector3D dir = _a1.Direction;
        dir.Normalize();
        // Measured points are pulled inward, offsetR from _a1's start and offsetL from its end, so
        // a 50-long edge with offsets 5 and 3 shows 42.0.
        Point3D pA = (Point3D)_a1.StartPoint.Clone() + dir * offsetR;
        Point3D pB = (Point3D)_a1.EndPoint.Clone() - dir * offsetL;

        Line m = new Line(pA, pB);

        Plane p = (Plane)Plane.XY.Clone();
        // Angles of π/2 or more are turned back by π before the plane is rotated.
        if (_a1.Direction.AngleInXY < Math.PI / 2)
            p.Rotate(_a1.Direction.AngleInXY, Vector3D.AxisZ);
        else
            p.Rotate((_a1.Direction.AngleInXY - Math.PI), Vector3D.AxisZ);
        // The dimension line sits 10 units off _a1's midpoint along the edge's left normal.
        Vector3D v = new Vector3D(-_a1.Direction.Y, _a1.Direction.X);
        v.Normalize();
        v *= 10;

        if (pB.X == 0)
            dim = new LinearDim(p, pA, pB, _a1.MidPoint + v, 5);
        else
            dim = new LinearDim(p, pA, pB, _a1.MidPoint + v, 5);
        dim.ArrowheadSize = 2;
        dim.TextOverride = $"{m.Length():0.0}";
        _dim.Add("dim1", dim);
    }

    public override double MaxX()
    {
        // Counts only long-edge end points above y = 0 and returns double.MinValue when there are
        // none.
        double res = double.MinValue;

        if (_a1.StartPoint.Y > 0 && _a1.StartPoint.X > res)
            res = _a1.StartPoint.X;
        if (_a1.EndPoint.Y > 0 && _a1.EndPoint.X > res)
            res = _a1.EndPoint.X;
        if (_a2.StartPoint.Y > 0 && _a2.StartPoint.X > res)
            res = _a2.StartPoint.X;
        if (_a2.EndPoint.Y > 0 && _a2.EndPoint.X > res)
            res = _a2.EndPoint.X;
        return res;
    }

    public override double MinX()
    {
        double res = double.MaxValue;

        if (_a1.StartPoint.X < res)
            res = _a1.StartPoint.X;
        if (_a1.EndPoint.X < res)
            res = _a1.EndPoint.X;
        if (_a2.StartPoint.X < res)
            res = _a2.StartPoint.X;
        if (_a2.EndPoint.X < res)
            res = _a2.EndPoint.X;
        return res;
    }

    public override double MaxX2()
    {
        // Unlike MaxX, every long-edge end point counts, whatever its Y.
        double res = double.MinValue;

        if (_a1.StartPoint.X > res)
            res = _a1.StartPoint.X;
        if (_a1.EndPoint.X > res)
            res = _a1.EndPoint.X;
        if (_a2.StartPoint.X > res)
            res = _a2.StartPoint.X;
        if (_a2.EndPoint.X > res)
            res = _a2.EndPoint.X;
        return res;
    }

    public double MaxY()
    {
        // Returns whichever of the largest and smallest Y lies farther from 0, the largest on a
        // tie: Ys -3, -3, 1, 1 give -3.
        double result = double.MinValue;
        double l4 = double.MaxValue;
        if (_a1.StartPoint.Y > result)
            result = _a1.StartPoint.Y;
        if (_a1.StartPoint.Y < l4)
            l4 = _a1.StartPoint.Y;

        if (_a1.EndPoint.Y > result)
            result = _a1.EndPoint.Y;
        if (_a1.EndPoint.Y < l4)
            l4 = _a1.EndPoint.Y;

        if (_a2.StartPoint.Y > result)
            result = _a2.StartPoint.Y;
        if (_a2.StartPoint.Y < l4)
            l4 = _a2.StartPoint.Y;

        if (_a2.EndPoint.Y > result)
            result = _a2.EndPoint.Y;
        if (_a2.EndPoint.Y < l4)
            l4 = _a2.EndPoint.Y;

        if (Math.Abs(l4) > Math.Abs(result))
            return l4;

        return result;
    }

    public bool IsStraight()
    {
        // Not horizontal
        if (_a1.StartPoint.Y != _a1.EndPoint.Y)
            return false;

        // Not on either the top or bottom
        if (_a1.StartPoint.Y != 0 && _a2.StartPoint.Y != 0)
            return false;

        // Both tests use exact equality, and only the edges' start Y values are compared with 0.
        return true;
    }

    public double GetBiggestY()
    {
        // Uses end points only: if either Y is negative the lower is returned (-1 and 2 give -1),
        // otherwise the higher.
        if (_a1.EndPoint.Y < 0 || _a2.EndPoint.Y < 0)
        {
            return Math.Min(_a1.EndPoint.Y, _a2.EndPoint.Y);
        }

        return Math.Max(_a1.EndPoint.Y, _a2.EndPoint.Y);
    }
}
