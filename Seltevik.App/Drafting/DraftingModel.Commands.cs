/*
 * Rebuilds the sheet outline layers from the drafted profile, highlights one face, refreshes the
 * view on entering drafting, and on leaving turns the drafted bows into machine command steps.
 * OnLeaveDrawing stops the active shape, calls CreateOutline, renders preview images and calls
 * CreateCommands, then stores widths and saves the profile. CreateOutline lets an OutlineCreator
 * build the two parallel faces and, for stick-together profiles, an offset fitting contour. These
 * are kept in OutlineList and OutlineList2 and drawn on the Outline layers. CreateCommands walks
 * the positions from SetBendPos in bend-order number and fills
 * ViewModel.Profile.BendSetup.CommandSteps. It finishes by storing a checksum.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Seltevik.App.Core;
using Seltevik.App.Core.Properties;
using Seltevik.App.ProfileServices;
using Seltevik.App.ViewModels;
using Seltevik.Config;
using Seltevik.Core.Util;
using devDept.Eyeshot;
using devDept.Eyeshot.Control;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace Seltevik.App.Drafting;

public partial class DraftingModel : Design
{
    /// <summary>
    /// Clears the outline layers and cached lists, then redraws them from scratch. Without the
    /// reset, entities from an earlier call would stay on the layers next to the new ones.
    /// </summary>
    public void CreateOutline(bool visible = false)
    {
        ViewModel.HotErrorMessage = "";
        // Both face layers must exist. Otherwise the method leaves everything, including the
        // cached lists, untouched.
        if (!Layers.Contains("Outline1") || !Layers.Contains("Outline2")) return;
        Layers.Empty("Outline");
        Layers.Empty("Outline1");
        Layers.Empty("Outline2");
        Layers.Empty("Outline3");
        Layers.Empty("Outline4");
        // The cached lists are emptied in place. OutlineList is replaced below by the creator's
        // lists, but OutlineList2 keeps these instances unless the stick-together branch runs.
        OutlineList[0].Clear();
        OutlineList[1].Clear();
        OutlineList2[0].Clear();
        OutlineList2[1].Clear();

        // With nothing drafted, the layers stay empty and metrics and layers are not refreshed.
        if (DraftingList.Count == 0) return;
        // False selects non-drafting mode. In that mode the creator uses the material thickness
        // and the material bend radii, not the fixed drafting radius.
        var outlineCreator = new OutlineCreator(false);
        outlineCreator.Execute(null);
        OutlineList = outlineCreator.OutlineList;

        // Both faces need at least one entity, because the closing lines read the first and last
        // curve of each face.
        if (OutlineList[0].Count > 0 && OutlineList[1].Count > 0)
        {
            // The two closing lines join the start points and the end points of the two faces.
            // This turns the pair into a closed band one sheet thickness wide.
            var line1 = new BendLine(((ICurve)OutlineList[0][0]).StartPoint, ((ICurve)OutlineList[1][0]).StartPoint);
            var line2 = new BendLine(((ICurve)OutlineList[0][OutlineList[0].Count - 1]).EndPoint,
                ((ICurve)OutlineList[1][OutlineList[1].Count - 1]).EndPoint);

            Entities.AddRange(OutlineList[0], "Outline1");
            Entities.AddRange(OutlineList[1], "Outline2");
            Entities.Add(line1, "Outline");
            Entities.Add(line2, "Outline");
            Entities.AddRange(outlineCreator.OutlineList2[0], "Outline3");
            Entities.AddRange(outlineCreator.OutlineList2[1], "Outline3");
        }

        // The fitting contour is a copy of one face offset by the overlap gap. ChangeInsideOut
        // picks face 1 as the standard side instead of face 0.
        if (ViewModel.Profile.IsStickTogether)
        {
            try
            {
                outlineCreator.CreateFittingProfile(ViewModel.Profile.BendSetup.OverlapGap,
                    ViewModel.Profile.ChangeInsideOut ? 1 : 0);
                OutlineList2 = outlineCreator.OutlineList2;
                Entities.AddRange(OutlineList2[0], "Outline3");
                Entities.AddRange(OutlineList2[1], "Outline3");

                // These lines close the offset band the same way as the main outline. An empty
                // offset list makes this indexing throw, and the catch below handles that.
                var riverLine1 = new BendLine(((ICurve)OutlineList2[0][0]).StartPoint, ((ICurve)OutlineList2[1][0]).StartPoint);
                var riverLine2 = new BendLine(((ICurve)OutlineList2[0][OutlineList2[0].Count - 1]).EndPoint,
                    ((ICurve)OutlineList2[1][OutlineList2[1].Count - 1]).EndPoint);

                Entities.Add(riverLine1, "Outline3");
                Entities.Add(riverLine2, "Outline3");
            }
            catch (Exception)
            {
                // Any failure in building the fitting profile is shown as a localized message, and
                // the offset lists are emptied so that no half-built contour stays in
                // OutlineList2.
                ViewModel.HotErrorMessage = App.GetLocString("txt_StickTogetherError");

                OutlineList2[0].Clear();
                OutlineList2[1].Clear();
            }
        }

        // Metrics are regenerated only after the outline entities exist, and layers are refreshed
        // last.
        RegenerateMetricsOutline();

        UpdateLayers();
    }

    /// <summary>
    /// Index 0 or 1 draws that face in the highlight colour at weight 3 and the other face in the
    /// base colour at weight 1. Any other index resets both faces and leaves ColorSide as it was.
    /// </summary>
    public void HighlightOutline(int idx)
    {
        // Switching to Select mode first ends any drawing interaction before the highlight
        // changes.
        ViewModel.SelectedDraftingMode = DraftingMode.Select;

        if (idx == 0)
        {
            Layers["Outline1"].Color = Color.FromArgb(255, 69, 115);
            Layers["Outline1"].LineWeight = 3;

            Layers["Outline2"].Color = Color.FromArgb(0, 69, 115);
            Layers["Outline2"].LineWeight = 1;

            // ColorSide stores the highlighted face on the profile, so the choice is saved along
            // with it.
            ViewModel.Profile.ColorSide = 0;
        }
        else if (idx == 1)
        {
            Layers["Outline1"].Color = Color.FromArgb(0, 69, 115);
            Layers["Outline1"].LineWeight = 1;

            Layers["Outline2"].Color = Color.FromArgb(255, 69, 115);
            Layers["Outline2"].LineWeight = 3;

            ViewModel.Profile.ColorSide = 1;
        }
        else
        {
            Layers["Outline1"].Color = Color.FromArgb(0, 69, 115);
            Layers["Outline1"].LineWeight = 1;

            Layers["Outline2"].Color = Color.FromArgb(0, 69, 115);
            Layers["Outline2"].LineWeight = 1;
        }

        // Forces a redraw so the new layer colours and weights appear at once.
        Invalidate();
    }

    /// <summary>
    /// Drops the remembered pointer and profile points, so the first pointer event after entering
    /// does not connect to a stale position.
    /// </summary>
    public void OnEnterDraftingView()
    {
        PreviousPointerPosition = null;
        CurrentPointerPosition = null;
        LastProfilePoint = null;

        // The rebuild runs only once the viewport exists. Clearing undo/redo first keeps old edits
        // from being replayed onto the profile rebuilt from the sequence.
        if (IsViewportCreated)
        {
            ViewModel.SimulationModel.IsSmartBendEnabled =
                MachineConfigService.Instance.ConfigData.AppConfig.IsSmartReverseBend;
            ClearUndoRedoStack();

            // The order matters: the profile comes from the sequence and its angles are checked
            // before the path, metrics and vertices are regenerated from it. The 2D view is shown
            // last.
            GetProfileFromSequence();
            CheckMaxBendAngle();
            var c = Entities.Where(e => e.LayerName.Contains("Outline")).Count();

            RegenerateProfilePath();
            RegenerateMetrics();
            RegenerateProfileVertices();
            c = Entities.Where(e => e.LayerName.Contains("Outline")).Count();
            Show2DView();
            c = Entities.Where(e => e.LayerName.Contains("Outline")).Count();
            UpdateLayers(true);
        }

        // A profile with no sequence, whether null or empty, opens in Draw mode so the user can
        // start drawing.
        if (ViewModel.Profile.Sequence == null || ViewModel.Profile.Sequence.Count == 0)
            ViewModel.SelectedDraftingMode = DraftingMode.Draw;
    }

    /// <summary>
    /// Does nothing unless the Profile layer exists. Otherwise it finalizes the drawing and saves
    /// the profile, even when command creation fails.
    /// </summary>
    public void OnLeaveDrawing()
    {
        if (!Layers.Contains("Profile")) return;

        // The active shape tool is stopped and released so it no longer reacts to input after
        // leaving.
        if (_draftingShape != null)
        {
            _draftingShape.Stop();
            _draftingShape = null;
        }
        ViewModel.SimuOrderNumber = 0;
        CreateOutline();

        UpdateLayers();
        if (DraftingList.Count > 0)
        {
            var imageConverter = new ImageConverter();
            // The 3D image is rendered before command creation and the 2D image after it. Each is
            // 500×500, converted to bytes and stored as Base64 on the profile.
            var image = Draw3DToBitmap(500, 500);
            ViewModel.Profile.LargeImage =
                Convert.ToBase64String((byte[])imageConverter.ConvertTo(image, typeof(byte[])));
            // A command failure is shown in a dialog instead of being thrown, so the images,
            // widths and save below still run.
            try
            {
                CreateCommands();
            }
            catch (Exception e)
            {
                // no part of a bend program that failed is kept, so that none of it is run
                ViewModel.Profile.BendSetup.CommandSteps.Clear();
                DialogService.ShowDialog(ViewModel.Profile.ProfileName, new Views.Dialogs.IncorrectPathDialogView("Unable to create the bend commands", e.Message));
            }

            image = DrawToBitmap(500, 500);
            ViewModel.Profile.SmallImage =
                Convert.ToBase64String((byte[])imageConverter.ConvertTo(image, typeof(byte[])));
        }

        UpdateLayers(true);
        ViewModel.SetProfileWidth(CalculateSheetWidth(), CalculateSheetWidth2());
        // Width times length divided by 1,000,000 gives the flat sheet area. For example, 1250 ×
        // 2000 gives 2.5.
        ViewModel.Profile.FlatSheetSize = ViewModel.Profile.ProfileWidth * ViewModel.Profile.ProfileLength / 1000000.0;
        // The profile is written to the path of the current profile reference.
        ProfileService.Default.Save(ViewModel.Profile, ProfileService.Default.CurrentProfileReference.Path.FullName);
    }


    /// <summary>
    /// Returns the DraftingList index of the bend numbered first, or -1 when there are fewer than
    /// three entities. If no bend carries order 1, it first numbers all bends itself.
    /// </summary>
    private int CreateStandardBendOrder()
    {
        var standardOrderIndex = -1;
        if (DraftingList.Count < 3) return standardOrderIndex;
        try
        {
            // When several bends carry BendOrder1 == 1, the last one in the list wins.
            for (var i = 0; i < DraftingList.Count; i++)
            {
                if (DraftingList[i] is BendArc)
                {
                    var bendArc = DraftingList[i] as BendArc;
                    if (bendArc.BendOrder1 == 1) standardOrderIndex = i;
                }
                else if (DraftingList[i] is BendCurve)
                {
                    var bendCurve = DraftingList[i] as BendCurve;
                    if (bendCurve.BendOrder1 == 1) standardOrderIndex = i;
                }
            }
        }
        catch
        {
            // Any exception while reading the orders counts as "no order found", so automatic
            // numbering follows.
            standardOrderIndex = -1;
        }

        if (standardOrderIndex == -1)
        {
            // Numbering starts at the right end only when the first arc is at most 150° and the
            // last arc is over 150°. In every other case, including lists without arcs, it starts
            // at index 0.
            var firstToRight = true;
            var firstBend = DraftingList.OfType<BendArc>().FirstOrDefault();
            var lastBend = DraftingList.OfType<BendArc>().LastOrDefault();

            if (firstBend != null && Math.Abs(firstBend.AngleInDegrees) <= 150 && Math.Abs(lastBend.AngleInDegrees) > 150)
                firstToRight = false;

            // Every arc gets BendOrder1, and arcs over 150.1° also get BendOrder2, so they take
            // two numbers. Curves take one. For example, arcs of 90°, 170° and 45° in forward
            // order get 1; then 2 and 3; then 4.
            var counter = 1;
            if (firstToRight)
            {
                for (var i = 0; i < DraftingList.Count; i++)
                    if (DraftingList[i] is BendArc)
                    {
                        // The returned index is the first bend met in the chosen walking
                        // direction.
                        if (standardOrderIndex == -1) standardOrderIndex = i;
                        var bendArc = DraftingList[i] as BendArc;
                        bendArc.BendOrder1 = counter;
                        counter++;
                        if (Math.Abs(bendArc.AngleInDegrees) > 150.1)
                        {
                            bendArc.BendOrder2 = counter;
                            counter++;
                        }
                    }
                    else if (DraftingList[i] is BendCurve)
                    {
                        if (standardOrderIndex == -1) standardOrderIndex = i;
                        var bendCurve = DraftingList[i] as BendCurve;
                        bendCurve.BendOrder1 = counter;
                        counter++;
                    }
            }
            else
            {
                for (var i = DraftingList.Count - 1; i >= 0; i--)
                    if (DraftingList[i] is BendArc)
                    {
                        if (standardOrderIndex == -1) standardOrderIndex = i;
                        var bendArc = DraftingList[i] as BendArc;
                        bendArc.BendOrder1 = counter;
                        counter++;
                        if (Math.Abs(bendArc.AngleInDegrees) > 150.1)
                        {
                            bendArc.BendOrder2 = counter;
                            counter++;
                        }
                    }
                    else if (DraftingList[i] is BendCurve)
                    {
                        if (standardOrderIndex == -1) standardOrderIndex = i;
                        var bendCurve = DraftingList[i] as BendCurve;
                        bendCurve.BendOrder1 = counter;
                        counter++;
                    }
            }
        }

        return standardOrderIndex;
    }

    /// <summary>
    /// Rebuilds CommandSteps from scratch. Bows are taken by order number, each found by Order1 or
    /// Order2 matching the counter, until no bow has the next number. A bow with both orders is
    /// visited twice: first for its move and bend, then for its press. The running offset, conicity
    /// sum, previous position, direction and angle carry state between visits.
    /// </summary>
    private void CreateCommands()
    {
        var orderCounter = 1;
        var w1 = CalculateSheetWidth();
        var w2 = CalculateSheetWidth2();
        ViewModel.Profile.BendSetup.CommandSteps.Clear();
        CheckMaxBendAngle();

        var isFirstBend = false;
        var conicitySum = 0.0;
        var prevPos = 0.0;
        var prevBendDirection = BendDirection.Unknown;
        var prevAngle = 0.0;
        var bowOffset = 0.0;

        // The bow offset starts as the difference of the two sheet widths, rounded to 3 places.
        // For example, w1 = 100 and w2 = 100.4 give 0.4. It stays 0 when the second width is not
        // positive.
        if (w2 > 0)
        {
            bowOffset = Math.Round(w2 - w1, 3);
        }

        // With cutting on and no bend-cut sequence, the program starts with a cut step at the full
        // first width. The cut step carries the starting bow offset in H1.
        if (ViewModel.Profile.BendSetup.IsCutting && !ViewModel.Profile.BendSetup.IsBendCutSeq)
        {
            var cmd = new CommandStep(CommandStepType.Cut, "CUT", w1, w1, 0);
            cmd.Number = orderCounter++;
            cmd.H1 = bowOffset;
            ViewModel.Profile.BendSetup.CommandSteps.Add(cmd);
        }

        // With fewer than two drafted entities there is nothing to bend, so only the optional cut
        // and the checksum are produced.
        if (DraftingList.Count < 2)
        {
            if (base.DataContext is Seltevik.App.Core.Profile profile2)
            {
                ViewModel.Profile.BendSetup.Checksum = profile2.CalculateChecksum();
            }

            return;
        }

        ViewModel.Profile.BendSetup.IsCollision = false;
        SetBendPos();
        var positions = ViewModel.Profile.BendSetup.BendPos;
        var order = 1;
        var stepIndex = 0;
        Bow prevBow = null;
        // First throws if no bow has order 1. The exception reaches OnLeaveDrawing, which clears
        // the steps and shows the error dialog.
        var nextBow = positions.First(b => b.Order1 == order || b.Order2 == order);

        while (nextBow != null)
        {
            var bowRadiusAVG = nextBow.Radius - ViewModel.Profile.MaterialData.Thickness / 2;
            var angleInRad = MathUtil.Deg2Rad(nextBow.Angle);
            var bowFA = bowRadiusAVG * Math.Abs(angleInRad);
            var bowFlatArea = BendingRadius * Math.Abs(angleInRad);
            if (Math.Abs(nextBow.Angle) > 160)
                bowFlatArea = 4.32;
            // The gripper target is the bow position minus half the flat length of the bend minus
            // the gripper offset. For example, with BendingRadius 2 and 90°, the flat length is
            // 3.14. Position 50 with no offset then gives 48.43. Beyond 160° the flat length is
            // fixed at 4.32.
            var dist = nextBow.Pos - bowFlatArea / 2 -
                       nextBow.GetDoubleProperty(BowProperty.GripperOffset);
            // The bend correction is added in the bow's own direction and the result rounded to 2
            // places. For example, -90 with a correction of 1.5 gives -91.5. The material overbend
            // then adds the lower value for negative angles and the upper value otherwise.
            var angle = Math.Round(nextBow.Angle +
                                   nextBow.GetDoubleProperty(BowProperty.BendCorrection) *
                                   Math.Sign(nextBow.Angle), 2);
            if (ViewModel.Profile.BendSetup.ProfileMaterialSettings != null)
            {
                if (angle < 0)
                    angle += ViewModel.Profile.BendSetup.ProfileMaterialSettings.LowerOverbend *
                             Math.Sign(nextBow.Angle);
                else
                    angle += ViewModel.Profile.BendSetup.ProfileMaterialSettings.UpperOverbend *
                             Math.Sign(nextBow.Angle);
            }

            // The corrections may not lift a bow of at most 150° above 150°. Such an angle is cut
            // back to ±150.
            if (Math.Abs(angle) > 150 && Math.Abs(nextBow.Angle) <= 150) angle = 150 * Math.Sign(nextBow.Angle);
            
            SequenceStep step;
            // Curve bows are matched to their sequence step by step ID, angle bows by angle ID.
            if (nextBow.IsCurve)
                 step = ViewModel.Profile.GetStepById(nextBow.ID);
            else
                 step = ViewModel.Profile.GetStepByAngleId(nextBow.ID);

            var prevStep = prevBow != null
                ? ViewModel.Profile.GetStepByAngleId(prevBow.ID)
                : null;
            CommandStep cmd = null;

            
            // The press branch runs when the same bow comes up again under its second order, or
            // when this order number is some bow's Order2.
            if (prevBow != null && (prevBow == nextBow || nextBow.Order2 == order))
            {
                var dy = nextBow.Height;
                // Resetting the direction keeps a bend after a press from being judged a reverse
                // of an earlier bend in the smart-bend test.
                prevBendDirection = BendDirection.Unknown;

                // handle "overbend" - empty bow
                if (prevBow == nextBow)
                {
                    var hemDist = 0.0;
                    if (step != null)
                    {
                        hemDist = step.GetHemDistance();
                    }
                    // A smart hem needs a negative angle, more than one step since the last flip,
                    // rotate or start (stepIndex > 1), and the feature enabled in both config and
                    // bow. Otherwise the step is a press-reload if press release is on, or a plain
                    // press.
                    if (angle < 0 && stepIndex > 1 
                                  && MachineConfigService.Instance.ConfigData.AppConfig.IsSmartHem 
                                  && nextBow.IsSmartHem)
                    {
                        cmd = new CommandStep(CommandStepType.SmartHem, nextBow.ID, hemDist,
                          Math.Abs(dy), 0);
                        cmd.I2 = nextBow.EnablePressRelease ? 1 : 0;
                    }
                    else if (nextBow.EnablePressRelease)
                    {
                        cmd = new CommandStep(CommandStepType.PressReLoad, nextBow.ID, hemDist,
                            Math.Abs(dy), 0);
                    }
                    else
                    {
                        cmd = new CommandStep(CommandStepType.Press, nextBow.ID, hemDist,
                            Math.Abs(dy), 0);
                    }
                    cmd.H2 = nextBow.InsideWidth;
                    cmd.Number = orderCounter++;
                    // Without a matching sequence step, the arc type defaults to an open hem.
                    cmd.I1 = (int)(step == null ? ArcType.HemOpen : step.GetArcType());
                    cmd.GripperOffset = nextBow.PressOffset;
                    cmd.FingerPos = nextBow.FingerPos;
                    // Speed2 is a percentage turned into a factor with one decimal, so 50 gives
                    // 0.5. Zero or negative means full speed, 1.0.
                    cmd.SpeedFactor = nextBow.Speed2 > 0
                        ? Math.Round(nextBow.Speed2 / 100, 1)
                        : 1.0;
                    ViewModel.Profile.BendSetup.CommandSteps.Add(cmd);
                }
                else
                {
                    //CHECK N-0 AND SQW
                    if (dy > 0 && dy <= 150 &&
                        (ViewModel.Profile.MaterialData.Thickness <= BendingRadius ||
                         ViewModel.Profile.MaterialData.MaterialBendInfo.EnablePinch))
                    {
                        if (ViewModel.Profile.BendSetup.CommandSteps.Count > 3 &&
                            ViewModel.Profile.BendSetup.CommandSteps[
                                ViewModel.Profile.BendSetup.CommandSteps.Count - 3].IsBendStep)
                        {
                            ViewModel.Profile.BendSetup.CommandSteps[
                                    ViewModel.Profile.BendSetup.CommandSteps.Count - 3]
                                .Value += 0.0;
                        }

                        var hemDist = 0.0;
                        if (step != null)
                        {
                            hemDist = step.GetHemDistance();
                        }

                        cmd = new CommandStep(CommandStepType.Pinch, nextBow.ID,
                            hemDist, dy, 0.0);
                        cmd.Number = orderCounter++;
                        cmd.H1 = nextBow.ParkPosition;
                        cmd.H2 = nextBow.InsideWidth;
                        // The pinch takes the outside height plus 10 as clearance. I1 marks a
                        // negative bow angle with 1.
                        cmd.H3 = nextBow.OutsideHeight + 10;
                        cmd.H4 = nextBow.ClampOpen;
                        cmd.H5 = nextBow.PinchDepth;
                        cmd.GripperOffset = nextBow.PressOffset;
                        cmd.I1 = nextBow.Angle < 0 ? 1 : 0;
                        cmd.FingerPos = nextBow.FingerPos;
                        cmd.SpeedFactor = nextBow.Speed2 > 0
                            ? Math.Round(nextBow.Speed2 / 100, 1)
                            : 1.0;
                        ViewModel.Profile.BendSetup.CommandSteps.Add(cmd);
                    }
                    else
                    {
                        cmd = new CommandStep(CommandStepType.ManualPress, nextBow.ID, 2, dy, 0.0);
                        cmd.Number = orderCounter++;
                        cmd.FingerPos = nextBow.FingerPos;
                        cmd.SpeedFactor = nextBow.Speed2 > 0
                            ? Math.Round(nextBow.Speed2 / 100, 1)
                            : 1.0;
                        ViewModel.Profile.BendSetup.CommandSteps.Add(cmd);
                    }
                }
            }
            else
            {
                // A flip, a rotate or both replaces the move step for this bow. Each resets
                // stepIndex and the remembered direction, and sets the reference position for the
                // next proximity test.
                if (nextBow.Flip && nextBow.Rotate)
                {
                    prevBendDirection = BendDirection.Unknown;
                    prevPos = dist;
                    cmd = new CommandStep(CommandStepType.FlipRotate, nextBow.ID, dist, 0.0, 0.0);
                    cmd.Number = orderCounter++;
                    cmd.FingerPos = nextBow.FingerPos;
                    cmd.H3 = nextBow.ClampOpen;
                    stepIndex = 0;
                }
                else if (nextBow.Flip && !nextBow.Rotate)
                {
                    prevBendDirection = BendDirection.Unknown;
                    prevPos = dist;
                    cmd = new CommandStep(CommandStepType.Flip, nextBow.ID, dist, 0.0, 0.0);
                    cmd.Number = orderCounter++;
                    cmd.FingerPos = nextBow.FingerPos;
                    cmd.H3 = nextBow.ClampOpen;
                    var ohAngle = positions.Where(b => b.Order1 >= order || b.Order2 >= order)
                        .Sum(b => b.OrigConicity);

                    // On a flip, the pending conicity and this bow's conicity are added to the
                    // offset. On a rotate, the offset is mirrored. For example, offset 0.4,
                    // pending 0.1 and conicity 0.2 give 0.7 on a flip and -0.3 on a rotate. Both
                    // clear the pending sum.
                    bowOffset = bowOffset + conicitySum + nextBow.Conicity;
                    cmd.H2 = Math.Round(bowOffset, 3);
                    conicitySum = 0;
                    stepIndex = 0;
                }
                else if (!nextBow.Flip && nextBow.Rotate)
                {
                    prevBendDirection = BendDirection.Unknown;
                    prevPos = dist;
                    cmd = new CommandStep(CommandStepType.Rotate, nextBow.ID, dist, 0.0, 0.0);
                    cmd.Number = orderCounter++;
                    cmd.FingerPos = nextBow.FingerPos;
                    cmd.H3 = nextBow.ClampOpen;
                    bowOffset = -bowOffset - conicitySum + nextBow.Conicity;
                    cmd.H2 = Math.Round(bowOffset, 3);
                    conicitySum = 0;
                    stepIndex = 0;
                }
                else
                {
                    // A bow within 20 of the previous position counts as following at nearly the
                    // same gripper place. For example, 120 and then 105 counts. This feeds the
                    // smart-bend default below.
                    isFirstBend = Math.Abs(prevPos - dist) <= 20;
                    prevPos = dist;
                    if (nextBow.IsCurve)
                    {
                        var curve = step as SequenceCurve;
                        cmd = new CommandStep(CommandStepType.RadiusBend, nextBow.ID, dist,
                            curve.GetLength(),
                            curve.Overbend);
                        // The curve direction comes from its angle times the bow's direction
                        // factor, negated when the curve is flipped. I1 is 0 for a negative result
                        // and 1 otherwise.
                        var ang = curve.GetAngle(false) * nextBow.DirFac;

                        if (curve.Flip) ang = -ang;

                        if (ang < 0)
                            cmd.I1 = 0;
                        else
                            cmd.I1 = 1;
                        cmd.H4 = curve.Conicity;
                        cmd.I2 = curve.Steps;

                        cmd.H3 = curve.GetAngle(false);
                    }
                    else
                        cmd = new CommandStep(CommandStepType.Move, nextBow.ID, dist, 0.0, 0.0);

                    cmd.Number = orderCounter++;
                    cmd.FingerPos = nextBow.FingerPos;

                    // Each move or radius bend adds its conicity to the pending sum. H1 therefore
                    // holds the running offset, for example 0.4 + 0.1 = 0.5.
                    conicitySum += nextBow.Conicity;
                    cmd.H1 = Math.Round(bowOffset + conicitySum, 3);
                    cmd.H2 = nextBow.ClampOpen;
                }

                // The flip and rotate flags go onto whichever step was built above.
                cmd.Flip = nextBow.Flip;
                cmd.Rotate = nextBow.Rotate;
                
                cmd.SpeedFactor = nextBow.Speed1 > 0
                    ? Math.Round(nextBow.Speed1 / 100, 1)
                    : 1.0;
                ViewModel.Profile.BendSetup.CommandSteps.Add(cmd);

                // Angle bows get a bend step right after their positioning step. Curves are bent
                // only by their radius-bend step.
                if (!nextBow.IsCurve)
                {
                    var factor = 1.0;

                    if (angle < 0) factor = -1.0;

                    // Angles beyond ±150.1° are bent as ±150 here. The rest of the fold is left to
                    // the press visit of the same bow.
                    var angleA = Math.Abs(angle) > 150.1 ? 150 * factor : angle;

                    var overBend = ViewModel.Profile.MaterialData.GetOverbend(angleA);
                    var angleReal = angleA;
                    // The limit is the profile's maximum bend angle. For a known tool radius above
                    // 0, it becomes the larger of the material's minimum tool radius and that
                    // tool's entry. The limit applies only between 0 and 150: exceeding it flags a
                    // collision and bends to the limit with no overbend.
                    var mbr = ViewModel.Profile.BendSetup.MaxBendAngle;
                    if (usedToolRadius.ContainsKey(nextBow.ToolRadius) && nextBow.ToolRadius>0)
                    {
                        mbr=Math.Max(ViewModel.Profile.MaterialData.MaterialBendInfo.MinToolRadius, usedToolRadius[nextBow.ToolRadius]);
                    }
                    if (mbr > 0 && mbr < 150 && Math.Abs(angleA) > mbr)
                    { 
                        ViewModel.Profile.BendSetup.IsCollision = true;
                        angleReal = mbr * factor;
                        overBend = 0.0;
                    }

                    // Bends of at most 1° get no overbend.
                    if (Math.Abs(angle) <= 1) overBend = 0.0;

                    // Direction 1 means a negative angle and 0 a positive or zero one.
                    var dir = (BendDirection)(angleReal < 0 ? 1 : 0);

                    // The smart reverse bend is proposed only under all of these: config enabled,
                    // a bow close to the previous one, a previous bend over 60° in a known and
                    // opposite direction, and a sheet at most 1.0 thick.
                    nextBow.DefaultIsSmartBend = MachineConfigService.Instance.ConfigData.AppConfig.IsSmartReverseBend
                                                 && isFirstBend
                                                 && prevAngle > 60
                                                 && prevBendDirection != BendDirection.Unknown
                                                 && dir != prevBendDirection
                                                 && ViewModel.Profile.MaterialData.Thickness <= 1.0;

                    // IsSmartBend, not the default just set, chooses the SR bend step, and only
                    // for sheets at most 1.0 thick.
                    if (nextBow.IsSmartBend && ViewModel.Profile.MaterialData.Thickness <= 1.0)
                        cmd = new CommandStep(CommandStepType.SR_Bend, nextBow.ID, angleReal, dist, overBend);
                    else
                        cmd = new CommandStep(CommandStepType.Bend, nextBow.ID, angleReal, dist, overBend);
                    cmd.ToolRadius = nextBow.ToolRadius;

                    cmd.Number = orderCounter++;
                    cmd.H1 = nextBow.ParkPosition;
                    cmd.FingerPos = nextBow.FingerPos;
                    cmd.SpeedFactor = nextBow.Speed1 > 0
                        ? Math.Round(nextBow.Speed1 / 100, 1)
                        : 1.0;
                    ViewModel.Profile.BendSetup.CommandSteps.Add(cmd);
                    // The direction and size of this bend are kept for the smart-bend test of the
                    // next bow.
                    prevBendDirection = (BendDirection)(angleReal < 0 ? 1 : 0);
                    prevAngle = Math.Abs(angle);
                }
            }

            order++;
            stepIndex++;
            prevBow = nextBow;

            // FirstOrDefault ends the loop at the first order number no bow carries, so a gap in
            // the numbering ends the program there.
            nextBow = positions.FirstOrDefault(b => b.Order1 == order || b.Order2 == order);
        }

        if (base.DataContext is Seltevik.App.Core.Profile profile)
        {
            ViewModel.Profile.BendSetup.Checksum = profile.CalculateChecksum();
        }
    }
}
