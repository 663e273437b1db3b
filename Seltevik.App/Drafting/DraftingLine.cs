/*
 * Draws one straight edge per activation. On an empty drawing the first release only records the
 * start point. A later release adds the first edge, or, once the profile has edges, a new edge
 * joined to the last edge, or to the first edge when inserting at the start, through the previewed
 * bend. Mouse down and move refresh that bend preview toward the pointer. SnapToPoint rounds
 * directions to 5 degrees, and lengths are rounded to a step that depends on the length and on
 * inch mode. Any release made once a start point exists ends the tool, whether or not an edge was
 * added.
 */
using Seltevik.App.Core;
using Seltevik.App.Drafting;
using Seltevik.App.ViewModels;
using Seltevik.Core.Data;
using Seltevik.Core.Util;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Labels;
using devDept.Geometry;
using GalaSoft.MvvmLight.Messaging;
using Notification.Wpf;
using System;
using System.Data;
using System.Linq;
using System.Windows;
using Seltevik.Config;
using Point = System.Drawing.Point;

namespace Seltevik.App.Drafting
{
    public class DraftingLine : DraftingShape
    {
        /// <summary>
        /// Preview bend from the profile's end toward the pointer, rebuilt on every mouse down and
        /// move. A release adds a joined edge only while this preview exists.
        /// </summary>
        BendArc _draftingArc = null;
        bool isPositive;
        bool isCrossingLines;
        Point3D previousDraftingPosition;
        bool wasCurve = false;
        CompositeCurve _profileCurve = null;
        /// <summary>
        /// Snap steps: directions go to multiples of magnetAngle degrees, and lengths go to
        /// magnetLength, which SetMagnetLength changes with the length being snapped.
        /// </summary>
        int magnetAngle = 5;
        double magnetLength = 5;
        public DraftingLine() : base()
        {
            // The inch setting chooses the starting length step.
            _profileCurve = new CompositeCurve(DraftingList.Select(p => (ICurve)p).ToArray());
            if (MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
            {
                magnetLength = 3.175;
            }
            else
            { 
                magnetLength = 5;
            }
            
        }
        public override void HandleMouseDown(Point mousePos)
        {
            
            base.HandleMouseDown(mousePos);
            if (DraftingList.Count > 0)
            {
                if (_reverseInsert)
                    wasCurve = DraftingList[0] is BendCurve;
                else
                    wasCurve = DraftingList[DraftingList.Count - 1] is BendCurve;                
            }
            // Each press resets the length step to the coarse one, because 100 is above both
            // fine-step thresholds.
            SetMagnetLength(100);
            UpdateDraftingArc();
        }
        public override void HandleMouseMove(Point mousePos)
        {
            
            base.HandleMouseMove(mousePos);
            UpdateDraftingArc();
        }

        // the bend from the profile's end to the edge drawn towards the pointer
        private void UpdateDraftingArc()
        {
            _draftingArc = lastProfilePoint == null || currentPointerPosition == null ? null : GetDraftingArc(new Vector3D(lastProfilePoint, currentPointerPosition));
        }

        public override void HandleMouseUp(Point mousePos)
        {
            base.HandleMouseUp(mousePos);
            
            // The drawing hint is cleared on every release.
            DraftingFunction.ViewModel.DrawingMessage = "";
            Point3D? toPoint;
            DraftingFunction.Model.ScreenToPlane(mousePos, Plane.XY, out Point3D p);
            p.Z = 0;
            // A start point on an empty drawing is snapped to the grid; later points go through
            // the angle and length snapping of SnapToPoint.
            if (LastProfilePoint == null)
                toPoint = SnapToGrid(p);
            else
                toPoint = SnapToPoint(p);
            
            if (LastProfilePoint != null)
            {
                // The first edge needs no bend, so its start and end angles are both its own
                // direction rounded to two decimals; a segment from (0,0) to (0,10) gives 90.
                if (DraftingFunction.ViewModel.Profile.Sequence.Count == 0)
                {
                    DraftingFunction.Model.PushUndoSnapshot();
                    BendLine line = new BendLine(LastProfilePoint, toPoint);
                    LineSegment segment = CreateLineSegment(line);
                    DraftingList.Add(line);
                    double roundAngle = Math.Round(MathUtil.Rad2Deg(segment.Vector.Angle),2);
                    SequenceStep nstep = DraftingFunction.ViewModel.Profile.AddSequenceLine(line.Length(), roundAngle, roundAngle, false);
                    nstep.IsFirst = true;
                    line.ID = nstep.ID;
                }
                else
                {
                    // A later edge needs the bend preview. Without it nothing is added, but the
                    // tool still stops below.
                    if (!isCrossingLines && _draftingArc != null && currentPointerPosition != null)                    
                    {
                        DraftingFunction.Model.Layers.Empty("Debug");

                        DraftingFunction.Model.PushUndoSnapshot();

                        BendLine lastLine;
                        // When inserting at the profile's start, the first line is taken reversed
                        // so that, like the last line in the other case, it runs toward the end
                        // that meets the bend.
                        if(_reverseInsert)
                        {
                            lastLine = GetLineAt(0, true);
                            lastLine = new BendLine(lastLine.EndPoint, lastLine.StartPoint);
                        }
                        else
                        {
                            lastLine = GetLineAt(DraftingList.Count - 1, false);
                        }
                        
                        BendLine toLine = new BendLine(_draftingArc.EndPoint, currentPointerPosition);

                        Point3D[] lp = GetMetricsPoint(lastLine, toLine, bendingRadius, _draftingArc.AngleInRadians, 0);
                        
                        // An empty result from GetMetricsPoint leaves the profile unchanged.
                        if (lp.Length > 0)
                        {
                            // A joined edge's length is measured from lp[1] to the pointer, and
                            // the pointer is moved along that line to the nearest step. With step
                            // 5, a length of 23 has remainder 3 and is moved by +2 to 25, and 21
                            // becomes 20. Below 10 the step is 1, so 7.4 becomes 7.
                            Seltevik.Core.Util.Vector2D ls2 = new Seltevik.Core.Util.Vector2D(lp[1].X, lp[1].Y, currentPointerPosition.X, currentPointerPosition.Y);
                            double ofs2 = ls2.Length;
                            SetMagnetLength(ofs2);
                            double diff2 = -(ofs2 % magnetLength);
                            if (Math.Abs(diff2) > magnetLength/2)
                                diff2 = magnetLength + diff2;
                            ls2 = VectorUtil.Normalize(ls2) * diff2;
                            currentPointerPosition.X = currentPointerPosition.X + ls2.X;
                            currentPointerPosition.Y = currentPointerPosition.Y + ls2.Y;

                            // At the start, the bend's sense is flipped and the new line runs from
                            // the pointer to the bend. Both are inserted in front, so the list
                            // reads new line, bend, old first line, and the old first line's start
                            // moves to the bend's start.
                            if (_reverseInsert)
                            {                                
                                lastLine = GetLineAt(0, true);
                                lastLine.StartPoint = _draftingArc.StartPoint;
                                _draftingArc.IsPositiv = !_draftingArc.IsPositiv;
                                toLine = new BendLine(currentPointerPosition, _draftingArc.EndPoint);
                                DraftingList.Insert(0, _draftingArc);
                                DraftingList.Insert(0, toLine);
                            }
                            else
                            {
                                // At the end, the last line is cut back to the bend's start and
                                // regenerated before the bend and the new line are appended.
                                lastLine.EndPoint = _draftingArc.StartPoint;
                                lastLine.Regen(0.01);

                                toLine = new BendLine(_draftingArc.EndPoint, currentPointerPosition);
                                DraftingList.Add(_draftingArc);
                                DraftingList.Add(toLine);
                            }
                            
                        
                            // The stored length is the drawn line plus the offset ProfileHelper
                            // gives for this bend angle and radius, rounded to three decimals. The
                            // step's angle is the bend's signed angle, and its end angle is the
                            // new line's direction.
                            double tlen = Math.Round(toLine.Length()+ProfileHelper.GetLineOffset(_draftingArc.AngleInRadians, bendingRadius, false),3);
                            double roundAngle = Math.Round(MathUtil.Rad2Deg(toLine.Direction.AngleInXY),2);
                            SequenceStep nstep = DraftingFunction.ViewModel.Profile.AddSequenceLine(tlen, _draftingArc.SignedAngleInDegrees,roundAngle, _reverseInsert);
                            toLine.ID = nstep.ID;
                            if (nstep != null)
                                _draftingArc.ID = DraftingFunction.ViewModel.Profile.GetAngleId(nstep);
                            
                            DraftingFunction.ViewModel.RaisePropertyChanged("DrawingAngle");


                        }
                        _draftingArc = null;
                    }                    
                }
                // Stop is reached after any release made once a start point exists, so one
                // activation adds at most one edge.
                Stop();
            }
            else
            {
                
                // Without a start point, the release only records it, and the tool stays active
                // for the next click.
                lastProfilePoint = toPoint;

            }
    
        }

        private void AddSequenceStep(BendArc arc, BendLine line, BendLine next)
        {
            int idx = _reverseInsert? 0 : DraftingFunction.Model.DraftingList.Count-1;
            SequenceStep seq;
            if (idx == 0)
            {
                LineSegment ls = CreateLineSegment(line);
                seq = new SequenceStep() { Length = Math.Round(GetLength(idx), 2), Angle = Math.Round(MathUtil.Rad2Deg(ls.Vector.Angle),2), Conicity = line.Conicity };
                if (Profile.Sequence.Count > 0)
                {
                    int s = arc.IsPositiv ? 1 : -1;
                    double roundp = Math.Round(arc.AngleInDegrees, 2) * s;
                    Profile.Sequence[0].Angle = roundp;
                }
                seq.ID = Profile.GetNextEdgeId();
                Profile.Sequence.Insert(0, seq);
            }else{
                int s = arc.IsPositiv ? 1 : -1;
                double roundp = Math.Round(arc.AngleInDegrees, 2) * s;
                seq = new SequenceStep() { Length = Math.Round(GetLength(idx), 2), Angle = Math.Round(roundp, 2), Conicity = line.Conicity };
                seq.ID = Profile.GetNextEdgeId();
                Profile.Sequence.Add(seq);
            }

            line.ID = seq.ID;
            if(arc!=null && next != null)
                arc.ID = string.Format("({0},{1})", line.ID, next.ID);

        }

        /// <summary>
        /// Rounds the direction from the start point to the given point to a multiple of
        /// magnetAngle; for the first edge it also rounds the length to magnetLength. Snapping is
        /// skipped and the point comes back unchanged when a bend preview sharper than 150 degrees
        /// has its end within 40 units of the pointer.
        /// </summary>
        protected override Point3D SnapToPoint(Point3D currentPoint)
        {
            if (currentPointerPosition != null && LastProfilePoint!=null && (_draftingArc == null || (_draftingArc != null && (Math.Abs(_draftingArc.AngleInDegrees) <= 150 || _draftingArc.EndPoint.DistanceTo(currentPointerPosition) > 40))))
            {
                Point3D l1 = LastProfilePoint;
                if (DraftingFunction.ViewModel.Profile.Sequence.Count > 0 && previousDraftingPosition!=null)
                {
                    l1 = previousDraftingPosition;
                }
                
                LineSegment l2 = new LineSegment(l1.X, l1.Y, currentPoint.X, currentPoint.Y);
                double curAngle = MathUtil.Rad2Deg(l2.Vector.Angle);
                // C# % keeps the sign of the angle, and magnetAngle/2 is integer division, so the
                // threshold is 2. Examples: 43 has remainder 3, which becomes −2, and turning by
                // +2 gives 45; 42 is turned back by 2 to 40; −43 becomes −45.
                double diff = curAngle % magnetAngle;
                if (Math.Abs(diff) > magnetAngle/2)
                {
                    if (curAngle >= 0)
                        diff = -magnetAngle+Math.Abs(diff);
                    else
                        diff = magnetAngle-Math.Abs(diff);
                }                
                l2.RotateStartPoint(MathUtil.Deg2Rad(-diff));
                // Lengths are snapped here only for the first edge; joined edges get their length
                // snapped in HandleMouseUp, measured from lp[1].
                if(DraftingFunction.ViewModel.Profile.Sequence.Count == 0){
                    SetMagnetLength(l2.Length);
                    diff = -(l2.Length % magnetLength);
                    if (Math.Abs(diff) > magnetLength / 2)
                        diff = magnetLength + diff;
                    l2.End = VectorUtil.Normalize(l2.Vector) * diff + l2.End;
                }
                return new Point3D(l2.End.X, l2.End.Y);
            }
            else
            {
                return currentPoint;
            }
        }

        /// <summary>
        /// Uses a fine step for short lengths and a coarse one otherwise. In metric mode the step
        /// is 1 below a length of 10 and 5 from 10 up; in inch mode it is 1.5875 below 9.525 and
        /// 3.175 from there up.
        /// </summary>
        private void SetMagnetLength(double length)
        {
            if (!MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
            {
                if (length < 10)
                    magnetLength = 1;
                else
                    magnetLength = 5;
            }
            else
            {
                if (length < 9.525)
                    magnetLength = 1.5875;
                else
                    magnetLength = 3.175;
            }
        }
           
    }
}
