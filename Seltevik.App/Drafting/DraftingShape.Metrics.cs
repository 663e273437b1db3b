using devDept.Geometry;
using Seltevik.Core.Data;

namespace Seltevik.App.Drafting
{
    public partial class DraftingShape
    {
        /// <summary>
        /// Points the lengths of two edges are measured to at the bend between them: [0] the end of the
        /// edge before, [1] the start of the edge after (the virtual sharp for bends below 90°).
        /// </summary>
        public static Point3D[] GetMetricsPoint(BendLine before, BendLine after, double radius, double angleInRadians, double offset)
        {
            // Either edge missing gives an empty array, so callers that index [0] or [1] have to
            // check the length first.
            if (before == null || after == null)
                return new Point3D[0];

            // The bend's setback plus the extra offset; both points move this far along their own
            // edge.
            double dist = ProfileHelper.GetLineOffset(angleInRadians, radius) + offset;

            Vector3D dirBefore = new Vector3D(before.StartPoint, before.EndPoint);
            dirBefore.Normalize();
            Vector3D dirAfter = new Vector3D(after.StartPoint, after.EndPoint);
            dirAfter.Normalize();

            // [0] goes forward past the end of the edge before and [1] goes backward before the
            // start of the edge after, by the same distance.
            return new[] { before.EndPoint + dirBefore * dist, after.StartPoint - dirAfter * dist };
        }

        /// <summary>
        /// The bend of the drafting radius from the edge ending in lastProfilePoint (the first edge, run backwards,
        /// when inserting before the profile) to an edge leaving it along nextDir; null without an edge or a turn.
        /// </summary>
        protected BendArc GetDraftingArc(Vector3D nextDir)
        {
            if (DraftingList.Count == 0 || nextDir.Length < 1e-9)
                return null;

            BendLine last = GetLastLine();
            Vector3D dir = _reverseInsert ? new Vector3D(last.EndPoint, last.StartPoint) : new Vector3D(last.StartPoint, last.EndPoint);
            dir.Normalize();
            double lastAngle = dir.AngleInXY;
            // IEEERemainder folds the turn into [-π, π], so a change from 170° to -170° reads as
            // +20°, not -340°.
            double angle = System.Math.IEEERemainder(nextDir.AngleInXY - lastAngle, 2 * System.Math.PI);
            // A straight continuation has no bend to draw.
            if (System.Math.Abs(angle) < 1e-6)
                return null;

            // as the outline builds its bends: the arc leaves the edge where it is cut back by the bend's offset
            Vector3D normal = angle > 0 ? new Vector3D(-dir.Y, dir.X, 0) : new Vector3D(dir.Y, -dir.X, 0);
            // Back along the edge by the setback, then one radius to the side of the turn: left
            // for a positive turn, right for a negative one.
            Point3D center = lastProfilePoint - dir * ProfileHelper.GetLineOffset(angle, bendingRadius) + normal * bendingRadius;
            // The direction from the center to the tangent point, perpendicular to the edge.
            double start = lastAngle + (angle > 0 ? -System.Math.PI / 2 : System.Math.PI / 2);
            BendArc arc = new BendArc(center, bendingRadius, start, start + angle);
            arc.IsPositiv = angle > 0;
            return arc;
        }
    }
}
