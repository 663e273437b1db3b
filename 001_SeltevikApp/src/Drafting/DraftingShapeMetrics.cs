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
            if (before == null || after == null)
                return new Point3D[0];

            double dist = ProfileHelper.GetLineOffset(angleInRadians, radius) + offset;

            Vector3D dirBefore = new Vector3D(before.StartPoint, before.EndPoint);
            dirBefore.Normalize();
            Vector3D dirAfter = new Vector3D(after.StartPoint, after.EndPoint);
            dirAfter.Normalize();

            return new[] { before.EndPoint + dirBefore * dist, after.StartPoint - dirAfter * dist };
        }
    }
}
