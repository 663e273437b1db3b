/*
 * Draws the measurement overlay for a bent profile outline and drives a copy-and-append drafting
 * tool. RegenerateMetricsOutline walks the bend entities of OutlineList[0]. It collects transition
 * points for each straight segment, reading each bend from OutlineList[0] or [1] according to the
 * bend's sign. It then turns each pair of points into a linear dimension, with optional conicity
 * and inch formatting, and adds angle arcs for the bends. ShowEndPoints puts clickable circles on
 * the profile's two ends, each tagged with the ID of its end line. DraftingCopy is a two-click
 * state: box-select edges, then click one of those end circles, and Insert clones the selected
 * sequence range onto that end and rebuilds the profile from the sequence.
 */
using Seltevik.App.Core;
using Seltevik.App.ViewModels;
using Seltevik.Online;
using Seltevik.PLC;
using Seltevik.Simulation;
using devDept.Eyeshot;
using devDept.Eyeshot.Control;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;
using System;
using Seltevik.Config;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Vector2D = devDept.Geometry.Vector2D;
using Vector3D = devDept.Geometry.Vector3D;

namespace Seltevik.App.Drafting
{
    public partial class DraftingModel : Design
    {
        /// <summary>
        /// Rebuilds everything on the MeasurementOL layer from the current outlines. OutlineList[0]
        /// and OutlineList[1] must hold matching entities index by index, because bend data found
        /// in one is looked up at the same index in the other. Any exception is caught and its
        /// message shown through ViewModel.HotErrorMessage; entities added before the throw stay on
        /// the layer.
        /// </summary>
        private void RegenerateMetricsOutline()
        {
            
            // Without the layer there is nowhere to put the overlay, so nothing is computed.
            if (!Layers.Contains("MeasurementOL"))
                return;

            // With the Bock reference, every outline choice made below from a bend sign is flipped
            // to the other outline.
            bool revert = ViewModel.Profile.DimReference == Seltevik.Core.Data.DimReference.Bock;

            try
            {
                // Cleared first so that repeated calls replace the dimensions rather than stacking
                // them.
                Layers.Empty("MeasurementOL");

                // signs collects IsPositiv of each arc in outline order; points collects dimension
                // end points, which the second loop consumes in pairs.
                var signs = new List<bool>();
                var points = new List<Point3D> { };
                for (int i = 0; i < OutlineList[0].Count; i++)
                {

                    if (OutlineList[0][i] is BendLine || OutlineList[0][i] is BendCurve)
                    {

                        // The first segment contributes only its start point; its end comes from
                        // the following bend when i = 2. A one-entity outline has no bend, so its
                        // own end point closes the pair.
                        if (i == 0)
                        {
                            BendLine line = DraftingShape.GetLineAt(OutlineList[0], i, true);
                            points.Add(line.StartPoint);
                            if (OutlineList[0].Count == 1) points.Add(line.EndPoint);
                            continue;
                        }
                        else if (i >= 2)
                        {
                            // For a segment at i, the bend before it sits at i - 1 and the
                            // previous segment at i - 2; if no arc is found at i - 1, the segment
                            // adds no points.
                            var arc = OutlineList[0][i - 1] as BendArc;
                            if (arc == null)
                                continue;

                            var signedAngle = arc.SignedAngleInRadians;
                            int direction;

                            // A negative signed angle picks OutlineList[1], otherwise
                            // OutlineList[0]. For example, a bend of -90° takes outline 1, or
                            // outline 0 when revert is set.
                            if (signedAngle < 0)
                                direction = 1;
                            else
                                direction = 0;

                            if (revert)
                            {
                                if (direction == 0)
                                    direction = 1;
                                else
                                    direction = 0;
                            }

                            // The arc is re-read from the chosen outline so that its radius and
                            // angle match that outline's geometry.
                            arc = OutlineList[direction][i - 1] as BendArc;

                            BendLine lineBefore = DraftingShape.GetLineAt(OutlineList[direction], i - 2, false);
                            BendLine lineAfter = DraftingShape.GetLineAt(OutlineList[direction], i, true);

                            // Of the two returned points, [0] is used as the end of the previous
                            // segment's pair and [1] as the start of this segment's pair.
                            Point3D[] transitionPoints = DraftingShape.GetMetricsPoint(lineBefore,
                                lineAfter, arc.Radius, arc.AngleInRadians, 0);

                            points.Add(transitionPoints[0]);


                            double beforeLen = lineBefore.Length();
                            double afterLen = lineAfter.Length();
                            // Angle labels are drawn only for bends up to 150° whose neighbouring
                            // segments are both longer than 5, because the helper arc below uses
                            // points 5 units in from each line's end.
                            if (Math.Abs(arc.AngleInDegrees) <= 150 && beforeLen > 5 && afterLen > 5)
                            {



                                if (OutlineList[direction][i - 2] is BendLine && OutlineList[direction][i] is BendLine)
                                {

                                    // The angle arc runs through the transition point on the
                                    // chosen side and through points 5 units along the two lines
                                    // of the opposite outline.
                                    int direction2 = direction == 0 ? 1 : 0;

                                    BendLine lineBefore2 = DraftingShape.GetLineAt(OutlineList[direction2], i - 2, false);
                                    BendLine lineAfter2 = DraftingShape.GetLineAt(OutlineList[direction2], i, true);

                                    var a = new Arc(transitionPoints[0], lineBefore2.PointAt(lineBefore2.Length() - 5), lineAfter2.PointAt(5));
                                    a.Regen(0.01);

                                    Entities.Add(a, "MeasurementOL");

                                    // The chord is oriented left to right so that the rotated
                                    // label follows it. The label shows 180 minus the bend angle,
                                    // e.g. 90.0 for a 90° bend and 30.0 for a 150° bend.
                                    var centerLine = new Line(a.StartPoint, a.EndPoint);
                                    if (a.StartPoint.X < a.EndPoint.X)
                                        centerLine = new Line(a.StartPoint, a.EndPoint);
                                    else
                                        centerLine = new Line(a.EndPoint, a.StartPoint);

                                    Text text = new Text(centerLine.MidPoint, $"{(180 - arc.AngleInDegrees):0.0}", BendingRadius);
                                    text.Rotate(centerLine.Direction.AngleInXY, Vector3D.AxisZ, centerLine.MidPoint);
                                    text.Alignment = Text.alignmentType.MiddleCenter;
                                    Entities.Add(text, "MeasurementOL");
                                }

                            }

                            // When another bend and segment follow at i + 1 and i + 2, this
                            // segment's start point depends on whether that next bend uses the
                            // same outline.
                            if (i < OutlineList[0].Count - 2)
                            {

                                arc = OutlineList[0][i + 1] as BendArc;
                                if (arc == null)
                                    continue;

                                lineBefore = DraftingShape.GetLineAt(OutlineList[0], i, false);
                                lineAfter = DraftingShape.GetLineAt(OutlineList[0], i + 2, true);

                                signedAngle = arc.SignedAngleInRadians;
                                int directionOri = 0;

                                if (signedAngle < 0)
                                    directionOri = 1;
                                else
                                    directionOri = 0;

                                if (revert)
                                {
                                    if (directionOri == 0)
                                        directionOri = 1;
                                    else
                                        directionOri = 0;
                                }

                                // If the next bend uses the other outline, the start point is
                                // shifted by the material thickness along the segment's normal:
                                // the left normal for a negative next bend, the right normal
                                // otherwise. With thickness 2 and a segment along +X, a negative
                                // bend moves the point +2 in Y.
                                if (direction != directionOri)
                                {
                                    Vector3D zero;
                                    if (signedAngle < 0)
                                        zero = new Vector3D(-lineBefore.Direction.Y, lineBefore.Direction.X, 0);
                                    else
                                        zero = new Vector3D(lineBefore.Direction.Y, -lineBefore.Direction.X, 0);
                                    zero.Normalize();

                                    zero *= ViewModel.Profile.MaterialData.Thickness;

                                    points.Add(transitionPoints[1] + zero);
                                }
                                else
                                {
                                    points.Add(transitionPoints[1]);
                                }
                            }
                            else
                                points.Add(transitionPoints[1]);

                            // The last segment closes its pair with its own end point, taken from
                            // the chosen outline.
                            if (i == OutlineList[0].Count - 1)
                            {
                                BendLine line = DraftingShape.GetLineAt(OutlineList[direction], i, false);
                                points.Add(line.EndPoint);
                            }
                        }


                    }
                    else if (OutlineList[0][i] is BendArc)
                    {
                        // Arc signs are kept in order so that the k-th dimension below can use the
                        // k-th arc's sign for its offset side.
                        var arc = OutlineList[0][i] as BendArc;
                        if (signs.Count == 0)
                            signs.Add(arc.IsPositiv);
                        else
                        {
                            signs.Add(arc.IsPositiv);
                        }
                    }

                }


                // Each even index i starts a pair (points[i], points[i + 1]). With alternating
                // segments and bends, points 2 and 3 measure the segment at outline index 2, so i
                // also serves as the outline index.
                double sign = 0;
                int ind = 0;

                for (int i = 0; i < points.Count; i++)
                {
                    if (i % 2 == 0)
                    {
                        // beforeLine supplies only the conicity suffix. afterLine gives the
                        // direction and midpoint the dimension is placed against; a curve is
                        // replaced by its chord.
                        BendLine beforeLine = DraftingShape.GetLineAt(i, true);
                        BendLine afterLine = DraftingShape.GetLineAt(OutlineList[0], i, true);
                        if (OutlineList[0][i] is BendCurve)
                        {
                            BendCurve curve = OutlineList[0][i] as BendCurve;
                            afterLine = new BendLine(curve.StartPoint, curve.EndPoint);
                        }
                        Point3D point1 = points[i];
                        Point3D point2 = points[i + 1];

                        bool switchSide = false;
                        // The dimension plane follows the segment. Directions at or past D90
                        // rotate the plane by the angle minus π, i.e. the reversed direction, and
                        // switchSide records that flip for CheckProfileCrossing.
                        Plane plane = (Plane)Plane.XY.Clone();
                        if (afterLine.Direction.AngleInXY < D90)
                        {
                            plane.Rotate(afterLine.Direction.AngleInXY, Vector3D.AxisZ);
                            switchSide = false;
                        }
                        else
                        {
                            plane.Rotate(afterLine.Direction.AngleInXY - Math.PI, Vector3D.AxisZ);
                            switchSide = true;
                        }



                        // This is the segment's left normal, scaled to 10 units and negated when
                        // the matching arc is not positive. Once the arcs run out, the sign stays
                        // +1.
                        Vector3D tmpDir = new Vector3D(-afterLine.Direction.Y, afterLine.Direction.X);
                        tmpDir.Normalize();

                        if (ind < signs.Count && !signs[ind])
                            sign = -1;
                        else
                            sign = 1;
                        ind++;


                        tmpDir = tmpDir * 10 * sign;
                        var p = new devDept.Eyeshot.Entities.Point(points[i], 13);


                        LinearDim lin = null;
                        // The dimension line sits 10 units off the segment midpoint; when
                        // CheckProfileCrossing reports true, it moves to the opposite side.
                        if (CheckProfileCrossing(point1, point2, switchSide))
                            lin = new LinearDim(plane, point1, point2, afterLine.MidPoint - tmpDir, 4);
                        else
                            lin = new LinearDim(plane, point1, point2, afterLine.MidPoint + tmpDir, 4);

                        if (beforeLine != null)
                        {
                            // Conicity is shown rounded to a whole number in parentheses, e.g.
                            // (+3) or (-2); zero adds no suffix.
                            if (beforeLine.Conicity > 0)
                                lin.TextSuffix = $"(+{beforeLine.Conicity:0})";
                            else if (beforeLine.Conicity < 0)
                                lin.TextSuffix = $"({beforeLine.Conicity:0})";

                        }

                        lin.Billboard = true;
                        lin.Precision = 1;
                        lin.Selectable = false;

                        // For inch output, the inch mark is appended after any conicity suffix,
                        // and the displayed length is scaled by inchFactor.
                        if (MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
                        {
                            if (MachineConfigService.Instance.ConfigData.AppConfig.IsFractional)
                                lin.LinearDimensionUnits = devDept.Eyeshot.Entities.linearDimensionUnitsType.Fractional;
                            else
                                lin.LinearDimensionUnits = devDept.Eyeshot.Entities.linearDimensionUnitsType.Decimal;
                            lin.Precision = 3;
                            lin.TextSuffix += "\"";
                            lin.LinearScale = inchFactor;
                        }


                        Entities.Add(lin, "MeasurementOL");
                    }
                }

                System.Drawing.RectangleF rect = GetBoundingRect();

            }
            catch (Exception ex)
            {
                // Errors are shown to the user instead of propagating out of the regeneration.
                ViewModel.HotErrorMessage = ex.Message;
            }
        }

        /// <summary>
        /// Returns the XY extent of both outlines as a rectangle starting at (xMin, yMin). It loops
        /// to OutlineList[0].Count and indexes OutlineList[1] the same way, so outline 1 needs at
        /// least as many entries; null entries are skipped.
        /// </summary>
        private System.Drawing.RectangleF GetBoundingRect()
        {

            double xMin = double.MaxValue;
            double xMax = double.MinValue;
            double yMin = double.MaxValue;
            double yMax = double.MinValue;
            for (int i = 0; i < OutlineList[0].Count; i++)
            {
                Entity entity = OutlineList[0][i];

                if (entity != null)
                {
                    xMin = Math.Min(xMin, entity.BoxMin.X);
                    yMin = Math.Min(yMin, entity.BoxMin.Y);

                    xMax = Math.Max(xMax, entity.BoxMax.X);
                    yMax = Math.Max(yMax, entity.BoxMax.Y);
                }

                entity = OutlineList[1][i];

                if (entity != null)
                {
                    xMin = Math.Min(xMin, entity.BoxMin.X);
                    yMin = Math.Min(yMin, entity.BoxMin.Y);

                    xMax = Math.Max(xMax, entity.BoxMax.X);
                    yMax = Math.Max(yMax, entity.BoxMax.Y);
                }
            }

            return new System.Drawing.RectangleF((float)xMin, (float)yMin, (float)(xMax - xMin), (float)(yMax - yMin));
        }


        /// <summary>
        /// Recreates the Function layer with two pickable end markers and shows or hides it. Each
        /// circle carries its end line's ID in EntityData, which DraftingCopy.HandleMouseUp reads
        /// back as a string to pick the insert side. The layer is always emptied and the view
        /// redrawn, even when nothing is drawn.
        /// </summary>
        public void ShowEndPoints(bool show = true)
        {
            Layers.Empty("Function");
            Layers["Function"].Visible = show;
            if (DraftingList.Count > 0)
            {
                const double circleRadius = 30;
                const double lineRadius = 8;
                var height = Size.Height;
                // scale is screen pixels per world unit in Y, so marker sizes stay constant on
                // screen. With a 600-pixel view spanning 300 units, scale is 2, the circle radius
                // is 15 units and the cross half-length is 4.
                var scale = height / (upperRightWorldCoord.Y - lowerLeftWorldCoord.Y);

                var tmpRadius = circleRadius / scale;
                var lineLen = lineRadius / scale;

                BendLine firstLine = DraftingShape.GetEndingLine(true);
                BendLine lastLine = DraftingShape.GetEndingLine(false);

                // Circle on first point
                Region region = Region.CreateCircle(Plane.XY, firstLine.StartPoint, tmpRadius);
                region.Translate(0, 0, 1.1);
                region.ColorMethod = colorMethodType.byEntity;
                region.EntityData = firstLine.ID;
                Entities.Add(region, "Function");

                // Circle on last point
                region = Region.CreateCircle(Plane.XY, lastLine.EndPoint, tmpRadius);
                region.Translate(0, 0, 1.1);
                region.ColorMethod = colorMethodType.byEntity;
                region.EntityData = lastLine.ID;
                Entities.Add(region, "Function");

                // Each end also gets a cross centred on it, extending lineLen to either side.
                var p2D = lastLine.EndPoint;
                var x = p2D.X;
                var y = p2D.Y;
                var line = new Line(x - lineLen, y, x + lineLen, y);
                line.ColorMethod = colorMethodType.byLayer;
                line.Color = System.Drawing.Color.Black;
                Entities.Add(line, "Function");
                line = new Line(x, y - lineLen, x, y + lineLen);
                line.ColorMethod = colorMethodType.byLayer;
                line.Color = System.Drawing.Color.Black;
                Entities.Add(line, "Function");

                p2D = firstLine.StartPoint;
                x = p2D.X;
                y = p2D.Y;
                line = new Line(x - lineLen, y, x + lineLen, y);
                line.ColorMethod = colorMethodType.byLayer;
                line.Color = System.Drawing.Color.Black;
                Entities.Add(line, "Function");
                line = new Line(x, y - lineLen, x, y + lineLen);
                line.ColorMethod = colorMethodType.byLayer;
                line.Color = System.Drawing.Color.Black;
                Entities.Add(line, "Function");
                Entities.Regen();
            }
            Invalidate();
        }

        public void DebugStop()
        {
            var start = CalculateSheetWidth();
            var stop = CalculateSheetWidth2();
        }


        /// <summary>
        /// Aborts only curve drafting or measuring; other drafting states are left running.
        /// </summary>
        public void Cancel()
        {
            if (_draftingShape is DraftingCurve ||
                _draftingShape is MeasureFunction)
            {
                _draftingShape.Stop();
                _draftingShape = null;
                Invalidate();
            }
        }

    }


    /// <summary>
    /// A two-click copy tool. The first mouse-up finishes a box selection of edges, and the second
    /// picks an end marker from ShowEndPoints; Stop runs after the second click whatever was hit.
    /// </summary>
    public class DraftingCopy : DraftingState
    {
        public DraftingCopy()
        {
            CurrentState = DraftingCopyState.SelectEntites;
        }
        private DraftingCopyState CurrentState;

        /// <summary>
        /// Hides the Measurement and Drafting layers when present, then starts box-window selection
        /// for the Copy function.
        /// </summary>
        public override void Init()
        {
            base.Init();

            // hide unnecessary information
            if (DraftingFunction.Model.Layers.Contains("Measurement"))
                DraftingFunction.Model.Layers["Measurement"].Visible = false;
            if (DraftingFunction.Model.Layers.Contains("Drafting"))
                DraftingFunction.Model.Layers["Drafting"].Visible = false;

            DraftingFunction.Model.ActionMode = actionType.SelectByBoxWindow;
            DraftingFunction.ViewModel.SelectedDraftingFunction = Seltevik.App.ViewModels.DraftingFunction.Copy;
            DraftingFunction.Model.Invalidate();

            SetDrawingMessage(App.GetLocString("txt_SelectEdges"));
        }

        /// <summary>
        /// Clears the selection and the end markers, then refreshes the layers. It also runs when
        /// the first click selected nothing.
        /// </summary>
        public override void Stop()
        {
            base.Stop();
            DraftingFunction.Model.Entities.ClearSelection();
            DraftingFunction.Model.Layers.Empty("Function");
            DraftingFunction.Model.Layers["Function"].Visible = false;
            DraftingFunction.Model.UpdateLayers(false);
        }

        public override void HandleMouseUp(System.Drawing.Point mousePos)
        {
            base.HandleMouseUp(mousePos);

            switch (CurrentState)
            {
                case DraftingCopyState.SelectEntites:
                    // An empty selection ends the tool at once.
                    var total = DraftingFunction.Model.Entities.Where(e => e.Selected).Count();
                    if (total == 0)
                    {
                        Stop();
                        return;
                    }

                    CurrentState = DraftingCopyState.SelectInsertPoint;
                    DraftingFunction.Model.ShowEndPoints(true);
                    SetDrawingMessage(App.GetLocString("txt_SelectEndpoint"));

                    break;
                case DraftingCopyState.SelectInsertPoint:
                    // Only a hit on the Function layer counts; its EntityData is the end line ID
                    // set in ShowEndPoints.
                    var mouseOver = DraftingFunction.Model.GetEntityUnderMouseCursor(mousePos, true);
                    if (mouseOver != -1)
                    {
                        var ent = DraftingFunction.Model.Entities[mouseOver];
                        if (ent.LayerName == "Function")
                        {
                            var id = ent.EntityData as string;
                            Insert(id);
                        }
                    }
                    Stop();
                    break;
            }
        }

        /// <summary>
        /// Duplicates the selected part of the profile sequence onto the clicked end. An ID that
        /// matches neither the first nor the last step is ignored.
        /// </summary>
        private void Insert(string id)
        {
            if (id != DraftingFunction.ViewModel.Profile.Sequence.First().ID && id != DraftingFunction.ViewModel.Profile.Sequence.Last().ID)
                return;

            // Get edge id's that needs to be duplicated
            List<String> entityIds = DraftingFunction.Model.Entities.
                Where(e => e.Selected && !(e is BendArc) && e is IBendEntity).Select(e => (e as IBendEntity).ID).ToList();

            bool addToBack = true;
            if (DraftingFunction.ViewModel.Profile.Sequence[0].ID == id)
                addToBack = false;

            // Finds the lowest and highest sequence index among the selected IDs, and everything
            // between them is copied: selected steps 2 and 4 copy steps 2, 3 and 4. If no selected
            // ID is in the sequence, nothing changes and no undo snapshot is taken.
            int sequenceStart = int.MaxValue;
            int sequenceEnd = int.MinValue;
            for (int i = 0; i < DraftingFunction.ViewModel.Profile.Sequence.Count; i++)
            {
                if (entityIds.Contains(DraftingFunction.ViewModel.Profile.Sequence[i].ID))
                {
                    if (sequenceStart > i)
                        sequenceStart = i;
                    if (sequenceEnd < i)
                        sequenceEnd = i;
                }
            }

            if (sequenceStart < int.MaxValue && sequenceEnd > int.MinValue)
            {
                // The snapshot is taken before any change to the sequence, so the insert can be
                // undone.
                DraftingFunction.Model.PushUndoSnapshot();

                // Sum of all step angles, rounded to 3 places and reduced by one subtraction of
                // 360 when above 180, e.g. 270 becomes -90.
                double mTotalAngle = Math.Round(DraftingFunction.ViewModel.Profile.Sequence.Sum(s => s.Angle), 3);

                int indexMaterialBefore = DraftingFunction.ViewModel.Profile.Sequence.Count - 1;
                List<SequenceStep> tmpList = new List<SequenceStep>();
                for (int i = sequenceStart; i <= sequenceEnd; i++)
                {
                    // Clones get fresh edge IDs so they differ from the originals, and they never
                    // keep the first flag.
                    var tmpShape = (SequenceStep)DraftingFunction.ViewModel.Profile.Sequence[i].Clone();
                    tmpShape.IsFirst = false;
                    tmpShape.ID = DraftingFunction.ViewModel.Profile.GetNextEdgeId();
                    if (addToBack)
                        DraftingFunction.ViewModel.Profile.Sequence.Add(tmpShape);
                    else
                        tmpList.Add(tmpShape);
                }

                if (mTotalAngle > 180)
                    mTotalAngle -= 360;

                if (addToBack)
                {
                    // The first appended clone gets the first step's angle minus the total,
                    // rounded, then % 180, which keeps the sign. For example, a first angle of 0
                    // and a total of 90 give -90.
                    DraftingFunction.ViewModel.Profile.Sequence[indexMaterialBefore + 1].Angle = Math.Round(DraftingFunction.ViewModel.Profile.Sequence[0].Angle - mTotalAngle, 3) % 180;
                }

                if (tmpList.Count > 0 && !addToBack)
                {
                    tmpList[0].Angle = tmpList[0].Angle;
                    // When inserting at the front, the old first step takes the corrected angle
                    // instead and loses its first flag.
                    DraftingFunction.ViewModel.Profile.Sequence[0].Angle = Math.Round(DraftingFunction.ViewModel.Profile.Sequence[0].Angle - mTotalAngle, 3) % 180;
                    DraftingFunction.ViewModel.Profile.Sequence[0].IsFirst = false;
                    // Inserting from the last clone back to index 0 leaves the clones in their
                    // original order ahead of the old steps.
                    for (int i = tmpList.Count - 1; i >= 0; i--)
                    {
                        double x = DraftingFunction.ViewModel.Profile.Sequence[0].Angle;
                        DraftingFunction.ViewModel.Profile.Sequence.Insert(0, tmpList[i]);
                    }
                    DraftingFunction.ViewModel.Profile.Sequence[0].IsFirst = true;
                }

                // Rebuilds the drawn profile from the changed sequence.
                DraftingFunction.Model.GetProfileFromSequence();
            }
        }

        /// <summary>
        /// States of the copy tool, in click order.
        /// </summary>
        private enum DraftingCopyState
        {
            SelectEntites,
            SelectInsertPoint
        }
    }
}
