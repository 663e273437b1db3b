using System;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace Seltevik.App.Drafting
{
    public partial class OutlineCreator
    {
        /// <summary>
        /// Builds the outline of the profile's sequence, beginning at the given point (null: where the drawing begins).
        /// </summary>
        public void Execute(Point3D start)
        {
            var sequence = Profile.Sequence;

            // Null start means the start of the first drafted entity, or the origin when nothing
            // is drafted.
            if (start == null)
                start = Model.DraftingList.Count > 0 ? (Model.DraftingList[0] as ICurve).StartPoint : new Point3D(0, 0);

            // Both sides start at the same point; AddLines derives side [1] by offsetting side
            // [0].
            p[0] = start;
            p[1] = start;
            lastAngle = 0;

            for (int i = 0; i < sequence.Count; i++)
            {
                var step = sequence[i];
                var next = i + 1 < sequence.Count ? sequence[i + 1] : null;

                // Each straight is shortened by the setback of the bend before it and of the bend
                // after it. The first step and disabled bends cut nothing. Example: length 100
                // with setbacks 2 and 3 gives a line of 95.
                offsetBegin = i > 0 && step.Enabled ? GetLineOffset(step.Angle, step.GetArcType()) : 0;
                offsetEnd = next != null && next.Enabled ? GetLineOffset(next.Angle, next.GetArcType()) : 0;

                HandleSequenceStep(step, next == null);
            }
        }

        /// <summary>
        /// The arc joining two lines offset from a bend of the outline: concentric with the bend, touching both lines.
        /// </summary>
        public BendArc GetArc(BendLine currentLine, BendLine nextLine, int side, bool isOuter, BendArc arc, double dist)
        {
            // Keeps the bend's center; the radius is the distance to the foot on the current line,
            // so both lines are taken to lie at equal distance from it.
            Point3D center = arc.Center;
            Point3D start = ClosestOnLine(currentLine, center);
            Point3D end = ClosestOnLine(nextLine, center);
            double radius = center.DistanceTo(start);

            double startAngle = Math.Atan2(start.Y - center.Y, start.X - center.X);
            double endAngle = Math.Atan2(end.Y - center.Y, end.X - center.X);

            // same orientation as the bend arcs of the outline: from the current line to the next one
            if (arc.IsPositiv)
                while (endAngle < startAngle) endAngle += 2 * Math.PI;
            else
                while (endAngle > startAngle) endAngle -= 2 * Math.PI;

            // The sweep now follows the bend. Example: start 350°, end 10°, positive bend gives
            // end 370°, a 20° sweep.
            BendArc result = new BendArc(center, radius, startAngle, endAngle);
            result.ID = arc.ID;
            result.IsPositiv = arc.IsPositiv;
            return result;
        }

        /// <summary>
        /// Projection onto the infinite line through the segment, not clamped to its ends.
        /// </summary>
        private static Point3D ClosestOnLine(BendLine line, Point3D point)
        {
            Vector3D dir = new Vector3D(line.StartPoint, line.EndPoint);
            dir.Normalize();
            Vector3D toPoint = new Vector3D(line.StartPoint, point);
            double t = toPoint.X * dir.X + toPoint.Y * dir.Y + toPoint.Z * dir.Z;
            return line.StartPoint + dir * t;
        }
    }
}
