namespace Seltevik.Core.Util
{
    public class LineSegment
    {
        public PointD Start { get; set; }
        public PointD End { get; set; }

        public Vector2D Vector => new Vector2D(Start, End);

        public double Length => Start.DistanceTo(End);

        public LineSegment(PointD start, PointD end)
        {
            Start = start;
            End = end;
        }

        public LineSegment(double x1, double y1, double x2, double y2) : this(new PointD(x1, y1), new PointD(x2, y2))
        {
        }

        // rotates the end point around the start point, counterclockwise by rad
        public void RotateStartPoint(double rad)
        {
            // The length stays the same and only the direction changes. Example: (0,0)-(1,0)
            // rotated by PI/2 ends at (0,1).
            End = VectorUtil.Rotate(Vector, rad) + Start;
        }

        // signed angle in rad from the direction of this segment to the direction of the other
        public double AngleBetweenDir(LineSegment other)
        {
            return VectorUtil.AngleDir(Vector, other.Vector);
        }

        // lengthens the segment at its end by delta
        public void OffsetEnd(double delta)
        {
            // A negative delta shortens the segment. A zero-length segment stays unchanged,
            // because Normalize returns a zero vector.
            End = VectorUtil.Normalize(Vector) * delta + End;
        }
    }
}
