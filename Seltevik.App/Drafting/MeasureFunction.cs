/*
 * Measures between two picked points of the outline drawing. Init gathers candidates (line ends
 * and midpoints, arc midpoints and centres on layers named from "Outline"), so it must run before
 * the mouse handlers can find anything. Mouse move highlights the nearest candidate, mouse up
 * records it as first or second point, and after the second the distance and axis offsets are
 * shown with markers and a line on the "MeasureFunction" layer. Both points then reset, and the
 * next mouse down clears that layer.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using Point = System.Drawing.Point;

namespace Seltevik.App.Drafting
{
    class MeasureFunction : DraftingState
    {
        /// <summary>
        /// Shared ends of neighbouring lines appear more than once; FindNearestPoint keeps the
        /// earliest.
        /// </summary>
        List<Point3D> MeasurePointList { get; set; } = new List<Point3D>();

        Point3D p1 = null;
        Point3D p2 = null;
        Point3D currentSelected = null;

        Serilog.ILogger logger = Serilog.Log.ForContext<MeasureFunction>();

        /// <summary>
        /// Highlighted index into MeasurePointList, or -1 when nothing is within reach; DrawOverlay
        /// reads it.
        /// </summary>
        int pointIdx = -1;

        public MeasureFunction():base()
        {
            SetDrawingMessage("Select first point");
            DraftingFunction.ViewModel.SelectedDraftingFunction = Seltevik.App.ViewModels.DraftingFunction.Busy;
        }

        public override void Init()
        {
            base.Init();
            MeasurePointList.Clear();
            for (int i = 0; i < Model.Entities.Count; i++)
            {
                if (!Model.Entities[i].LayerName.StartsWith("Outline"))
                   continue;

                if (Model.Entities[i] is devDept.Eyeshot.Entities.Line)
                {
                    var line = (devDept.Eyeshot.Entities.Line)Model.Entities[i];

                    MeasurePointList.Add(line.StartPoint);
                    MeasurePointList.Add(line.EndPoint);
                    MeasurePointList.Add(line.MidPoint);
                }else if(Model.Entities[i] is devDept.Eyeshot.Entities.Arc)
                {
                    var arc = (devDept.Eyeshot.Entities.Arc)Model.Entities[i];
                    MeasurePointList.Add(arc.MidPoint);
                    MeasurePointList.Add(arc.Center);
                }
            }
            // Removes markers left from an earlier run.
            Model.Layers.Empty("MeasureFunction");
        }
        public override void Stop()
        {
            Model.ActionMode = actionType.None;
            base.Stop();
        }
        /// <summary>
        /// Points are recorded on mouse up; here, when no first point is pending, the previous
        /// measurement is cleared so the new one starts on an empty layer.
        /// </summary>
        public override void HandleMouseDown(Point mousePos)
        {
            Model.ScreenToPlane(mousePos, Plane.XY, out Point3D p);
            pointIdx = FindNearestPoint(p);

            if (this.p1 == null)
            {
                SetDrawingMessage("Select first point");

                Model.Layers.Empty("MeasureFunction");
            }
            

            base.HandleMouseDown(mousePos);
        }
        public override void HandleMouseMove(Point mousePos)
        {
            Model.ScreenToPlane(mousePos, Plane.XY, out Point3D p);
            pointIdx = FindNearestPoint(p);
            if (pointIdx > -1){
                
            }else{
                Model.ActionMode = actionType.None;
            }
            base.HandleMouseMove(mousePos);
        }

        /// <summary>
        /// A release with nothing within reach keeps any pending p1 and only resets the prompt.
        /// </summary>
        public override void HandleMouseUp(Point mousePos)
        {
            Model.ScreenToPlane(mousePos, Plane.XY, out Point3D p);
            pointIdx = FindNearestPoint(p);
            if (pointIdx >= 0){
                Model.ZoomFit(50);
                Model.Invalidate();

                if (this.p1 == null)
                {
                    p1 = MeasurePointList[pointIdx];
                    SetDrawingMessage("Select second point");


                    devDept.Eyeshot.Entities.Region startCircle = devDept.Eyeshot.Entities.Region.CreateCircle(p1.X, p1.Y, 0.5);
                    Model.Entities.Add(startCircle, "MeasureFunction");

                    Model.Invalidate();
                }
                else if (this.p2 == null)
                {
                    p2 = MeasurePointList[pointIdx];

                    var line = new devDept.Eyeshot.Entities.Line(p1, p2);

                    // X and Y are the absolute components of the line's Direction, each to two
                    // decimals.
                    SetDrawingMessage($"(Dist:{line.Length():0.00}  X:{Math.Abs(line.Direction.X):0.00}  Y:{Math.Abs(line.Direction.Y):0.00})");

                    devDept.Eyeshot.Entities.Region startCircle = devDept.Eyeshot.Entities.Region.CreateCircle(p2.X, p2.Y, 0.5);
                    Model.Entities.Add(startCircle, "MeasureFunction");
                    Model.Entities.Add(line, "MeasureFunction");
                    Model.Invalidate();

                    // The drawn result stays visible until the next mouse down clears the layer.
                    p1 = null;
                    p2 = null;
                }
            }
            else
            {
                SetDrawingMessage("Select first point");
            }

            Model.ActionMode = actionType.None;
            // Hides the highlight until the next mouse move finds a point.
            pointIdx = -1;
            base.HandleMouseUp(mousePos);
        }

        /// <summary>
        /// Index of the closest candidate strictly within 10 world units, or -1. Each hit narrows
        /// the limit, so candidates at 7 and 4 units yield the 4-unit one; equal distances keep the
        /// earlier index.
        /// </summary>
        int FindNearestPoint(Point3D p)
        {
            double diff = 10;
            int idx = -1;

            for (int i = 0; i < MeasurePointList.Count; i++)
            {
                if (p.DistanceTo(MeasurePointList[i]) < diff)
                {
                    diff = p.DistanceTo(MeasurePointList[i]);
                    idx = i;
                }
            }
            return idx;
        }
        
        protected void DrawRect(Point3D p, float size = 3)
        {
            Point3D[] rect = new Point3D[4];
            rect[0] = Model.WorldToScreen(new Point3D(p.X - size, p.Y - size, p.Z));
            rect[1] = Model.WorldToScreen(new Point3D(p.X + size, p.Y - size, p.Z));
            rect[2] = Model.WorldToScreen(new Point3D(p.X + size, p.Y + size, p.Z));
            rect[3] = Model.WorldToScreen(new Point3D(p.X - size, p.Y + size, p.Z));

            Model.RenderContext.DrawLine(rect[0], rect[1]);
            Model.RenderContext.DrawLine(rect[1], rect[2]);
            Model.RenderContext.DrawLine(rect[2], rect[3]);
            Model.RenderContext.DrawLine(rect[3], rect[0]);
        }

        /// <summary>
        /// Red square of half-width 0.5 around the highlighted candidate, drawn only while pointIdx
        /// is set.
        /// </summary>
        public override void DrawOverlay()
        {
            if (pointIdx >= 0){
                Model.RenderContext.SetLineSize(2, true, false);
                Model.RenderContext.SetLighting(false);
                Model.RenderContext.SetColorWireframe(Color.Red, false);
                
                DrawRect(MeasurePointList[pointIdx], 0.5f);
            }
        }
    }
}
