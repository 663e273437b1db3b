/*
 * Drafting tools that build a bend profile build on this base, which tracks the pointer and the
 * profile end being extended, snaps input, draws preview geometry and measures segments. Mouse
 * down picks the open end of the shared drafting list nearer the click and stores it in
 * lastProfilePoint and _reverseInsert. Mouse move then snaps the pointer relative to that end, and
 * subclasses read both fields. The static helpers read the drafting list, which the length code
 * expects to hold lines or curves separated by BendArc entries, and turn its entries into
 * BendLines and straight lengths.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Seltevik.Config;
using GalaSoft.MvvmLight;
using Microsoft.Win32;
using Serilog;
using Seltevik.Core.Util;
using Seltevik.Simulation;
using Seltevik.Core;
using System.Security.Cryptography;

using devDept.Eyeshot.Entities;

using System.Windows.Threading;

using devDept.Geometry;
using devDept.Eyeshot;
using devDept.Eyeshot.Control;
using devDept.Graphics;

using Seltevik.PLC;
using Seltevik.Localization;
using System.Windows.Controls;
using Point = System.Drawing.Point;

namespace Seltevik.App.Drafting
{
    public partial class DraftingShape : DraftingState
    {

        /// <summary>
        /// Snapped pointer position in world XY, refreshed on each mouse down and move.
        /// </summary>
        protected Point3D currentPointerPosition = null;
        /// <summary>
        /// Profile end that snapping measures from; while it is null, SnapToPoint returns points
        /// unchanged.
        /// </summary>
        protected Point3D lastProfilePoint = null;

        /// <summary>
        /// True when the start of the profile is being extended; GetLastLine then reads the first
        /// entry instead of the last.
        /// </summary>
        protected bool _reverseInsert = false;
        protected Entity lastEntity = null;

        protected bool isBegin = false;

        protected double bendingRadius = 1.5;
        /// <summary>
        /// Millimetre-to-inch conversion factor, set by the constructor.
        /// </summary>
        protected double inchFactor = 1;

        //return lastProfilePoint for snapping
        public Point3D LastProfilePoint
        {
            get { return lastProfilePoint; }
        }
        public bool WasReverseInsert
        {
            get { return this._reverseInsert; }
        }
        /// <summary>
        /// Marks the view model busy while the tool runs; Stop sets it back to Nothing.
        /// </summary>
        public DraftingShape()
        {
            
            DraftingFunction.ViewModel.SelectedDraftingFunction = Seltevik.App.ViewModels.DraftingFunction.Busy;

            linearUnitsType millimeter = linearUnitsType.Millimeters;
            linearUnitsType inch = linearUnitsType.Inches;
            inchFactor = Utility.GetLinearUnitsConversionFactor(millimeter, inch);
        }
        public override void Stop()
        {
            DraftingFunction.ViewModel.SelectedDraftingFunction = Seltevik.App.ViewModels.DraftingFunction.Nothing;
           
            base.Stop();
        }
        
        /// <summary>
        /// The click is compared with the start of the first line and the end of the last line, and
        /// the nearer one becomes lastProfilePoint; a tie goes to the end. An empty profile has no
        /// end, so the point is only snapped to the 5-unit grid and lastProfilePoint is left as it
        /// was.
        /// </summary>
        public override void HandleMouseDown(Point mousePos)
        {
            Point3D p;
            Model.ScreenToPlane(mousePos, Plane.XY, out p);
            if(DraftingList.Count > 0)
            {
                double distFromBegin = p.DistanceTo(GetEndingLine(true).StartPoint);
                double distFromEnd = p.DistanceTo(GetEndingLine(false).EndPoint);

                if (distFromBegin < distFromEnd)
                {
                    lastProfilePoint = GetEndingLine(true).StartPoint;
                    _reverseInsert = true;
                }
                else
                {
                    lastProfilePoint = GetEndingLine(false).EndPoint;
                    _reverseInsert = false;
                }
                // Snapped after lastProfilePoint is set, so the result is measured from the chosen
                // end.
                currentPointerPosition = SnapToPoint(p);
            }
            else
            {
                _reverseInsert = false;
                currentPointerPosition = SnapToGrid(p);
            }
        }

        public override void HandleMouseMove(Point mousePos)
        {
            Point3D p;


            Model.ScreenToPlane(mousePos, Plane.XY, out p);
            currentPointerPosition = SnapToPoint(p);
        }

        /// <summary>
        /// Approximates the curve by 101 points spaced evenly over its parameter domain and draws
        /// them as one screen-space strip; a null curve draws nothing.
        /// </summary>
        protected void DrawScreenCurve(ICurve curve)
        {
            if (curve == null)
                return;
            Point3D[] p = new Point3D[101];
            for (int i = 0; i <= 100; i++)
                p[i] = Model.WorldToScreen(curve.PointAt(curve.Domain.ParameterAt(i / 100D)));
            Model.RenderContext.DrawLineStrip(p);
        }

        /// <summary>
        /// Two diagonals through p reaching size world units along each axis, so the X scales with
        /// zoom.
        /// </summary>
        protected void DrawCross(Point3D p, float size = 3)
        {
            Point3D[] rect = new Point3D[4];
            rect[0] = Model.WorldToScreen(new Point3D(p.X - size, p.Y + size, p.Z));
            rect[1] = Model.WorldToScreen(new Point3D(p.X + size, p.Y - size, p.Z));
            rect[2] = Model.WorldToScreen(new Point3D(p.X + size, p.Y + size, p.Z));
            rect[3] = Model.WorldToScreen(new Point3D(p.X - size, p.Y - size, p.Z));
            Model.RenderContext.DrawLine(rect[0], rect[1]);
            Model.RenderContext.DrawLine(rect[2], rect[3]);
        }
        protected void DrawLine(Point3D p1, Point3D p2)
        {
            Model.RenderContext.DrawLine(Model.WorldToScreen(p1), Model.WorldToScreen(p2));
        }
        protected void DrawLine(Point2D p1, Point2D p2)
        {

            Point3D pt1 = new Point3D(p1.X, p1.Y);
            Point3D pt2 = new Point3D(p2.X, p2.Y);
            Model.RenderContext.DrawLine(Model.WorldToScreen(pt1), Model.WorldToScreen(pt2));
        }

        /// <summary>
        /// Snaps the segment from lastProfilePoint to the pointer to a 5-degree angle and a length
        /// that is a multiple of 5. A segment at 47 degrees and 12.3 long loses its 2-degree
        /// remainder, becoming 45 degrees, and 12.3 / 5 = 2.46 rounds to 2, giving a 10-unit step.
        /// </summary>
        protected virtual Point3D SnapToPoint(Point3D currentPoint)
        {
            if (lastProfilePoint != null)
            {
                double grid = 5;
                Line l = new Line(lastProfilePoint, currentPoint);
                


                double dist = l.Length();

                double angle = Seltevik.Core.Util.MathUtil.Rad2Deg(l.Tangent.AngleInXY);
                // Only the remainder from the nearest 5-degree multiple is kept and turned back
                // into radians for Rotate; midpoints round away from zero, so 42.5 goes to 45.
                angle = Seltevik.Core.Util.MathUtil.Deg2Rad(angle - Math.Round(angle / grid, MidpointRounding.AwayFromZero) * grid);
                l.Rotate(-angle, Vector3D.AxisZ, l.StartPoint);
                // Lengths under 2.5 round to 0, which returns lastProfilePoint itself; 12.5
                // becomes 15.
                dist = Math.Round(dist / grid, MidpointRounding.AwayFromZero) * grid;

                return (lastProfilePoint + l.Tangent * dist);
            }
            else
                return currentPoint;
        }

        /// <summary>
        /// X and Y are rounded separately to multiples of 5, midpoints away from zero, and Z is
        /// dropped: (12.4, -7.5) becomes (10, -10). Null gives null.
        /// </summary>
        public static Point3D SnapToGrid(Point3D pointToSnap)
        {
            double grid = 5;
            if(pointToSnap == null)
                return null;
            double xSnapped = Math.Round(pointToSnap.X / grid, MidpointRounding.AwayFromZero) * grid;
            double ySnapped = Math.Round(pointToSnap.Y / grid, MidpointRounding.AwayFromZero) * grid;
            Point3D snapped = new Point3D(xSnapped, ySnapped);

            return snapped;
        }

        /// <summary>
        /// Straight piece at the end being extended; a curve gives its start or end line. Null for
        /// an empty list or an entry of another type.
        /// </summary>
        protected BendLine GetLastLine()
        {
            BendLine l = null;
            if (DraftingList.Count == 0)
                return l;
            if (_reverseInsert)
            {
                if (DraftingList[0] is BendLine)
                {
                    l = DraftingList[0] as BendLine;

                } else if(DraftingList[0] is BendCurve)
                {
                    BendCurve c = DraftingList[0] as BendCurve;
                    l = c.GetStartLine();
                }

            }
            else {
                if (DraftingList[DraftingList.Count - 1] is BendLine)
                {
                    l = DraftingList[DraftingList.Count - 1] as BendLine;
                    
                }
                else if (DraftingList[DraftingList.Count - 1] is BendCurve)
                {
                    BendCurve c = DraftingList[DraftingList.Count - 1] as BendCurve;
                    l = c.GetEndLine();
                }
            }
            return l;
        }
        /// <summary>
        /// True when the curves meet somewhere other than at line's own ends: more than one
        /// intersection point and a first point that is not an end of line. Null input gives false;
        /// any exception counts as a crossing.
        /// </summary>
        public static bool IntersectWith(ICurve curve, ICurve line)
        {
            try {
                Point3D[] pts = (curve!=null && line!=null)? curve.IntersectWith(line, 0, true): null;
                return (pts != null && pts.Length > 1 && (!pts[0].Equals(line.StartPoint) &&
                       !pts[0].Equals(line.EndPoint)));
            }
            catch(Exception)
            {
            }
            return true;
        }
        //For line Length calculation
        public static double GetLength(int lineSegment)
        {
            // Each end of the segment is cut back to the point GetMetricsPoint gives for the
            // neighbouring BendArc, using that arc's radius and angle, and a missing neighbour
            // leaves the line's own end.
            BendLine startLine = null;
            // A previous line exists only from index 2 on, two entries back past the arc at
            // lineSegment - 1.
            if (lineSegment > 1)
                startLine = GetLineAt(lineSegment - 2, false);

            BendLine currentLine = GetLineAt(lineSegment, true);
            BendLine nextLine = GetLineAt(lineSegment, false);

            BendLine IntersectLine = null;

            // A following line needs the list to reach lineSegment + 2.
            if (DraftingFunction.Model.DraftingList.Count > lineSegment + 2)
                IntersectLine = GetLineAt(lineSegment + 2, true);


            Point3D start = null;
            Point3D end = null;


            if (startLine == null)
            {
                start = currentLine.StartPoint;
            }
            else
            {
                var bendArc = DraftingFunction.Model.DraftingList[lineSegment - 1] as BendArc;
                var arcPoints = GetMetricsPoint(startLine, currentLine, bendArc.Radius, bendArc.AngleInRadians, 0);
                start = arcPoints[1];
            }

            if (IntersectLine == null)
            {
                end = nextLine.EndPoint;
            }
            else
            {
                var bendArc = DraftingFunction.Model.DraftingList[lineSegment + 1] as BendArc;
                var arcPoints = GetMetricsPoint(nextLine, IntersectLine, bendArc.Radius, bendArc.AngleInRadians, 0);
                end = arcPoints[0];
            }
            // Rounded to two decimals, so 12.3467 gives 12.35.
            return Math.Round(new Vector3D(start, end).Length,2);
        }

        /// <summary>
        /// Same computation on a list passed in rather than the shared model's list.
        /// </summary>
        public static double GetLength(List<Entity> draftingList, int lineSegment)
        {
            BendLine startLine = null;
            if (lineSegment > 1)
                startLine = GetLineAt(draftingList, lineSegment - 2, false);

            BendLine currentLine = GetLineAt(draftingList, lineSegment, true);
            BendLine nextLine = GetLineAt(draftingList, lineSegment, false);

            BendLine IntersectLine = null;

            if (draftingList.Count > lineSegment + 2)
                IntersectLine = GetLineAt(draftingList, lineSegment + 2, true);


            Point3D start = null;
            Point3D end = null;


            if (startLine == null)
            {
                start = currentLine.StartPoint;
            }
            else
            {
                var bendArc = draftingList[lineSegment - 1] as BendArc;
                var arcPoints = GetMetricsPoint(startLine, currentLine, bendArc.Radius, bendArc.AngleInRadians, 0);
                start = arcPoints[1];
            }

            if (IntersectLine == null)
            {
                end = nextLine.EndPoint;
            }
            else
            {
                var bendArc = draftingList[lineSegment + 1] as BendArc;
                var arcPoints = GetMetricsPoint(nextLine, IntersectLine, bendArc.Radius, bendArc.AngleInRadians, 0);
                end = arcPoints[0];
            }
            return Math.Round(new Vector3D(start, end).Length, 2);
        }

        //Helper function 
        public static BendLine GetLineAt(int idx, bool begin)
        {
            return GetLineAt(Seltevik.App.Drafting.DraftingFunction.Model.DraftingList, idx, begin);
        }

        /// <summary>
        /// A BendLine is returned whatever begin is; for a BendCurve, begin picks its start or end
        /// line; other entries give null. An index outside the list throws.
        /// </summary>
        public static BendLine GetLineAt(List<Entity> draftingList, int idx, bool begin)
        {
            if (draftingList[idx] is BendLine)
                return draftingList[idx] as BendLine;
            else if (draftingList[idx] is BendCurve)
            {
                if (begin)
                    return (draftingList[idx] as BendCurve).GetStartLine();
                else
                    return (draftingList[idx] as BendCurve).GetEndLine();
            }
            else
                return null;
        }
        /// <summary>
        /// Only X and Y of the ends are copied.
        /// </summary>
        public static Seltevik.Core.Util.LineSegment CreateLineSegment(BendLine line)
        {
            return new Seltevik.Core.Util.LineSegment(line.StartPoint.X, line.StartPoint.Y, line.EndPoint.X, line.EndPoint.Y);
        }

        /// <summary>
        /// begin picks the first entry's start line, otherwise the last entry's end line; null for
        /// another type. The list must not be empty, which HandleMouseDown checks first.
        /// </summary>
        public static BendLine GetEndingLine(bool begin)
        {
            if(!begin)
            {
                if (Seltevik.App.Drafting.DraftingFunction.Model.DraftingList[Seltevik.App.Drafting.DraftingFunction.Model.DraftingList.Count - 1] is BendLine)
                    return Seltevik.App.Drafting.DraftingFunction.Model.DraftingList[Seltevik.App.Drafting.DraftingFunction.Model.DraftingList.Count - 1] as BendLine;
                else if (Seltevik.App.Drafting.DraftingFunction.Model.DraftingList[Seltevik.App.Drafting.DraftingFunction.Model.DraftingList.Count - 1] is BendCurve)
                    return (Seltevik.App.Drafting.DraftingFunction.Model.DraftingList[Seltevik.App.Drafting.DraftingFunction.Model.DraftingList.Count - 1] as BendCurve).GetEndLine();
            }
            else
            {
                if (Seltevik.App.Drafting.DraftingFunction.Model.DraftingList[0] is BendLine)
                    return Seltevik.App.Drafting.DraftingFunction.Model.DraftingList[0] as BendLine;
                else if (Seltevik.App.Drafting.DraftingFunction.Model.DraftingList[0] is BendCurve)
                    return (Seltevik.App.Drafting.DraftingFunction.Model.DraftingList[0] as BendCurve).GetStartLine();
            }
            return null;
        }
    }
}
