/*
 * Collects curve entities from an Eyeshot entity list and chains them into contours by matching
 * endpoints. ExtractCurves produces the kind of list the two contour methods take as allCurves.
 * ExtractClosedContour follows the chain forward from the start curve and falls back to the start
 * curve alone when no loop closes. ExtractConnectedContour grows the chain from both ends within a
 * 0.1 distance tolerance and returns whatever is attached, whether closed or not.
 */
using System.Collections.Generic;
using devDept.Eyeshot.Entities;

namespace Seltevik.App.Core
{
    public class CurveHelpers
    {
        /// <summary>
        /// A null or empty layerName accepts curves on every layer. Any other value keeps only
        /// curves whose LayerName matches exactly.
        /// </summary>
        public static List<ICurve> ExtractCurves(devDept.Eyeshot.EntityList entitys, string layerName = "")
        {
            var result = new List<ICurve>();
            for (int i = 0; i < entitys.Count; i++)
                if (entitys[i] is ICurve && (layerName == null || layerName == "" || layerName == entitys[i].LayerName))
                    result.Add((ICurve)entitys[i]);
            return result;
        }

        public static List<ICurve> ExtractClosedContour(ICurve start, List<ICurve> allCurves)
        {
            var result = new List<ICurve>();

            result.Add(start);
            var current = start.EndPoint;
            var target = start.StartPoint;
            bool found = true;
            // Each pass looks for an unused curve touching the current open end and advances to
            // that curve's far end. The loop stops when the chain returns to the start point or a
            // pass finds nothing.
            while (current != target & found)
            {
                found = false;
                for (int i = 0; i < allCurves.Count; i++)
                {
                    if (start != allCurves[i] && (allCurves[i].StartPoint == current || allCurves[i].EndPoint == current))
                    {
                        var dup = result.Find(x => x == allCurves[i]);
                        if (dup == null)
                        {
                            // Curves may be stored in either direction, so the walk continues from
                            // whichever end did not match.
                            current = allCurves[i].StartPoint == current ? allCurves[i].EndPoint : allCurves[i].StartPoint;
                            result.Add(allCurves[i]);
                            found = true;
                            break;
                        }
                    }
                }
            }

            // A chain that never reaches the start point is discarded, so callers get either a
            // closed loop or just the start curve.
            if (current != target)
            {
                // Not closed
                result.Clear();
                result.Add(start);
            }

            return result;
        }

        public static List<ICurve> ExtractConnectedContour(ICurve start, List<ICurve> allCurves)
        {
            var result = new List<ICurve>();

            result.Add(start);
            var current = start.EndPoint;
            var target = start.StartPoint;
            // The outer loop repeats the full scan once per curve, so curves listed before the
            // piece they attach to are still picked up on a later pass.
            for (int j = 0; j < allCurves.Count; j++)
            for (int i = 0; i < allCurves.Count; i++)
            {
                var dup = result.Find(x => x == allCurves[i]);
                if (start != allCurves[i] && dup == null)
                {
                    // Attaching at the current end takes priority. Only a curve not touching that
                    // end is tried against the other end, target. Both ends then move to the
                    // attached curve's far end.
                    if (current.DistanceTo(allCurves[i].StartPoint) < 0.1 || current.DistanceTo(allCurves[i].EndPoint) < 0.1)
                    {
                        result.Add(allCurves[i]);
                        if (current.DistanceTo(allCurves[i].StartPoint) < 0.1)
                            current = allCurves[i].EndPoint;
                        else
                            current = allCurves[i].StartPoint;
                    }

                    else if (target.DistanceTo(allCurves[i].StartPoint) < 0.1 || target.DistanceTo(allCurves[i].EndPoint) < 0.1)
                    {
                        result.Add(allCurves[i]);
                        if (target.DistanceTo(allCurves[i].StartPoint) < 0.1)
                            target = allCurves[i].EndPoint;
                        else
                            target = allCurves[i].StartPoint;
                    }
                }
            }

            return result;
        }
    }
}
