/*
 * Turns a freehand stroke into a profile. While the button is held, the stroke is recorded both on
 * the XY plane and in screen pixels, and the release reduces the plane points to a few corners. A
 * second click picks the edge nearest to it as the reference, and the length typed for that edge
 * scales every edge. The step field orders these stages, and OnEnterValue acts only after
 * EnterValue has set waitForValue. The scaled and rounded edges replace the whole profile
 * sequence, after which the profile is rebuilt from it and the line tool takes over.
 */
using Seltevik.App.Core;
using Seltevik.App.Drafting;
using Seltevik.App.ViewModels;
using Seltevik.Core.Data;
using Seltevik.Core.Util;
using Seltevik.Localization;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Seltevik.Config;
using Point = System.Windows.Point;

namespace Seltevik.App.Drafting
{
    class DraftingFreehand : DraftingShape
    {
        bool isDown = false;
        /// <summary>
        /// Stroke in viewport pixels with Y counted up from the bottom edge, used only by
        /// DrawOverlay. pointsPlane holds the same samples on the XY plane.
        /// </summary>
        List<Point2D> points;
        List<Point3D> pointsPlane;
        /// <summary>
        /// _path is the reduced stroke and _lines its edges. Both the edge picked in step 1 and the
        /// sequence built later come from _lines.
        /// </summary>
        LinearPath _path;
        Line[] _lines;
        bool waitForValue = false;
        /// <summary>
        /// Drawn length of the picked edge. It stays zero until an edge is picked, and OnEnterValue
        /// ignores input while it is zero.
        /// </summary>
        double referenceLength = 0;
        /// <summary>
        /// 0 while drawing the stroke, 1 once the stroke is reduced and an edge must be picked.
        /// </summary>
        int step = 0;
        public DraftingFreehand() : base()
        {
            DraftingFunction.Model.Layers.Empty("DraftingCurve");
            DraftingFunction.Model.Layers["DraftingCurve"].Visible = true;
            points = new List<Point2D>();
            pointsPlane = new List<Point3D>();
        }
        public override void Stop()
        {
            DraftingFunction.Model.Layers.Empty("DraftingCurve");
            DraftingFunction.Model.Layers["DraftingCurve"].Visible = false;
            base.Stop();
        }
        /// <summary>
        /// Each press starts a new stroke and discards the samples of an earlier one.
        /// </summary>
        public override void HandleMouseDown(System.Drawing.Point mousePos)
        {
            base.HandleMouseDown(mousePos);
            pointsPlane.Clear();
            pointsPlane.Add(currentPointerPosition);
            points.Clear();
            points.Add(new Point2D(mousePos.X, DraftingFunction.Model.Size.Height - mousePos.Y));
            isDown = true;

        }
        /// <summary>
        /// Samples are taken only while the button is held.
        /// </summary>
        public override void HandleMouseMove(System.Drawing.Point mousePos)
        {
            if(isDown)
            {
                DraftingFunction.Model.ScreenToPlane(mousePos, Plane.XY, out Point3D p);
                pointsPlane.Add(p);
                points.Add(new Point2D(mousePos.X, DraftingFunction.Model.Size.Height - mousePos.Y));
            }
            
        }

        public override void HandleMouseUp(System.Drawing.Point mousePos)
        {
            // This release ends the stroke. Points where the direction barely changes are dropped
            // first, then short hops, and the remaining points form the path shown on the preview
            // layer.
            if(step == 0){
                //step 1
                base.HandleMouseUp(mousePos);
                isDown = false;


            
                LinearPath path = new LinearPath(pointsPlane);
                path.Color = System.Drawing.Color.White;
                path.ColorMethod = colorMethodType.byEntity;

                List<Point3D> fpoints = FilterPointsLength(FilterPointsDirection(pointsPlane));

                _path = new LinearPath(fpoints);
                _lines = _path.ConvertToLines();

                path.Color = System.Drawing.Color.Red;
                path.ColorMethod = colorMethodType.byEntity;
                DraftingFunction.Model.Entities.Add(_path, "DraftingCurve");
                SetDrawingMessage("Kante auswählen und bemaßen.");

                // Entity selection mode is set so the next click can pick one of the reduced
                // edges.
                DraftingFunction.Model.SelectionFilterMode = selectionFilterType.Entity;
                step = 1;
            }
            else if(step == 1){
                //step 2
                DraftingFunction.Model.Layers.Empty("DraftingCurve");
                DraftingFunction.Model.Entities.Add(_path, "DraftingCurve");
                DraftingFunction.Model.ScreenToPlane(mousePos, Plane.XY, out Point3D p);
                Line selectedLine = null;
                double minDist = Double.MaxValue;
                // Picks the edge whose closest point lies nearest to the click. Some edge is
                // chosen whenever the list has one, since every finite distance is below
                // Double.MaxValue.
                for (int i = 0; i < _lines.Length; i++)
                {
                    _lines[i].ClosestPointTo(p, out double param);
                    double dist = _lines[i].PointAt(param).DistanceTo(p);
                    Debug.WriteLine("Dist {0:0.00}", dist);
                    if (dist < minDist) { 
                        minDist = dist;
                        selectedLine = _lines[i];
                    }
                }
                // Only an empty edge list leaves nothing chosen. The tool then falls back to
                // drawing a new stroke.
                if (selectedLine == null)
                {
                    step = 0;
                    return;
                }
                selectedLine.Color = System.Drawing.Color.Blue;
                selectedLine.LineWeight = 5;
                selectedLine.LineWeightMethod = colorMethodType.byEntity;
                selectedLine.ColorMethod = colorMethodType.byEntity;
                DraftingFunction.Model.Entities.Add(selectedLine, "DraftingCurve");
                DraftingFunction.Model.Invalidate();
                // The highlighted edge's drawn length is the reference that the typed value is
                // compared with.
                referenceLength = selectedLine.Length();
                EnterValue();

            }
        }

        /// <summary>
        /// Opens the inline length input at the mouse position, with a second anchor 30 pixels
        /// above it. The input is preset to 2 in inch mode or 50 otherwise, and a Messenger
        /// notification asks the view to focus it.
        /// </summary>
        void EnterValue()
        {
            DraftingFunction.ViewModel.InputLabel = App.GetLocString("label_Length");

            if (MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
            {
                DraftingFunction.ViewModel.InputTag = "inch";
                DraftingFunction.ViewModel.Profile.EditField = 2;
            }
            else
            {
                DraftingFunction.ViewModel.InputTag = "mm";
                DraftingFunction.ViewModel.Profile.EditField = 50;
            }

            DraftingFunction.Model.isInlineEdit = true;
            Point pos = Mouse.GetPosition(DraftingFunction.Model);
            DraftingFunction.ViewModel.InputX = (int)pos.X;
            DraftingFunction.ViewModel.InputY = (int)pos.Y;
            DraftingFunction.ViewModel.InputX2 = (int)pos.X;
            DraftingFunction.ViewModel.InputY2 = (int)pos.Y - 30;

            DraftingFunction.ViewModel.InputVisible = System.Windows.Visibility.Visible;
            waitForValue = true;
            Messenger.Default.Send<NotificationMessage>(new NotificationMessage("DoFocus"));

        }

        public override void OnEnterValue(double value)
        {
            // Requires a pending input, a picked edge and a positive value. The scale maps drawn
            // units to the typed length; for example, a 25-unit edge given as 100 scales every
            // edge by 4.
            if (referenceLength > 0 && value > 0 && waitForValue)
            {
                waitForValue = false;
                double scale = value / referenceLength;
                DraftingFunction.ViewModel.Profile.Sequence.Clear();
                for (int i = 0; i < _lines.Length; i++)
                {
                    // The first edge keeps its absolute direction; every later step stores the
                    // angle turned from the previous edge.
                    double roundAngle = 0;
                    if (i == 0)
                        roundAngle = MathUtil.Rad2Deg(_lines[i].Direction.AngleInXY);
                    else
                    {
                        LineSegment prev = new LineSegment(_lines[i-1].StartPoint.X, _lines[i - 1].StartPoint.Y, _lines[i - 1].EndPoint.X, _lines[i - 1].EndPoint.Y);
                        LineSegment next = new LineSegment(_lines[i].StartPoint.X, _lines[i].StartPoint.Y, _lines[i].EndPoint.X, _lines[i].EndPoint.Y);
                        roundAngle = MathUtil.Rad2Deg(prev.AngleBetweenDir(next));
                    }
                    // Angles go to the nearest multiple of 5 degrees: 37.4 becomes 35 and 38
                    // becomes 40. Math.Round rounds halves to even, so 37.5 gives 40 but 32.5
                    // gives 30.
                    roundAngle = 5 * (int)Math.Round(roundAngle / 5);
                    // Lengths go to the nearest multiple of 10, with halves rounded up: 47 becomes
                    // 50, 44.9 becomes 40 and 45 becomes 50. Edges shorter than 5 after scaling
                    // become 0.
                    double roundLength = Math.Truncate((_lines[i].Length() * scale + 5) / 10) * 10;
                    Debug.WriteLine("Angle {0:0.00}, Length {1:0.00}", roundAngle, roundLength);
                    SequenceStep step = new SequenceStep() { IsFirst = i == 0, Length = roundLength, Angle = roundAngle, Conicity = 0 };
                    step.ID = Profile.GetNextEdgeId();
                    Profile.Sequence.Add(step);
                }
                // After the sequence is rebuilt, the model redraws the profile from it, and the
                // tool hands over to the line tool in select mode.
                Profile.CheckSequenceNumber();
                DraftingFunction.Model.GetProfileFromSequence();
                DraftingFunction.ViewModel.SelectedDrawingTool = DrawingTool.Line;
                DraftingFunction.ViewModel.SelectedDraftingMode = DraftingMode.Select;
                DraftingFunction.Model.ZoomFit(50);
                Stop();
            }
        }

        /// <summary>
        /// Drops hops shorter than a fifth of the longest hop. The first point is always kept,
        /// every point reached by a longer hop is kept, and a trailing run of short hops adds the
        /// last point only if its sum passes the threshold. Example: hops 10, 1, 1, 10, 1 give a
        /// threshold of 2, keep the first, second and fifth points, and drop the last point, whose
        /// run sums to 1. p must hold at least one point.
        /// </summary>
        List<Point3D> FilterPointsLength(List<Point3D> p)
        {
            List<Point3D> fpoints = new List<Point3D>();
            double[] lines = new double[p.Count];
            double sum = 0;
            double maxL = 0;
            for (int i = 1; i < p.Count; i++)
            {
                lines[i-1] = p[i-1].DistanceTo(p[i]);
                sum += lines[i-1];
                if (lines[i-1] > maxL)
                    maxL = lines[i-1];
            }
            Array.Sort(lines);
            double median = lines[lines.Length / 2];
            double avarage = sum / lines.Length;
            double minLength = maxL * 0.20;
            fpoints.Add(p[0]);
            double cumDist = 0;
            for (int i = 1; i < p.Count; i++)
            {

                double dist = p[i - 1].DistanceTo(p[i]);
                if (dist > minLength)
                {
                    fpoints.Add(p[i]);
                    cumDist = 0;
                }
                else
                {

                    cumDist += dist;
                }
            }
            if (cumDist > minLength)
            {
                fpoints.Add(p[p.Count - 1]);
            }

            return fpoints;
        }
        /// <summary>
        /// Keeps the first point, each interior point where two consecutive sample hops differ by
        /// more than 0.5 radians in their XY angles, and usually the last point. Each hop is
        /// compared only with the hop just before it, so a turn spread over many small samples
        /// keeps no corner. Lists of two points or fewer come back unchanged.
        /// </summary>
        List<Point3D> FilterPointsDirection(List<Point3D> p)
        {
            if (p.Count > 2)
            {
                List<Point3D> fpoints = new List<Point3D>();
                
                fpoints.Add(p[0]);
                double minLength = Double.MaxValue;
                Vector3D prv = new Vector3D(p[0], p[1]);
                Vector3D nxt;
                for (int i = 1; i < p.Count-1; i++)
                {
                    nxt = new Vector3D(p[i], p[i+1]);
                    if ((Math.Abs(prv.AngleInXY - nxt.AngleInXY) > 0.5))
                    {
                        fpoints.Add(p[i]);
                        if (p[i].DistanceTo(p[i-1]) < minLength)
                            minLength = p[i].DistanceTo(p[i-1]);
                    }
                    prv = nxt;
                }

                
                // The last point is added when no corner was found, or when it lies at least as
                // far from the last kept corner as the shortest hop leading into a kept corner.
                // Otherwise that corner stands for the end.
                if (minLength == Double.MaxValue || fpoints[fpoints.Count - 1].DistanceTo(p[p.Count - 1]) >= minLength){
                    fpoints.Add(p[p.Count - 1]);
                }
               
               return fpoints;
            }else
            return p;
        }
        /// <summary>
        /// Draws the raw stroke in screen pixels as feedback; the Y flip at capture measures it
        /// from the viewport's bottom edge.
        /// </summary>
        public override void DrawOverlay()
        {
            DraftingFunction.Model.RenderContext.DrawLineStrip(points.ToArray());
        }

    }
}
