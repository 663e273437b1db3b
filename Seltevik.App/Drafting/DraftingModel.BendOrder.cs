/*
 * Partial of the drafting design control for bend-order mode. It draws numbered markers on bends,
 * computes and stores bend positions in the profile's bend setup, checks the largest reachable
 * bend angle per tool radius, and switches layer visibility for the current view and mode. Marker
 * drawing and position calculation read DraftingList together with the two sides in OutlineList,
 * which are indexed in step with DraftingList. OnEnterBendOrder rebuilds the outline and the
 * standard order when the profile changed, then fills BendSetup.BendPos, which CheckMaxBendAngle
 * and the step counters later read.
 */
using Seltevik.App.ViewModels;
using Seltevik.App.ViewModels.Controls;
using Seltevik.App.Core;
using Eyeshot = devDept.Eyeshot;
using Eyeshot_Entities = devDept.Eyeshot.Entities;
using Eyeshot_Controls = devDept.Eyeshot.Control;
using Geometry = devDept.Geometry;
using OdApiJson = Newtonsoft.Json;
using System;
using System.Linq;
using System.Drawing;
using System.Collections.Generic;
using Seltevik.Localization;

namespace Seltevik.App.Drafting
{
    public partial class DraftingModel : devDept.Eyeshot.Control.Design
    {
        /// <summary>
        /// Rebuilds the bend-order markers from scratch. nextOrderNumber starts at 1 and is raised
        /// past every order number met, so afterwards it is one above the highest BendOrder1 or
        /// BendOrder2 shown.
        /// </summary>
        public void ChangeBendorder()
        {
            Layers.Empty("BendingCircles");
            Layers.Empty("BendingStart");
            nextOrderNumber = 1;
            double circleSize = 5;
            double textSize = 4;

            // Narrow profiles shrink the markers proportionally. For example, a width of 200 gives
            // factor 0.5, a circle size of 2.5 and a text size of 2. A width of 400 or more, or of
            // zero or less, keeps the full size.
            var factor = 1.0;
            if (ViewModel.Profile.ProfileWidth > 0 && ViewModel.Profile.ProfileWidth < 400)
                factor = ViewModel.Profile.ProfileWidth / 400.0;

            circleSize = circleSize * factor;
            textSize = textSize * factor;

            // Start and end markers are drawn only when both the first and the last drafting
            // element is a BendLine or BendCurve.
            if (DraftingList.Count > 0 && (DraftingList[0] is BendLine || DraftingList[0] is BendCurve) && (DraftingList[DraftingList.Count - 1] is BendLine || DraftingList[DraftingList.Count - 1] is BendCurve))
            {
                // s spans the start points of the first element on both outline sides, and e spans
                // the end points of the last one. The outline sides are read with DraftingList's
                // indices, so each side needs at least as many entries as DraftingList.
                BendLine s = new BendLine(((Eyeshot_Entities.ICurve)OutlineList[0][0]).StartPoint, ((Eyeshot_Entities.ICurve)OutlineList[1][0]).StartPoint);
                BendLine e = new BendLine(((Eyeshot_Entities.ICurve)OutlineList[0][DraftingList.Count - 1]).EndPoint,
                    ((Eyeshot_Entities.ICurve)OutlineList[1][DraftingList.Count - 1]).EndPoint);
                Geometry.Point3D p1;
                Geometry.Point3D p2;


                // BowIndex selects which profile end is the bending start. With 0 the start marker
                // sits at the midpoint of s; otherwise the two ends are swapped.
                if (ViewModel.Profile.BendSetup.BowIndex == 0)
                {
                    p1 = new Geometry.Point3D((s).MidPoint.X, (s).MidPoint.Y);
                    p2 = new Geometry.Point3D((e).MidPoint.X, (e).MidPoint.Y);
                }
                else
                {
                    p1 = new Geometry.Point3D((e).MidPoint.X, (e).MidPoint.Y);
                    p2 = new Geometry.Point3D((s).MidPoint.X, (s).MidPoint.Y);
                }
                // The hexagon with a "*" marks the start and the plain circle marks the end. Their
                // EntityData tags "START" and "END" tell them apart.
                Eyeshot_Entities.Region reg = Eyeshot_Entities.Region.CreateHexagon(p1.X, p1.Y, circleSize, 0, false);
                // Lifting regions to z 1 and text to z 1.1 keeps the markers above the profile and
                // the text above its marker.
                reg.Translate(0, 0, 1);
                reg.ColorMethod = devDept.Eyeshot.Entities.colorMethodType.byEntity;
                reg.EntityData = "START";

                Entities.Add(reg, "BendingStart");

                Eyeshot_Entities.Text newText = new Eyeshot_Entities.Text(p1.X, p1.Y, "*", textSize)
                {
                    Alignment = Eyeshot_Entities.Text.alignmentType.BottomCenter,
                    Color = Color.Black,
                    ColorMethod = Eyeshot.Entities.colorMethodType.byLayer
                };
                newText.Translate(0, 0, 1.1);
                Entities.Add(newText, "BendingStart");

                reg = Eyeshot_Entities.Region.CreateCircle(p2.X, p2.Y, circleSize);
                reg.Translate(0, 0, 1);
                reg.EntityData = "END";
                reg.ColorMethod = devDept.Eyeshot.Entities.colorMethodType.byEntity;
                Entities.Add(reg, "BendingStart");
            }

            for (int i = 0; i < DraftingList.Count; i++)
            {
                // For an arc, the marker sits midway between the midpoints of the matching arcs on
                // both outline sides, which is the middle of the material thickness.
                if (DraftingList[i] is BendArc)
                {
                    BendArc bend = DraftingList[i] as BendArc;
                    BendArc o = OutlineList[0][i] as BendArc;
                    // Rotating the centre-to-start vector by half the sweep around Z points it at
                    // the arc's middle. Adding the centre back turns it into a point on the arc.
                    // For example, a start angle of 0 and an end angle of 90 rotate the vector by
                    // 45.
                    Geometry.Vector3D v1 = new Geometry.Vector3D(o.StartPoint.X - o.Center.X, o.StartPoint.Y - o.Center.Y, o.StartPoint.Z - o.Center.Z);

                    Geometry.Rotation rot;
                    rot = new Geometry.Rotation((o.EndAngle - o.StartAngle) / 2, Geometry.Vector3D.AxisZ, Geometry.Point3D.Origin);

                    v1.TransformBy(rot);
                    v1.X = o.Center.X + v1.X;
                    v1.Y = o.Center.Y + v1.Y;
                    v1.Z = o.Center.Z + v1.Z;

                    BendArc b = OutlineList[1][i] as BendArc;
                    Geometry.Vector3D v2 = new Geometry.Vector3D(b.StartPoint.X - b.Center.X, b.StartPoint.Y - b.Center.Y, b.StartPoint.Z - b.Center.Z);

                    rot = new Geometry.Rotation((b.EndAngle - b.StartAngle) / 2, Geometry.Vector3D.AxisZ, Geometry.Point3D.Origin);

                    v2.TransformBy(rot);
                    v2.X = b.Center.X + v2.X;
                    v2.Y = b.Center.Y + v2.Y;
                    v2.Z = b.Center.Z + v2.Z;

                    // Only X and Y are averaged; Z stays at the default of the new point before
                    // the marker is lifted.
                    Geometry.Point3D p = new Geometry.Point3D();
                    p.X = (v1.X + v2.X) / 2;
                    p.Y = (v1.Y + v2.Y) / 2;

                    Eyeshot_Entities.Region reg = Eyeshot_Entities.Region.CreateCircle(p.X, p.Y, circleSize);
                    reg.Translate(0, 0, 1);
                    reg.ColorMethod = devDept.Eyeshot.Entities.colorMethodType.byEntity;
                    Entities.Add(reg, "BendingCircles");

                    // Looks up the bow for this bend by ID; bow may be null.
                    var bow = ViewModel.Profile.BendSetup.GetBow(bend.ID);

                    Eyeshot_Entities.Text newText;
                    // A bend without an enabled second step shows a single number, or "?" when its
                    // order is not valid. Everything else shows both steps as "a/b" with "?" for a
                    // zero. For example, BendOrder1 3 and BendOrder2 0 give "3/?".
                    if (bend.IsBend && (bow == null || !bow.EnableSecondStep))
                    {
                        if (bend.BendOrderValid)
                            newText = new Eyeshot_Entities.Text(p, "" + bend.BendOrder1, textSize);
                        else
                            newText = new Eyeshot_Entities.Text(p, "?", textSize);

                        if (bend.BendOrder1 >= nextOrderNumber)
                            nextOrderNumber = bend.BendOrder1 + 1;
                    }
                    else
                    {
                        newText = new Eyeshot_Entities.Text(p, string.Format("{0}/{1}", (bend.BendOrder1 == 0 ? "?" : bend.BendOrder1.ToString()), (bend.BendOrder2 == 0 ? "?" : bend.BendOrder2.ToString())), textSize);

                        if (bend.BendOrder1 >= nextOrderNumber)
                            nextOrderNumber = bend.BendOrder1 + 1;
                        if (bend.BendOrder2 >= nextOrderNumber)
                            nextOrderNumber = bend.BendOrder2 + 1;
                    }

                    newText.Alignment = Eyeshot_Entities.Text.alignmentType.BottomCenter;
                    newText.Color = Color.Black;
                    newText.ColorMethod = Eyeshot.Entities.colorMethodType.byLayer;
                    newText.Translate(0, 0, 1.1);

                    Entities.Add(newText, "BendingCircles");
                }
                else if (DraftingList[i] is BendCurve)
                {
                    // A curve's marker goes at the midpoint of the first outline side only, with
                    // no averaging between the two sides.
                    BendCurve bend = DraftingList[i] as BendCurve;
                    BendCurve o = OutlineList[0][i] as BendCurve;

                    Eyeshot_Entities.Region reg = Eyeshot_Entities.Region.CreateCircle(o.MidPoint.X, o.MidPoint.Y, circleSize);
                    reg.Translate(0, 0, 1);
                    reg.ColorMethod = devDept.Eyeshot.Entities.colorMethodType.byEntity;
                    Entities.Add(reg, "BendingCircles");

                    Eyeshot_Entities.Text newText;
                    if (bend.BendOrderValid)
                        newText = new Eyeshot_Entities.Text(o.MidPoint, "" + bend.BendOrder1, textSize);
                    else
                        newText = new Eyeshot_Entities.Text(o.MidPoint, "?", textSize);

                    if (bend.BendOrder1 >= nextOrderNumber)
                        nextOrderNumber = bend.BendOrder1 + 1;

                    newText.Alignment = Eyeshot_Entities.Text.alignmentType.BottomCenter;
                    newText.Color = Color.Black;
                    newText.ColorMethod = Eyeshot.Entities.colorMethodType.byLayer;
                    newText.Translate(0, 0, 1.1);

                    Entities.Add(newText, "BendingCircles");
                }
            }

            // Shows or hides the marker layers for the current mode and view, then redraws.
            UpdateLayers(true);
        }

        /// <summary>
        /// Resets the simulation to step 0, homes the bending machine, removes the sheet, refreshes
        /// the layers and re-enables the machine start button.
        /// </summary>
        public void OnLeaveBendOrder()
        {
            ViewModel.SimuOrderNumber = 0;
            ViewModel.SimulationModel.HomeBending();
            ViewModel.SimulationModel.RemoveSheet();
            UpdateLayers(true);

            GlobalMachineControlViewModel.Instance.EnableStartButton();
        }

        /// <summary>
        /// Starts the animation if it is idle and checks the angle limit against the setup as it
        /// stands. The setup is rebuilt when it is missing, has no BendPos, or the profile checksum
        /// no longer matches.
        /// </summary>
        public void OnEnterBendOrder()
        {
            if (!ViewModel.SimulationModel.IsAnimationRunning)
                ViewModel.SimulationModel.StartAnimation();

            CheckMaxBendAngle();
            if (ViewModel.Profile.BendSetup == null || ViewModel.Profile.Checksum != ViewModel.Profile.CalculateChecksum() || ViewModel.Profile.BendSetup.BendPos == null)
            {
                // wasNull records a fresh setup, so UpsideDown is switched on below only the first
                // time a setup is built.
                bool wasNull = ViewModel.Profile.BendSetup == null || ViewModel.Profile.BendSetup.BendPos == null;

                var bendSetup = ViewModel.Profile.BendSetup;

                if (bendSetup == null)
                    bendSetup = new BendSetup();

                // Stores the current checksum in the setup that is being rebuilt.
                bendSetup.Checksum = ViewModel.Profile.CalculateChecksum();

                // Regenerates the outline when none exists yet or when the profile geometry
                // changed.
                if (OutlineList[0].Count == 0 || ViewModel.Profile.Checksum != ViewModel.Profile.CalculateChecksum())
                    CreateOutline(true);

                int numBows = CreateStandardBendOrder();
                Bow[][] b = CalcBendPos();

                // b holds two candidate bow arrays, one per outline side. The side whose order-1
                // bow has the larger Pos is chosen, and StartShortPartInside picks the other side.
                // First throws if a side has no bow with Order1 equal to 1.
                if (b[0].Length > 0)
                {
                    Bow b1 = b[0].First(b => b.Order1 == 1);
                    Bow b2 = b[1].First(b => b.Order1 == 1);

                    int bowPos = 0;
                    if (b2.Pos > b1.Pos)
                        bowPos = 1;

                    if (bendSetup.StartShortPartInside)
                    {
                        if (bowPos == 1)
                            bowPos = 0;
                        else
                            bowPos = 1;
                    }

                    Bow firstBend = b[bowPos].First(b => b.Order1 == 1);

                    // The single & evaluates both sides. The profile is turned upside down only
                    // for a new setup whose first bend has a positive angle.
                    if (firstBend.Angle > 0 & wasNull)
                        ViewModel.UpsideDown = true;

                    bendSetup.BowIndex = bowPos;
                    bendSetup.CopyToFlipRotate(b[bowPos]);
                    // The chosen side's array becomes BendPos, and its index is kept in BowIndex
                    // for ChangeBendorder's start and end markers.
                    bendSetup.BendPos = b[bowPos];
                }
                ViewModel.Profile.BendSetup = bendSetup;
            }
            if (ViewModel.Profile.BendSetup != null && ViewModel.Profile.BendSetup.BendPos != null)
            {
                // MaxStep is the highest Order1 or Order2 over all bows. SimuOrderNumber becomes 1
                // when there is any step and 0 when MaxStep is 0. Max throws on an empty BendPos.
                int maxID = Math.Max(ViewModel.Profile.BendSetup.BendPos.Max(b => b.Order1), ViewModel.Profile.BendSetup.BendPos.Max(b => b.Order2));
                ViewModel.MaxStep = maxID;
                ViewModel.SimuOrderNumber = Math.Min(1, ViewModel.MaxStep);
            }
            else
                ViewModel.MaxStep = 0;

            ViewModel.DrawingMessage = "";

            ViewModel.SimulationModel.IsManualMoveGripper = ViewModel.Profile.BendSetup.IsUseGripper;
            ViewModel.SimulationModel.IsGripperEnabled = !ViewModel.Profile.BendSetup.IsGripperOff;

            // Undo is offered only when there are steps, and redo starts out unavailable.
            ViewModel.IsUndoAvailable = ViewModel.MaxStep > 0;
            ViewModel.IsRedoAvailable = false;
            // Checks again so the limit reflects the tool radii of the bend positions just built.
            CheckMaxBendAngle();
        }

        /// <summary>
        /// Recomputes the bend positions and copies the fresh angle, order and conicity values into
        /// the stored BendPos before simulating. changed is set when the outline was rebuilt or the
        /// start side was flipped.
        /// </summary>
        private void SetBendPos()
        {
            bool changed = false;
            if (OutlineList[0].Count == 0 || ViewModel.Profile.Checksum != ViewModel.Profile.CalculateChecksum() || ConicityChanged)
            {
                changed = true;
                // Conicity edits force a rebuild as well. The flag is cleared so the next call
                // rebuilds only after another change.
                CreateOutline(!IsDrawing);
                ConicityChanged = false;
            }

            // The standard order is regenerated only outside bend-order mode, so an order being
            // edited in that mode is kept.
            if (!IsBendOrder)
                CreateStandardBendOrder();

            Bow[][] b = CalcBendPos();
            // FirstOrDefault falls back to each side's first bow when no bow has order 1. Each
            // side therefore needs at least one bow.
            Bow b1 = b[0].FirstOrDefault(b => b.Order1 == 1);
            Bow b2 = b[1].FirstOrDefault(b => b.Order1 == 1);

            if (b1 == null)
                b1 = b[0][0];

            if (b2 == null)
                b2 = b[1][0];

            int bowPos = 0;
            if (b2.Pos > b1.Pos)
                bowPos = 1;


            if (ViewModel.Profile.BendSetup.StartShortPartInside)
            {
                if (bowPos == 1)
                    bowPos = 0;
                else
                    bowPos = 1;
                changed = true;
            }

            ViewModel.Profile.BendSetup.BowIndex = bowPos;


            // When the array is replaced, CopyProperties is called with the old array first and
            // the new one second before the new array is stored.
            if (changed || ViewModel.Profile.BendSetup.BendPos == null)
            {
                if (ViewModel.Profile.BendSetup.BendPos != null)
                    Bow.CopyProperties(ViewModel.Profile.BendSetup.BendPos, b[bowPos]);

                ViewModel.Profile.BendSetup.BendPos = b[bowPos];
            }

            // Copies the recomputed values index by index, so BendPos must be at least as long as
            // the new array.
            for (int i = 0; i < b[bowPos].Length; i++)
            {
                ViewModel.Profile.BendSetup.BendPos[i].Angle = b[bowPos][i].Angle;
                ViewModel.Profile.BendSetup.BendPos[i].OrigAngle = b[bowPos][i].OrigAngle;
                ViewModel.Profile.BendSetup.BendPos[i].Order1 = b[bowPos][i].Order1;
                ViewModel.Profile.BendSetup.BendPos[i].Order2 = b[bowPos][i].Order2;
                ViewModel.Profile.BendSetup.BendPos[i].Conicity = b[bowPos][i].Conicity;
                ViewModel.Profile.BendSetup.BendPos[i].ConicityRev = b[bowPos][i].ConicityRev;
            }

            // Runs the bending simulation with -1 as its step argument.
            SimulateBending(-1);
        }

        /// <summary>
        /// Shows the localized prompt that asks the user to select an alignment edge.
        /// </summary>
        public void OnEnterAlign()
        {
            ViewModel.DrawingMessage = App.GetLocString("txt_SelectAlignmentEdge");
        }

        /// <summary>
        /// Drawing mode uses zoom and pan without rotation. The Profile layer is refilled from
        /// DraftingList when it exists, so it shows the current drafting elements.
        /// </summary>
        public void OnEnterDrawing()
        {
            ActionMode = Eyeshot.actionType.None;
            Viewports[0].Zoom.Enabled = true;
            Viewports[0].Rotate.Enabled = false;
            Viewports[0].Pan.Enabled = true;

            if (Layers.Contains("Profile"))
            {
                Layers.Empty("Profile");
                Entities.AddRange(DraftingList, "Profile");
            }

            RegenerateMetrics();
            UpdateLayers();

            ViewModel.DrawingMessage = "";
            ViewModel.IsUndoAvailable = UndoStack.IsEnabled;
            ViewModel.IsRedoAvailable = RedoStack.IsEnabled;
            CheckMaxBendAngle();

            Invalidate();
        }

        /// <summary>
        /// usedToolRadius maps each distinct tool radius to the largest angle collision detection
        /// allows for it. It is cleared first so radii from an earlier setup do not count.
        /// </summary>
        private void CheckMaxBendAngle()
        {
            usedToolRadius.Clear();

            if (ViewModel.Profile.BendSetup?.BendPos == null)
                return;

            // A positive user-defined radius overrides the material's tool radius.
            double r = ViewModel.Profile.BendSetup.UserDefinedToolRadius > 0 ?
                ViewModel.Profile.BendSetup.UserDefinedToolRadius :
                ViewModel.Profile.MaterialData.MaterialBendInfo.ToolRadius;

            ViewModel.SimulationModel.Material = ViewModel.Profile.MaterialData;
            double maxAngle = ViewModel.SimulationModel.BendCollisionDetection(r);
            usedToolRadius.Add(r, maxAngle);

            // Collision detection runs once for each distinct radius used by a bend position.
            for (int i = 0; i < ViewModel.Profile.BendSetup.BendPos.Length; i++)
            {
                r = ViewModel.Profile.BendSetup.BendPos[i].ToolRadius;
                if (!usedToolRadius.ContainsKey(r))
                {
                    maxAngle = ViewModel.SimulationModel.BendCollisionDetection(r);
                    usedToolRadius.Add(r, maxAngle);
                }
            }

            // The overall limit is the smallest per-radius limit. For example, radii 1.0 giving
            // 120 and 2.0 giving 95 yield a limit of 95.
            maxAngle = usedToolRadius.Values.Min();

            // The view's limit is capped at 150, while the setup keeps the uncapped value.
            ViewModel.MaxBendAngle = Math.Min(150, maxAngle);
            ViewModel.Profile.BendSetup.MaxBendAngle = maxAngle;

            // The error message is updated only when the limit is below 150. The loop starts at
            // index 1, so the first sequence entry's angle is not compared.
            if (ViewModel.Profile.Sequence != null && ViewModel.Profile.BendSetup.MaxBendAngle < 150)
            {
                double max = 0;
                for (int i = 1; i < ViewModel.Profile.Sequence.Count; i++)
                {
                    if (Math.Abs(ViewModel.Profile.Sequence[i].Angle) > max)
                        max = Math.Abs(ViewModel.Profile.Sequence[i].Angle);
                }

                if (max > ViewModel.Profile.BendSetup.MaxBendAngle)
                {
                    ViewModel.HotErrorMessage = string.Format(App.GetLocString("txt_MaxBendAngleExceeded"), ViewModel.Profile.BendSetup.MaxBendAngle);
                }
                else
                {
                    ViewModel.HotErrorMessage = "";
                }
            }
        }

        ///////////////////////////////////////////////////////////////////
        public void UpdateLayers(bool invalidate = false)
        {
            bool is3D = ViewModel.IsView3D;
            bool isFlat = ViewModel.IsViewFlat;
            // In the 2D view, drawing mode shows the drafting and on-material measurement layers,
            // while the profile view shows the outlines and outline measurements instead.
            bool isPosOnMaterial = ViewModel.IsView2D && IsDrawing;
            bool isProfile = ViewModel.IsView2D && !IsDrawing;
            bool showMeasurement = ViewModel.IsView2D && !IsDrawing;
            bool showBendCircles = IsBendOrder && !ViewModel.IsView3D;
            // The measure-function layer appears only in the 2D profile view while the measure
            // drafting mode is selected.
            bool showMiFu = ViewModel.IsView2D && !IsDrawing && (ViewModel.SelectedDraftingMode == DraftingMode.Measure);

            if (Layers.Contains("Outline"))
            {
                Layers["Outline"].Visible = isProfile;
            }
            if (Layers.Contains("Outline1"))
            {
                Layers["Outline1"].Visible = isProfile;
            }
            if (Layers.Contains("Outline2"))
            {
                Layers["Outline2"].Visible = isProfile;
            }
            if (Layers.Contains("Outline3"))
            {
                Layers["Outline3"].Visible = isProfile;
            }
            if (Layers.Contains("Outline4"))
            {
                Layers["Outline4"].Visible = isProfile;
            }

            if (Layers.Contains("MeasurementOL")) Layers["MeasurementOL"].Visible = showMeasurement;
            if (Layers.Contains("Measurement")) Layers["Measurement"].Visible = isPosOnMaterial;
            if (Layers.Contains("MeasureFunction")) Layers["MeasureFunction"].Visible = showMiFu;
            if (Layers.Contains("Profile")) Layers["Profile"].Visible = isPosOnMaterial;
            if (Layers.Contains("Drafting")) Layers["Drafting"].Visible = isPosOnMaterial;
            if (Layers.Contains("BendingCircles")) Layers["BendingCircles"].Visible = showBendCircles;
            if (Layers.Contains("BendingStart")) Layers["BendingStart"].Visible = showBendCircles;
            if (Layers.Contains("EditRegion")) Layers["EditRegion"].Visible = false;
            if (Layers.Contains("Flat")) Layers["Flat"].Visible = isFlat;
            if (Layers.Contains("Mesh")) Layers["Mesh"].Visible = is3D;
            if (Layers.Contains("Debug")) Layers["Debug"].Visible = is3D;
            if (Layers.Contains("Machine")) Layers["Machine"].Visible = is3D;

            // Callers pass true to redraw at once. The default leaves the redraw to the caller, as
            // OnEnterDrawing does.
            if (invalidate)
                Invalidate();
        }
    }
}
