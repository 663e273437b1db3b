/*
 * Rebuilds the drawing model after profile edits and keeps the undo, redo and bend-order state in
 * step with the view model. FullRefresh is the central pass: it clears the error text and pointer,
 * rebuilds the Profile layer and the composite curve, then the vertices, dimensions and outline,
 * then either bend positions or commands, and finally redraws. Undo and Redo swap sequence
 * snapshots between the two stacks and ViewModel.Profile.Sequence, then rebuild through
 * GetProfileFromSequence and FullRefresh. DraftingList is the shared source for all of this.
 * _profileCurve and MeasureList are built during a refresh and then read by the crossing checks.
 */
using System.Collections.ObjectModel;
using Seltevik.App.Core;
using Seltevik.App.ViewModels;
using Seltevik.Config;
using devDept.Eyeshot.Control;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace Seltevik.App.Drafting
{
    public partial class DraftingModel : Design
    {
        #region Legacy measurement

        /// <summary>
        /// Regenerates dimensions of the 3D profile. Contains hack with 'GetMetricsPoint' to calculate
        /// lenght of each flap correctly.
        /// </summary>
        private void RegenerateMetrics()
        {
            // Without a Measurement layer the method returns before anything is cleared, so
            // MeasureList and the EditRegion layer keep their old contents.
            if (!Layers.Contains("Measurement"))
                return;

            // Any exception during the rebuild is caught here and its message is shown through
            // HotErrorMessage. Dimensions added before the failure stay in the Measurement layer.
            try
            {
                // Both layers and MeasureList are emptied first so that repeated refreshes do not
                // stack duplicate dimensions.
                Layers.Empty("Measurement");
                Layers.Empty("EditRegion");
                MeasureList.Clear();

                List<bool> genIsPositiv = [];

                // Collects the endpoints of each flap. The first line adds its start, each later
                // line adds the points that GetMetricsPoint returns, and the last line adds its
                // end. The second loop reads entries i and i+1 at even i, so these points must
                // line up with the DraftingList indices.
                List<Point3D> metricPoints = [];

                for (int i = 0; i < DraftingList.Count; i++)
                {
                    if (DraftingList[i] is BendLine or BendCurve)
                    {
                        // The first element has no bend before it, so its start point opens the
                        // chain.
                        if (i == 0)
                        {
                            BendLine bLine = DraftingShape.GetLineAt(i, true);
                            metricPoints.Add(bLine.StartPoint);
                        }
                        else if (i >= 2)
                        {
                            // The previous line sits two places back because a bend arc lies
                            // between consecutive lines. A line at index 1 therefore adds nothing
                            // here.
                            BendLine preLine = DraftingShape.GetLineAt(i - 2, false);

                            // If the element before this line is not a BendArc, continue also
                            // skips the end-point step below, even when this is the last element.
                            if (DraftingList[i - 1] is not BendArc draftingArc)
                                continue;

                            BendLine postLine = DraftingShape.GetLineAt(i, true);


                            // The corner points come from the neighbouring lines, BendingRadius
                            // and the arc angle in radians, not from the plain line ends.
                            Point3D[] cPoints = DraftingShape.GetMetricsPoint(preLine, postLine, BendingRadius, draftingArc.AngleInRadians, 0);
                            metricPoints.AddRange(cPoints);
                        }

                        // The last element closes the chain with its end point.
                        if (i == DraftingList.Count - 1)
                        {
                            BendLine eLine = DraftingShape.GetLineAt(i, false);
                            metricPoints.Add(eLine.EndPoint);
                        }
                    }
                    else if (DraftingList[i] is BendArc)
                    {
                        // Each arc gets either a gap dimension for a folded hem at the first or
                        // last bend, or an angular dimension, plus a small circular pick region.
                        BendArc bArc = DraftingList[i] as BendArc;
                        if (genIsPositiv.Count == 0)
                            genIsPositiv.Add(bArc!.IsPositiv);
                        else
                        {
                            genIsPositiv.Add(bArc!.IsPositiv);
                        }

                        // Add dimensions to the first or last bending edge
                        if (Math.Abs(bArc.AngleInDegrees) > 150 && bArc.FlapSize >= 0 && (i == 1 || i == DraftingList.Count - 2))
                        {
                            // This branch runs only for arcs at index 1 or Count-2 whose angle
                            // exceeds 150 degrees in magnitude and whose FlapSize is not negative.
                            // It measures the distance from the free profile end to the line
                            // across the fold.
                            Point3D pnt;
                            BendLine draftingLine;

                            if (i == 1)
                            {
                                pnt = DraftingShape.GetLineAt(0, true).StartPoint;
                                draftingLine = DraftingShape.GetLineAt(2, false);
                            }
                            else
                            {
                                pnt = DraftingShape.GetLineAt(i + 1, true).EndPoint;
                                draftingLine = DraftingShape.GetLineAt(i - 1, false);
                            }
                            // Takes a perpendicular to the facing line, on a side chosen by the
                            // bend sign. For a direction of (1,0), a positive arc gives (0,-1) and
                            // a negative arc gives (0,1).
                            Vector3D direction;
                            if (bArc.IsPositiv)
                                direction = new Vector3D(draftingLine.Direction.Y, -draftingLine.Direction.X);
                            else
                                direction = new Vector3D(-draftingLine.Direction.Y, draftingLine.Direction.X);
                            direction.Normalize();

                            // The test ray is 100 units long, so a hem gap wider than that
                            // produces no intersection and no dimension.
                            BendLine tLine = new BendLine(new Segment2D(pnt, pnt + direction* 100));
                            Point3D[] tPoints = tLine.IntersectWith(draftingLine, 0, true);

                            // Exactly one hit is required. Zero or several hits skip the
                            // dimension.
                            if (tPoints.Length == 1)
                            {
                                double distance = pnt.DistanceTo(tPoints[0]);
                                // The hit lies on the ray, so stepping the measured distance along
                                // the unit direction lands on the intersection point.
                                Point3D endPoint = pnt + direction* distance;

                                BendLine metricLine = new BendLine(pnt, endPoint);
                                // Plane.XY is cloned so that rotating it does not change the
                                // shared static plane.
                                Plane metricPlane = (Plane)Plane.XY.Clone();


                                // For angles below D90, the plane's X axis follows the dimension
                                // line. For larger angles it is turned by a further π, so it
                                // points the opposite way.
                                if (metricLine.Direction.AngleInXY < D90)
                                {
                                    metricPlane.Rotate(metricLine.Direction.AngleInXY, Vector3D.AxisZ);
                                }
                                else
                                {
                                    metricPlane.Rotate(metricLine.Direction.AngleInXY - Math.PI, Vector3D.AxisZ);
                                }

                                Vector3D vec2 = new Vector3D(metricLine.Direction.X, metricLine.Direction.Y);
                                vec2.Normalize();
                                vec2 = vec2 * 1;

                                // The dimension line sits one unit along the measured direction
                                // from pnt, the text height is 5, and Precision 0 shows whole
                                // numbers.
                                LinearDim metric = new LinearDim(metricPlane, pnt, endPoint, pnt + vec2, 5)
                                {
                                    Billboard = true,
                                    Precision = 0
                                };
                                // These hem dimensions go only into the layer, not into
                                // MeasureList, so CheckMeasureCrossing does not test against them.
                                Entities.Add(metric, "Measurement");

                                // Neuer Bereich mit ID als EntityData
                                if (metric.Vertices.Length >= 4)
                                {
                                    // The last four vertices of the dimension form the outline of
                                    // its pick polygon. EntityData carries the DraftingList index,
                                    // and the region is lifted to z = 1.
                                    var idx = metric.Vertices.Length;
                                    RegionWithoutEdge r = new RegionWithoutEdge(devDept.Eyeshot.Entities.Region.CreatePolygon([metric.Vertices[idx - 4], metric.Vertices[idx - 3], metric.Vertices[idx - 2], metric.Vertices[idx - 1]]));
                                    r.EntityData = i;
                                    r.Translate(0, 0, 1);
                                }
                            }

                            // Add measurements of the angle in this bending corner
                        }
                        else
                        {
                            // All other arcs are dimensioned by angle on a copy of the arc's own
                            // plane.
                            Plane arcPlane = (Plane)bArc!.Plane.Clone();

                            // Rotate Plame to show measurements properly
                            Point3D start = bArc.StartPoint;
                            Point3D end = bArc.EndPoint;

                            // For counter-clockwise vertices, the plane is flipped and the
                            // endpoints are swapped, so AngularDim always receives the pair in
                            // clockwise order.
                            if (!Utility.IsOrientedClockwise(bArc.Vertices))
                            {
                                arcPlane.Flip();
                                start = bArc.EndPoint;
                                end = bArc.StartPoint;
                            }

                            // The dimension position is the chord midpoint moved 10 units back
                            // along the chord, toward the start point.
                            BendLine bLine = new BendLine(start.X, start.Y, end.X, end.Y);
                            Vector3D vec2 = bLine.Direction;
                            vec2.Negate();
                            vec2.Normalize();
                            vec2 = vec2 * 10;
                            AngularDim ad = new AngularDim(arcPlane, start, end, bLine.MidPoint + vec2, 5)
                            {
                                Billboard = true
                            };
                        }
                        // Neuer Bereich mit ID als EntityData
                        var region = new RegionWithoutEdge(devDept.Eyeshot.Entities.Region.CreateCircle(Plane.XY, bArc.Center, 3));
                        // A circle of radius 3 at the arc centre, tagged with index i and lifted
                        // to z = 2, so it lies above the z = 1 dimension regions.
                        region.EntityData = i;
                        region.Translate(0, 0, 2);
                    }
                }

                // Second pass: builds one linear dimension for each flap line from the collected
                // point pairs.
                double sense = 1;
                int countTest = 0;
                for (int i = 0; i < metricPoints.Count; i++)
                {
                    // Lines sit at even positions, alternating with arcs. Index i+1 of
                    // metricPoints must exist for every even i that reaches this point.
                    if (i % 2 == 0 && DraftingList[i] is BendLine)
                    {
                        BendLine mLine = DraftingList[i] as BendLine;
                        Point3D pnt = metricPoints[i];
                        Point3D pnt2 = metricPoints[i + 1];

                        // Flip metric line if the bending is negative
                        bool miror = false;
                        // miror records whether the plane was turned by the extra π. The pick
                        // polygon below uses it to reverse its corner order.
                        Plane metricPlane = (Plane)Plane.XY.Clone();
                        if (mLine.Direction.AngleInXY < D90)
                        {
                            metricPlane.Rotate(mLine.Direction.AngleInXY, Vector3D.AxisZ);
                            miror = false;
                        }
                        else
                        {
                            metricPlane.Rotate(mLine.Direction.AngleInXY - Math.PI, Vector3D.AxisZ);
                            miror =  true;
                        }


                        // (-dy, dx) is the left-hand normal of the line. For a direction of (1,0)
                        // it is (0,1).
                        Vector3D vec2 = new Vector3D(-mLine.Direction.Y, mLine.Direction.X);
                        vec2.Normalize();

                        sense = 1;

                        // The dimension side follows the bend after the line or, for the last
                        // line, the bend before it. With Line, negative Arc, Line, both lines get
                        // sense -1 from the arc at index 1.
                        if (DraftingList.Count > (i + 1))
                        {
                            BendArc ba = DraftingList[i + 1] as BendArc;
                            if (!ba!.IsPositiv)
                                sense =  -1;
                        }
                        else if (i > 1)
                        {
                            BendArc ba = DraftingList[i - 1] as BendArc;
                            if (!ba!.IsPositiv)
                                sense =  -1;
                        }
                        countTest++;

                        // The dimension line is placed at midpoint - vec2, so with sense 1 it lies
                        // 10 units on the right of the line, and with sense -1 on the left.
                        vec2 = vec2 * 10* sense;

                        Point pt1 = new Point(metricPoints[i], 13);
                        LinearDim l = null;


                        l = new LinearDim(metricPlane, pnt, pnt2, mLine.MidPoint - vec2, 4);

                        // Conicity is rounded to a whole number, and positive values get an
                        // explicit plus. For example, 2.4 gives "(+2)", -3 gives "(-3)", and 0
                        // adds no suffix.
                        if (mLine.Conicity > 0)
                            l.TextSuffix = string.Format("(+{0:0})", mLine.Conicity);
                        else if (mLine.Conicity < 0)
                            l.TextSuffix = string.Format("({0:0})", mLine.Conicity);
                        // The dimension itself cannot be picked. Selection goes through the
                        // regions built below. Metric values show one decimal.
                        l.Selectable = false;
                        l.Billboard = true;
                        l.Precision = 1;

                        // In inch mode the value is scaled by inchFactor and shown as a fraction
                        // or a decimal with three places. The inch mark is appended after any
                        // conicity suffix.
                        if (MachineConfigService.Instance.ConfigData.AppConfig.IsInch) 
                        {
                            if (MachineConfigService.Instance.ConfigData.AppConfig.IsFractional)
                                l.LinearDimensionUnits = linearDimensionUnitsType.Fractional;
                            else
                                l.LinearDimensionUnits = linearDimensionUnitsType.Decimal;

                            l.Precision = 3;
                            l.TextSuffix += "\"";
                            l.LinearScale = inchFactor;
                        }

                        // MeasureList holds only these flap dimensions. CheckMeasureCrossing casts
                        // each entry to LinearDim.
                        MeasureList.Add(l);
                        Entities.Add(l, "Measurement");
                        // Regen runs before l.Vertices is read below for the pick region.
                        Entities.Regen();


                        // Add a filled polygone to every measurement to make the selectable
                        vec2.Normalize();
                        // vec2 keeps the sign of sense after normalizing. flap2 and vec2 are the
                        // same 3-unit vector, so the polygon is a band 6 units wide around the
                        // measured segment.
                        Vector3D flap2 = vec2 * 3;

                        vec2 *= 3;

                        Point3D point1 = pnt + vec2;
                        Point3D point2 = pnt - flap2;
                        Point3D point3 = pnt2 - flap2;
                        Point3D point4 = pnt2 + vec2;

                        // Flip poygone points to measurements that were flipped
                        if (miror)
                        {
                            // Same four corners as before, listed with reversed winding.
                            point1 = pnt - vec2;
                            point2 = pnt + flap2;
                            point3 = pnt2 + flap2;
                            point4 = pnt2 - vec2;
                        }

                        var region = new RegionWithoutEdge(devDept.Eyeshot.Entities.Region.CreatePolygon([point1, point2, point3, point4]));
                        region.EntityData = i;

                        // Neuer Bereich mit ID als EntityData einfügen
                        if (l.Vertices.Length >= 4)
                        {
                            var idx = l.Vertices.Length;
                            // When the dimension has at least four vertices, its last four replace
                            // the band polygon and are lifted to z = 1.
                            region = new RegionWithoutEdge(devDept.Eyeshot.Entities.Region.CreatePolygon([l.Vertices[idx - 4], l.Vertices[idx - 3], l.Vertices[idx - 2], l.Vertices[idx - 1]]));
                            region.EntityData = i;
                            region.Translate(0, 0, 1);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message is kept. The stack trace is not shown.
                ViewModel.HotErrorMessage = ex.Message;
            }
        }

        #endregion

        #region Profile checker

        /// <summary>
        /// Checks if a particular measurement shows is overlapped through the bow
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <returns></returns>
        private bool CheckProfileCrossing(Point3D p1, Point3D p2, bool rotate)
        {
            // Crossing bow
            var bLine = new BendLine(p1, p2);
            // Left-hand normal of p1 to p2, stretched to 100 units to form a test ray from the
            // midpoint.
            Vector3D normal = new Vector3D(-bLine.Direction.Y, bLine.Direction.X);
            normal.Normalize();
            normal = normal * 100;

            BendLine testLine = new BendLine(bLine.MidPoint, bLine.MidPoint + normal);
            BendLine testLine2 = new BendLine(bLine.MidPoint, bLine.MidPoint - normal);

            // rotate selects which side of the segment is probed: the right side when true, the
            // left side when false. Any hit on _profileCurve counts as crossing. _profileCurve
            // must first be built by RegenerateProfilePath.
            if (rotate)
            {
                Point3D[] tPoints = testLine2.IntersectWith(_profileCurve, 0, true);
                if (tPoints.Length > 0)
                    return true;
            }
            else
            {
                Point3D[] tPoints = testLine.IntersectWith(_profileCurve, 0, true);
                if (tPoints.Length > 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Checks if a particular measurement shows is overlapped through the bow
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <returns></returns>
        private bool CheckMeasureCrossing(Point3D p1, Point3D p2)
        {
            // Crossing measurements
            var bLine = new BendLine(p1, p2);

            // Compares the segment with the line between each stored dimension's extension points.
            // More than one intersection point is needed to report a crossing.
            for (int i = 0; i < MeasureList.Count; i++)
            {
                LinearDim ld = MeasureList[i] as LinearDim;

                BendLine bLine2 = new BendLine(ld!.ExtLine1, ld.ExtLine2);
                Point3D[] tPoints = bLine.IntersectWith(bLine2, 0, true);
                if (tPoints.Length > 1)
                    return true;
            }

            bLine.Offset(1, Vector3D.AxisZ);


            // The offset segment must meet the profile curve more than twice to count as crossing
            // it.
            Point3D[] tPoints2 = _profileCurve.IntersectWith(bLine, 0, true);

            if (tPoints2.Length > 2)
                return true;


            return false;
        }

        #endregion

        #region Regorems

        /// <summary>
        /// Recreate the profile path and outline drawing
        /// </summary>
        private void RegenerateProfilePath()
        {
            // Nothing is rebuilt when the Profile layer is missing, and _profileCurve then keeps
            // its previous value.
            if (Layers.Contains("Profile"))
            {
                Layers.Empty("Profile");

                // The DraftingList entities are added to the Profile layer directly, and Regen
                // prepares them for drawing.
                Entities.AddRange(DraftingList, "Profile");

                Entities.Regen();

                // The old composite curve is disposed before it is replaced. The new one wraps the
                // same entities and is what the crossing checks intersect with.
                _profileCurve?.Dispose();

                _profileCurve = new CompositeCurve(DraftingList.Select(p => (ICurve)p));
            }
        }

        /// <summary>
        /// Fully refresh the model. this method have to run always after changes
        /// to the profile are made.
        /// </summary>
        public void FullRefresh()
        {
            // Reset error message
            ViewModel.HotErrorMessage = "";

            // Reset Pointerposition
            CurrentPointerPosition = null;

            // Update profile
            RegenerateProfilePath();

            // Update profile points
            RegenerateProfileVertices();

            // Update dimensions
            RegenerateMetrics();

            // Update profile outline
            CreateOutline(false);

            // In bend-order mode, bend positions are recomputed before the order display.
            // Otherwise the commands are rebuilt from the profile.
            if (IsBendOrder)
            {
                // Regenerate Bendpositionen = pos. MB und Durchmesser Sicken
                SetBendPos();
                ChangeBendorder();
            }
            else
            {
                CreateCommands();
            }

            // Invalidate redraws the viewport after all layers have been updated.
            Invalidate();
        }

        #endregion

        #region Undo and Redo functions

        /// <summary>
        /// This removes the last profile commands from Sequence and push it to de RedoStack.
        /// </summary>
        public void Undo(bool keepRedo = true)
        {
            // Undo function depends on the current mode
            if (UndoStack.IsEnabled && ViewModel.SelectedDraftingMode == DraftingMode.Draw)
            {
                // Take the last profile from the stack
                ObservableCollection<SequenceStep> historySequence = UndoStack.Pop();

                // At first save the current state to the RedoStack
                if (keepRedo)
                    RedoStack.Push(ViewModel.Profile.Sequence);

                // Put the previous state into the active sequence
                ViewModel.Profile.Sequence = historySequence;

                // Update the Undo/Redo button
                ViewModel.IsUndoAvailable = UndoStack.IsEnabled;
                // IsEnabled is read after the Pop and Push, so the buttons reflect the new stack
                // states. With keepRedo false the replaced sequence is not pushed and cannot be
                // redone.
                ViewModel.IsRedoAvailable = RedoStack.IsEnabled;

                // Pointer tracking and the last profile point are cleared so that drawing
                // continues from the restored profile, not from a stale position.
                PreviousPointerPosition = null;
                CurrentPointerPosition = null;
                LastProfilePoint = null;

                // DraftingList is rebuilt from the restored sequence before the full refresh draws
                // it.
                GetProfileFromSequence();
                FullRefresh();
            }
            else if (ViewModel.SelectedDraftingMode == DraftingMode.Bendorder)
            {
                // Check if is Bendorder1, 2, 1 if is 0 then 2 if is 0 then none
                int maxBendOrder = 0;
                // In bend-order mode, Undo removes only the highest bend order. With arc orders
                // (1,0) and (3,2), the second arc holds the maximum 3, and its BendOrder1 is set
                // to 0. On a tie, the first arc found wins because the comparison is strict.
                int maxIndex = 0;

                for (int i = 0; i < DraftingList.Count; i++)
                {
                    if (DraftingList[i] is BendArc)
                    {
                        BendArc bArc = DraftingList[i] as BendArc;
                        if (bArc!.BendOrder1 > maxBendOrder)
                        {
                            maxBendOrder = bArc.BendOrder1;
                            maxIndex = i;
                        }
                        if (bArc.BendOrder2 > maxBendOrder)
                        {
                            maxBendOrder = bArc.BendOrder2;
                            maxIndex = i;
                        }
                    }
                }

                // When no arc has an order above zero, nothing changes. BendCurve orders are not
                // looked at here.
                if (maxBendOrder > 0)
                {
                    BendArc bArc2 = DraftingList[maxIndex] as BendArc;

                    // If both orders of the chosen arc equal the maximum, BendOrder1 is the one
                    // cleared.
                    if (bArc2!.BendOrder1 == maxBendOrder)
                    {
                        bArc2.BendOrder1 = 0;
                    }
                    else
                    {
                        bArc2.BendOrder2 = 0;
                    }

                    ChangeBendorder();
                }
            }
        }

        /// <summary>
        /// This adds the latest removed profile commands to Sequence.
        /// </summary>
        public void Redo()
        {
            // Mirrors Undo. The current sequence goes onto the UndoStack and the popped redo state
            // becomes active. Unlike Undo, pointer positions are not reset here.
            if (RedoStack.IsEnabled && ViewModel.SelectedDraftingMode == DraftingMode.Draw)
            {
                // Take possible Redo Command
                ObservableCollection<SequenceStep> historySequence = RedoStack.Pop();

                // Put the current state to the UndoStack
                UndoStack.Push(ViewModel.Profile.Sequence);

                // Put the possible Redo command to active sequence
                ViewModel.Profile.Sequence = historySequence;

                // Update the Undo/Redo button
                ViewModel.IsUndoAvailable = UndoStack.IsEnabled;
                ViewModel.IsRedoAvailable = RedoStack.IsEnabled;

                GetProfileFromSequence();
                FullRefresh();
            }
        }

        /// <summary>
        /// This removes all Undo/Redo commands of the designer.
        /// </summary>
        public void ClearUndoRedoStack()
        {
            // After clearing, both buttons are refreshed from the empty stacks.
            UndoStack.Clear();
            RedoStack.Clear();

            // Update the Undo/Redo button
            ViewModel.IsUndoAvailable = UndoStack.IsEnabled;
            ViewModel.IsRedoAvailable = RedoStack.IsEnabled;
        }

        #endregion

        /// <summary>
        /// Copy the last edge from the profile and hold it when pointer is on canvas.
        /// Last edge of the profile is now replaced by this function.
        /// </summary>
        public void CopyEdge()
        {
            // Copying needs more than one entity. The copy state replaces the active
            // _draftingShape and starts through Init.
            if (DraftingList.Count > 1)
            {
                _draftingShape = new DraftingCopy();
                _draftingShape.Init();
            }
        }

        /// <summary>
        /// Ringspeicher für Undo, und Redo Vorgänge, hier wird zu Beginn des Befehls
        /// der letzte Zustand gespeichert. Also vor der ersten Änderung der Konstruktion
        /// </summary>
        internal void PushUndoSnapshot()
        {
            // A new edit clears the redo history, since those states no longer follow from the
            // current sequence.
            RedoStack.Clear();

            // Aktuellen Zeichnungszustand auf den Undo-Stack legen
            UndoStack.Push(ViewModel.Profile.Sequence);

            // Update the Undo/Redo button
            ViewModel.IsUndoAvailable = UndoStack.IsEnabled;
            ViewModel.IsRedoAvailable = RedoStack.IsEnabled;
        }

        /* Built in functions */

        #region Built in functions

        /// <summary>
        /// Change the Order of axeing tools
        /// </summary>
        public void BendOrder()
        {
            // Switch mode to bend order
            if (ViewModel.SelectedDraftingMode != DraftingMode.Bendorder)
                ViewModel.SelectedDraftingMode = DraftingMode.Bendorder;

            // ChangeBendorder runs even when the mode was already Bendorder, so the display is
            // rebuilt each time.
            ChangeBendorder();
        }

        /// <summary>
        /// Remove Edge when there is no Undo
        /// </summary>
        public void Erase()
        {
            // The action depends on the mode. Bendorder clears all orders, Draw runs
            // DeleteFunction with _reversInsert, and Select in the 2D view starts the interactive
            // DeleteState. Any other case just switches to Select.
            if (ViewModel.SelectedDraftingMode == DraftingMode.Bendorder)
                DeleteBendorder();
            else if (ViewModel.SelectedDraftingMode == DraftingMode.Draw)
                new DeleteFunction(_reversInsert).Execute();
            else if (ViewModel.IsView2D && ViewModel.SelectedDraftingMode == DraftingMode.Select)
            {
                _draftingShape = new DeleteState();
                _draftingShape.Init();
            }
            else
            {
                ViewModel.SelectedDraftingMode = DraftingMode.Select;
            }
        }

        /// <summary>
        /// Calculates it's length/distance and angle and displays the metric
        /// </summary>
        public void Measure()
        {
            // The current interactive state is stopped before MeasureFunction replaces it.
            UpdateLayers(false);

            if (_draftingShape != null)
                _draftingShape.Stop();
            _draftingShape = new MeasureFunction();
            _draftingShape.Init();

            Invalidate();
        }

        /// <summary>
        /// This removes all Bendorder ids from the profile.
        /// </summary>
        public void DeleteBendorder()
        {
            // Arcs carry two order slots and both are cleared. Curves carry only BendOrder1.
            for (int i = 0; i < DraftingList.Count; i++)
            {
                if (DraftingList[i] is BendArc)
                {
                    var bArc = DraftingList[i] as BendArc;
                    bArc!.BendOrder1 = 0;
                    bArc.BendOrder2 = 0;
                }
                else if (DraftingList[i] is BendCurve)
                {
                    BendCurve bCurve = DraftingList[i] as BendCurve;
                    bCurve!.BendOrder1 = 0;
                }
            }

            // Setup new BendPos (MB), since there is no Bendorder
            if (ViewModel.Profile.BendSetup.BendPos != null)
            {
                // Without bend orders, the stored bend position no longer applies and is removed.
                ViewModel.Profile.BendSetup.BendPos = null;
            }

            ViewModel.Profile.BendSetup.StartShortPartInside = false;
            ChangeBendorder();

            // The simulation is reset to step 0, and the view model's step count, current bow,
            // order number and upside-down flag go back to their start values.
            SimulateBending(0);
            ViewModel.MaxStep = 0;
            ViewModel.CurrentSimulationBow = null;
            ViewModel.SimuOrderNumber = 0;
            ViewModel.UpsideDown = false;
        }

        #endregion
    }
}
