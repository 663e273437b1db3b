/*
 * Draws one curved edge of a bent profile in two clicks: the first release fixes a chord from the
 * profile's current end to the pointer, and the second sets how far the curve bulges to either
 * side of it. Mouse down and move feed the pointer into UpdateCurve, which tracks the chord in the
 * first phase and in the second builds the BendCurve preview and the bend joining it to the
 * existing edges. The endpointArcSelected flag switches between the phases and is read by every
 * handler. On the second release the curve, and its bend unless it is the first entity, go into
 * DraftingList and the profile sequence, and the tool stops.
 */
using Seltevik.App.Core;
using Seltevik.App.Drafting;
using Seltevik.App.ViewModels;
using Seltevik.Core.Data;
using Seltevik.Core.Util;
using Seltevik.Localization;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Labels;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using Notification.Wpf;
using System;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using static System.Net.Mime.MediaTypeNames;
using Seltevik.Config;
using Point = System.Drawing.Point;

namespace Seltevik.App.Drafting
{
    public class DraftingCurve : DraftingShape
    {
        /// <summary>
        /// Chord ends of the curve. endpointArc stays null until the pointer is more than 1e-6 from
        /// the profile's end, which keeps the chord length above zero for the height division in
        /// UpdateCurve.
        /// </summary>
        Point3D endpointArc, startpointArc;
        /// <summary>
        /// Previews built by UpdateCurve in the second phase. Both are set back to null after the
        /// second release, so a new run starts without them.
        /// </summary>
        BendCurve _draftingCurve = null;
        bool isPositive;
        /// <summary>
        /// False while the chord is being placed, true while the bulge is being set; the second
        /// release resets it.
        /// </summary>
        bool endpointArcSelected = false;
        BendArc _draftingArc = null;
        bool wasCurve = false;
        /// <summary>
        /// Starts with the DraftingCurve layer emptied and visible, because the chord marker and
        /// its dimension are drawn there.
        /// </summary>
        public DraftingCurve() : base()
        {
            DraftingFunction.Model.Layers.Empty("DraftingCurve");
            DraftingFunction.Model.Layers["DraftingCurve"].Visible = true;
        }

        public override void HandleMouseDown(Point mousePos)
        {
            if(!endpointArcSelected)
            {
                base.HandleMouseDown(mousePos);
                if (DraftingList.Count > 0)
                {  
                    if(_reverseInsert)
                        wasCurve = DraftingList[0] is BendCurve;
                    else
                        wasCurve = DraftingList[DraftingList.Count-1] is BendCurve;
                }                
            }
            else {                
                // In the second phase the base handler is skipped and the pointer is only
                // projected onto the XY plane, so the chord stays fixed.
                DraftingFunction.Model.ScreenToPlane(mousePos, Plane.XY, out Point3D p);
                currentPointerPosition = p;
            }
            UpdateCurve();
        }
        /// <summary>
        /// Empties and hides the preview layer before the base stop, so the marker and dimension do
        /// not outlive the tool.
        /// </summary>
        public override void Stop()
        {
            DraftingFunction.Model.Layers.Empty("DraftingCurve");
            DraftingFunction.Model.Layers["DraftingCurve"].Visible = false;
            base.Stop();
        }
        public override void HandleMouseMove(Point mousePos)
        {
            if(!endpointArcSelected)
            base.HandleMouseMove(mousePos);
            else { 
                DraftingFunction.Model.ScreenToPlane(mousePos, Plane.XY, out Point3D p);
                currentPointerPosition = p;
            }
            UpdateCurve();
        }

        // first the chord from the profile's end to the pointer, then the curve bulging through the pointer and its bend
        private void UpdateCurve()
        {
            if (!endpointArcSelected)
            {
                startpointArc = lastProfilePoint;
                endpointArc = lastProfilePoint != null && currentPointerPosition != null && lastProfilePoint.DistanceTo(currentPointerPosition) > 1e-6 ? currentPointerPosition : null;
                return;
            }

            double chord = startpointArc.DistanceTo(endpointArc);
            // Z of the cross product of the chord and the pointer offset. Its sign tells which
            // side of the chord the pointer is on, and its size is the chord length times the
            // pointer's distance from the chord line. Example: chord (0,0)→(10,0) and pointer
            // (3,4) give side 40 and height 4.
            double side = (endpointArc.X - startpointArc.X) * (currentPointerPosition.Y - startpointArc.Y) - (endpointArc.Y - startpointArc.Y) * (currentPointerPosition.X - startpointArc.X);
            double height = Math.Abs(side) / chord;
            // With the pointer on the chord line, the previous preview is kept, or none exists
            // yet.
            if (height < 1e-6)
                return;

            _draftingCurve = BendCurve.CreateBendCurve(startpointArc, endpointArc, height, side > 0);
            // the curve leaves its start turned from the chord by half its angle, towards the side it bulges to
            double tangent = Math.Atan2(endpointArc.Y - startpointArc.Y, endpointArc.X - startpointArc.X) + Math.Sign(side) * 2 * Math.Atan(2 * height / chord);
            // For a half circle with chord 10 and height 5, 2·atan(1) is 90°, so the start
            // direction stands square to the chord. That direction is handed to GetDraftingArc for
            // the joining bend.
            _draftingArc = GetDraftingArc(new Vector3D(Math.Cos(tangent), Math.Sin(tangent), 0));
        }

        public override void HandleMouseUp(Point mousePos)
        {
            base.HandleMouseUp(mousePos);
            // Every release stores an undo snapshot before changing anything, including the first
            // one, which only fixes the chord.
            DraftingFunction.Model.PushUndoSnapshot();
            DraftingFunction.Model.ScreenToPlane(mousePos, Plane.XY, out Point3D p);
            p.Z = 0;
            Point3D p2 = null;
            // With no profile end yet, this release sets it, snapped to the grid.
            if (lastProfilePoint == null)
                lastProfilePoint = SnapToGrid(p);
            else
                p2 = SnapToPoint(p);

            // The first release after a valid chord switches to the bulge phase, marks the chord
            // end with a small circle and dimensions the chord, both on the preview layer.
            if (!endpointArcSelected && endpointArc != null){
                SetDrawingMessage("Bogen zeichnen");
                endpointArcSelected = true;
                DraftingFunction.Model.Entities.Add(devDept.Eyeshot.Entities.Region.CreateCircle(Plane.XY, endpointArc, 0.5), "DraftingCurve");

                AddDimension(startpointArc, endpointArc);

            }
            else if(endpointArcSelected){
                endpointArcSelected = false;

                // An empty list makes the curve the profile's first entity, so it needs no bend.
                // Its start and end angles are both the chord direction rounded to two decimals; a
                // chord from (0,0) to (10,10) gives 45.
                if (DraftingList.Count == 0 && _draftingCurve != null)
                {
                    
                    DraftingList.Add(_draftingCurve);
                    
                    //create First CurveStep
                    BendLine curveEndLine = new BendLine(startpointArc, endpointArc);                
                    double roundEndAngle = Math.Round(MathUtil.Rad2Deg(curveEndLine.Direction.AngleInXY),2);
                    SequenceStep nstep = DraftingFunction.ViewModel.Profile.AddSequenceCurve(_draftingCurve.CurveWidth, _draftingCurve.CurveHeight, _draftingCurve.Length(), roundEndAngle, roundEndAngle, _draftingCurve.Flip, false);
                    nstep.IsFirst = true;
                    _draftingCurve.ID = nstep.ID;
                    

                }
                else {

                    // Otherwise the curve joins the existing profile through the previewed bend.
                    // Without both previews this release adds nothing and only ends the tool.
                    if (_draftingCurve != null && _draftingArc != null)
                    {
                        //update last line:
                        BendLine lastLine = GetLastLine();
                                               

                        BendLine firstLine = _draftingCurve.GetStartLine();

                        double lineOffset = ProfileHelper.GetLineOffset(_draftingArc.AngleInRadians, bendingRadius, false);
                        Point3D[] linePoints = GetMetricsPoint(lastLine, firstLine, bendingRadius, _draftingArc.AngleInRadians, 0);
                        // An empty result from GetMetricsPoint leaves the profile unchanged.
                        if (linePoints.Length > 0)
                        {
                            

                            // At the profile's start the curve is reversed and the old first line
                            // is made to start at the bend's start point. The bend and then the
                            // curve are inserted in front, so the list reads curve, bend, old
                            // first line.
                            if (_reverseInsert)
                            {
                                DraftingList.Insert(0, _draftingArc);
                                _draftingCurve.Reverse();
                                lastLine.StartPoint = _draftingArc.StartPoint;                                
                                DraftingList.Insert(0, _draftingCurve);
                            }
                            else
                            {
                                // At the end, the last line is cut back to where the bend starts,
                                // and then the bend and the curve are appended in that order.
                                lastLine.EndPoint = _draftingArc.StartPoint;
                                DraftingList.Add(_draftingArc);
                                DraftingList.Add(_draftingCurve);
                            }                            

                            BendLine curveEndLine = new BendLine(startpointArc, endpointArc);
                            double roundEndAngle = Math.Round(MathUtil.Rad2Deg(curveEndLine.Direction.AngleInXY),2);
                            // The sequence step takes the bend's signed angle as its angle and the
                            // chord direction, rounded to two decimals, as its end angle. It also
                            // receives whether the insert was at the profile's start.
                            SequenceStep nstep = DraftingFunction.ViewModel.Profile.AddSequenceCurve(_draftingCurve.CurveWidth, _draftingCurve.CurveHeight, _draftingCurve.Length(), _draftingArc.SignedAngleInDegrees, roundEndAngle, _draftingCurve.Flip, _reverseInsert);

                            _draftingCurve.ID = nstep.ID;
                            if (nstep!=null)
                                _draftingArc.ID = DraftingFunction.ViewModel.Profile.GetAngleId(nstep);


                            DraftingFunction.ViewModel.RaisePropertyChanged("DrawingAngle");
                        }                        
                    }
                }

                // Clearing the previews and the layer ends this run. Stop then ends the tool
                // whether or not anything was added, for example when the pointer never left the
                // chord line.
                _draftingArc = null;
                _draftingCurve = null;
                DraftingFunction.Model.Layers.Empty("DraftingCurve");
                DraftingFunction.Model.Layers["DraftingCurve"].Visible = false;
                Stop();

            }
        }

        /// <summary>
        /// Adds a length dimension for the chord on the preview layer. The dimension plane is XY
        /// turned so its X axis follows the chord, turned back half a turn for directions of π/2 or
        /// more; a chord at 135° uses a plane turned by −45°. The dimension line passes through the
        /// chord's midpoint and shows one decimal with text height 2, in semi-transparent grey.
        /// </summary>
        void AddDimension(Point3D p1, Point3D p2){
            BendLine line = new BendLine(p1, p2);
            bool positive = false;
            Plane dimensionPlane = (Plane)devDept.Geometry.Plane.XY.Clone();
            if(line.Direction.AngleInXY < Math.PI/2)
            {
                dimensionPlane.Rotate(line.Direction.AngleInXY, Vector3D.AxisZ);
                positive = false;
            }else{
                dimensionPlane.Rotate(line.Direction.AngleInXY-Math.PI, Vector3D.AxisZ);
                positive = true;
            }
            



            Vector3D pdir = new Vector3D(-line.Direction.Y, line.Direction.X);
            pdir.Normalize();
            LinearDim dimension = new LinearDim(dimensionPlane, p1, p2, line.MidPoint, 2);
            dimension.Precision = 1;
            dimension.Color = Color.FromArgb(255-51, 144, 144, 144);
            dimension.ColorMethod = colorMethodType.byEntity;
            DraftingFunction.Model.Entities.Add(dimension, "DraftingCurve");

        }
    }
}
