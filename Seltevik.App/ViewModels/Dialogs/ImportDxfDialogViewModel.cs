/*
 * Dialog view model that turns a contour selected in an Eyeshot Design into a Profile of bending
 * steps. The constructor names a fresh Profile after the file name and links its material to
 * SelectedMaterial. Design is not set by the constructor and has to be assigned before the command
 * runs. ImportProfileCommand runs ImportProfile, which scales meter drawings, picks the selected
 * curves and passes them to one of three converters: LinearPath vertices, open CompositeCurve
 * pieces, or a closed or circulating outline rebuilt as a Profex and converted with
 * Profile.FromProfex. Success closes the dialog through the messenger, while an empty result or
 * any exception only sets ErrorMessage.
 */
using Seltevik.App.Core;
using Seltevik.App.Messages;
using Seltevik.App.Services;
using Seltevik.Core.Data;
using Seltevik.Core.Data.profex;
using Seltevik.Core.Material;
using Seltevik.Core.Util;
using devDept.Eyeshot;
using devDept.Eyeshot.Control;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Circle = devDept.Eyeshot.Entities.Circle;

namespace Seltevik.App.ViewModels.Dialogs
{
    public class ImportDxfDialogViewModel : DialogViewModel
    {
        private string fileName;
        private Profile profile;
        private Design design;
        private string errorMessage;
        private Material _selectedMaterial;

        public string FileName
        {
            get => fileName;
            set
            {
                if (string.Equals(fileName, value, StringComparison.Ordinal))
                    return;
                fileName = value;
                RaisePropertyChanged("FileName");
            }
        }

        public Profile Profile
        {
            get => profile;
            set
            {
                if (object.Equals(profile, value))
                    return;
                profile = value;
                // Raising a change for ImportProfileCommand makes bindings read the getter again,
                // and the getter builds a new RelayCommand on every read.
                RaisePropertyChanged("ImportProfileCommand");
                RaisePropertyChanged("Profile");
            }
        }

        public Design Design
        {
            get => design;
            set
            {
                if (object.Equals(design, value))
                    return;
                design = value;
                RaisePropertyChanged("ImportProfileCommand");
                RaisePropertyChanged("Design");
            }
        }

        public string ErrorMessage
        {
            get => errorMessage;
            set
            {
                if (string.Equals(errorMessage, value, StringComparison.Ordinal))
                    return;
                errorMessage = value;
                RaisePropertyChanged("ErrorMessage");
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<Material> MaterialsCollection
            => MaterialService.Default.MaterialsCollection;

        public Material SelectedMaterial
        {
            get => _selectedMaterial;
            set
            {
                if (object.Equals(_selectedMaterial, value))
                    return;
                _selectedMaterial = value;
                RaisePropertyChanged("SelectedMaterial");
                // Writes the material's ID as a string into the current Profile, so Profile must
                // already exist; the constructor creates it before assigning SelectedMaterial.
                Profile.Material = _selectedMaterial.ID.ToString();
                RaisePropertyChanged("Profile");
            }
        }

        public ImportDxfDialogViewModel(string fn)
        {
            FileName = fn;
            // The profile name is the file name with its extension text removed, e.g. a path
            // ending in part.dxf gives part; Replace drops every occurrence of that text, not only
            // the trailing one.
            Profile = new Profile(Path.GetFileName(fn).Replace(Path.GetExtension(fn), ""));
            // Seeds the picker with the Profile's own material; the setter then writes the same ID
            // back into the Profile.
            SelectedMaterial = Profile.MaterialData;
        }

        public RelayCommand ImportProfileCommand
            => new RelayCommand(ImportProfile);

        private void ImportProfile()
        {
            try
            {
                // A drawing in meters is multiplied by 1000, so a 0.05 line becomes a 50 step; any
                // other unit is used as drawn.
                double scale = 1.0;
                if (Design.Document.Units == linearUnitsType.Meters)
                    scale = 1000.0;

                // Only selected curves and block references count, and their number picks the
                // path: one is converted by its type, several are joined, and none is reported.
                var selectedCurves = Design.Entities
                    .Where(e => e.Selected && (e is ICurve || e is BlockReference))
                    .ToArray();

                if (selectedCurves.Length == 1)
                {
                    ErrorMessage = "";
                    // A single curve of any other ICurve type, such as a lone line or arc, matches
                    // no branch, adds no steps and ends in the failure message.
                    if (selectedCurves[0] is LinearPath linearPath)
                    {
                        ImportLinearPath(linearPath, scale);
                    }
                    else if (selectedCurves[0] is CompositeCurve composite)
                    {
                        // An open curve that IsCirculating rejects goes to the step-by-step
                        // converter; a closed curve, or one with a run of three lines among arcs,
                        // goes to the outline converter.
                        if (!composite.IsClosed && !IsCirculating(composite))
                            ImportCompositeCurve(composite, scale);
                        else
                            ImportCirculatingCurve(composite, scale);
                    }
                    else if (selectedCurves[0] is BlockReference blockRef)
                    {
                        ImportBlockReference(blockRef, scale);
                    }

                    // The outline converter may have replaced Profile, so this reads the Sequence
                    // of whichever Profile is current.
                    if (Profile.Sequence.Count > 0)
                    {
                        Profile.CheckSequenceNumber();
                        Messenger.Default.Send(new CloseDialogMessage(true));
                    }
                    else
                    {
                        ErrorMessage = App.GetLocString("txt_FailureImport");
                    }
                }
                else if (selectedCurves.Length > 0)
                {
                    // Re-filtered to curves only, so block references in a multi-selection are
                    // dropped before the pieces are joined.
                    selectedCurves = Design.Entities
                        .Where(e => e.Selected && e is ICurve)
                        .ToArray();

                    CompositeCurve compositeCurve = new CompositeCurve(
                        selectedCurves.Cast<ICurve>(), true);
                    compositeCurve.Regen(0.01);

                    // Unlike the single-curve path, this branch does not call IsCirculating; only
                    // a closed join goes to the outline converter.
                    if (!compositeCurve.IsClosed)
                        ImportCompositeCurve(compositeCurve, scale);
                    else
                        ImportCirculatingCurve(compositeCurve, scale);

                    if (Profile.Sequence.Count > 0)
                    {
                        Profile.CheckSequenceNumber();
                        Messenger.Default.Send(new CloseDialogMessage(true));
                    }
                    else
                    {
                        ErrorMessage = App.GetLocString("txt_FailureImport");
                    }
                }
                else
                {
                    ErrorMessage = App.GetLocString("txt_NoContourSelected");
                }
            }
            catch (Exception)
            {
                ErrorMessage = App.GetLocString("txt_ErrorImport");
            }
        }

        /// <summary>
        /// Makes one step for each pair of consecutive vertices, so n vertices give n-1 steps and
        /// fewer than two give none. The first step stores its segment's absolute direction in
        /// degrees; each later step stores the negated angle between its direction and the previous
        /// segment's. For example, vertices (0,0),(10,0),(10,5) at scale 1 give steps of length 10
        /// and 5.
        /// </summary>
        private void ImportLinearPath(LinearPath e, double scale = 1.0)
        {
            LineSegment lineSegment = null;
            LineSegment previousSegment = null;

            for (int i = 1; i < e.Vertices.Length; i++)
            {
                lineSegment = new LineSegment(e.Vertices[i - 1].X, e.Vertices[i - 1].Y, e.Vertices[i].X, e.Vertices[i].Y);

                if (previousSegment == null)
                {
                    SequenceStep firstStep = new SequenceStep(Profile);
                    firstStep.IsFirst = true;
                    firstStep.Length = lineSegment.Length * scale;
                    firstStep.Angle = MathUtil.Rad2Deg(lineSegment.Vector.Angle);
                    Profile.Sequence.Add(firstStep);
                }
                else
                {
                    SequenceStep step = new SequenceStep(Profile);
                    step.IsFirst = false;
                    step.Length = lineSegment.Length * scale;
                    step.Angle = -MathUtil.Rad2Deg(lineSegment.AngleBetweenDir(previousSegment));
                    Profile.Sequence.Add(step);
                }
                previousSegment = lineSegment;
            }
        }

        private void ImportCompositeCurve(CompositeCurve e, double scale = 1.0)
        {
            double circleRadius = 0.0;
            double lineOffset = 0.0;
            LineSegment lineSegment = null;
            LineSegment previousSegment = null;

            // Sorting and orienting the pieces chains them end to end in one direction, which the
            // previous-segment angles below rely on.
            e.SortAndOrient();

            for (int i = 0; i < e.CurveList.Count; i++)
            {
                if (e.CurveList[i] is Line line)
                {
                    lineSegment = new LineSegment(
                        line.StartPoint.X, line.StartPoint.Y,
                        line.EndPoint.X, line.EndPoint.Y);

                    // A line shorter than 2 after scaling is lengthened at its end by the
                    // shortfall, so the step comes out at 2; at scale 1000 a 0.0015 line gets
                    // 0.0005 added and yields a 2.0 step.
                    if (lineSegment.Length * scale < 2.0)
                        lineSegment.OffsetEnd(2.0 / scale - lineSegment.Length);

                    if (previousSegment == null)
                    {
                        SequenceStep firstStep = new SequenceStep(Profile);
                        firstStep.IsFirst = true;
                        firstStep.Length = lineSegment.Length * scale;
                        firstStep.Angle = MathUtil.Rad2Deg(lineSegment.Vector.Angle);
                        Profile.Sequence.Add(firstStep);
                    }
                    else
                    {
                        SequenceStep step = new SequenceStep(Profile);
                        step.IsFirst = false;
                        // lineOffset carries the corner allowance from a small arc just before
                        // this line; it is added once and then cleared.
                        step.Length = lineSegment.Length * scale + lineOffset;
                        lineOffset = 0.0;
                        step.Angle = -MathUtil.Rad2Deg(lineSegment.AngleBetweenDir(previousSegment));
                        Profile.Sequence.Add(step);
                    }
                    previousSegment = lineSegment;
                }
                else if (e.CurveList[i] is Arc arc)
                {
                    // The radius is compared after scaling, so the 2.0 threshold uses the same
                    // units as the step lengths.
                    circleRadius = ((Circle)arc).Radius * scale;
                    if (circleRadius > 2.0)
                    {
                        // The arc becomes a curved step built from its chord length, the height
                        // from chord midpoint to arc midpoint, its arc length, the turn from the
                        // previous segment to its start tangent, and the chord's direction in
                        // degrees.
                        Line chord = new Line(((Circle)arc).StartPoint, ((Circle)arc).EndPoint);
                        lineSegment = new LineSegment(
                            ((Circle)arc).StartPoint.X, ((Circle)arc).StartPoint.Y,
                            ((Circle)arc).StartPoint.X + ((Circle)arc).StartTangent.X,
                            ((Circle)arc).StartPoint.Y + ((Circle)arc).StartTangent.Y);

                        double angle = MathUtil.Rad2Deg(lineSegment.AngleBetweenDir(previousSegment));

                        Profile.AddSequenceCurve(
                            ((Circle)arc).StartPoint.DistanceTo(((Circle)arc).EndPoint) * scale,
                            chord.MidPoint.DistanceTo(arc.MidPoint) * scale,
                            ((Circle)arc).Length() * scale,
                            angle,
                            MathUtil.Rad2Deg(chord.Tangent.AngleInXY),
                            arc.Domain.t0 < 0.0,
                            false);

                        // previousSegment becomes a segment one end-tangent long that ends at the
                        // arc's end point, so the next line's bend is measured from the direction
                        // in which the arc leaves.
                        lineSegment = new LineSegment(
                            ((Circle)arc).EndPoint.X - ((Circle)arc).EndTangent.X,
                            ((Circle)arc).EndPoint.Y - ((Circle)arc).EndTangent.Y,
                            ((Circle)arc).EndPoint.X, ((Circle)arc).EndPoint.Y);
                        previousSegment = lineSegment;
                    }
                    else
                    {
                        // An arc of radius 2 or less counts as a sharp corner. No step is added
                        // and previousSegment keeps the line before the arc, so the next line's
                        // angle spans the whole arc. The offset is added to the last step here and
                        // again to the next line through lineOffset.
                        lineOffset = ProfileHelper.GetLineOffset(arc.AngleInRadians, circleRadius, false);
                        if (Profile.Sequence.Count > 0)
                            Profile.Sequence[Profile.Sequence.Count - 1].Length += lineOffset;
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the block definition by name and joins its curve entities into a
        /// CompositeCurve, which is routed like a single selected composite. If no block matches,
        /// block is null and the loop throws, and ImportProfile turns that into the error message.
        /// </summary>
        private void ImportBlockReference(BlockReference r, double scale = 1.0)
        {
            Block block = Design.Blocks.FirstOrDefault(b => b.Name == r.BlockName);
            Entity entity = Design.Document.Entities[0];
            List<ICurve> list = new List<ICurve>();

            for (int i = 0; i < block.Entities.Count; i++)
            {
                if (block.Entities[i] is ICurve curve)
                    list.Add(curve);
            }

            CompositeCurve compositeCurve = new CompositeCurve(list);

            if (!compositeCurve.IsClosed && !IsCirculating(compositeCurve))
                ImportCompositeCurve(compositeCurve, scale);
            else
                ImportCirculatingCurve(compositeCurve, scale);
        }

        /// <summary>
        /// Returns true only for a curve that mixes lines with other pieces and has three
        /// consecutive lines strictly inside the list, without wrapping from end to start. For L A
        /// L L L A, the run at indices 2 to 4 gives true; an all-line curve or one with fewer than
        /// three pieces gives false.
        /// </summary>
        private bool IsCirculating(CompositeCurve curve)
        {
            bool allLines = true;
            for (int i = 0; i < curve.CurveList.Count; i++)
            {
                if (!(curve.CurveList[i] is Line))
                {
                    allLines = false;
                    break;
                }
            }

            if (allLines) return false;

            for (int j = 1; j < curve.CurveList.Count - 1; j++)
            {
                if (curve.CurveList[j] is Line && curve.CurveList[j - 1] is Line && curve.CurveList[j + 1] is Line)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Treats the middle line of each run of three lines, found with wrap-around, as a cap
        /// whose length becomes the Profex thickness. The first cap found is kept and secondCap
        /// ends as the last one found. Profile is replaced only when two caps exist and both
        /// collected lists are equally long with at least three pieces; otherwise Profile stays as
        /// it was and ImportProfile reports failure.
        /// </summary>
        private void ImportCirculatingCurve(CompositeCurve curve, double scale = 1.0)
        {
            int firstCap = -1;
            int secondCap = -1;
            int count = curve.CurveList.Count;

            // A closed rectangle of four lines matches at every i, so firstCap is 1 and secondCap
            // ends as 0. Each list then holds two pieces and no Profex is built.
            for (int i = 0; i < count; i++)
            {
                ICurve previous = curve.CurveList[i];
                ICurve middle = curve.CurveList[(i + 1) % count];
                ICurve next = curve.CurveList[(i + 2) % count];

                if (previous is Line && middle is Line && next is Line)
                {
                    if (firstCap == -1) firstCap = (i + 1) % count; else secondCap = (i + 1) % count;
                }
            }

            var sides = new List<ICurve>[2];
            sides[0] = new List<ICurve>();
            sides[1] = new List<ICurve>();

            if (firstCap >= 0 && secondCap >= 0)
            {
                double thickness = ((Line)curve.CurveList[firstCap]).Length() * scale;

                // sides[0] collects pieces walking forward from just after firstCap up to, but not
                // including, secondCap.
                int index = (firstCap + 1) % count;
                while (index != secondCap)
                {
                    sides[0].Add(curve.CurveList[index]);
                    index = (index + 1) % curve.CurveList.Count;
                }

                // sides[1] walks backward from just before secondCap down to, but not including,
                // firstCap.
                index = (secondCap - 1 + count) % count;
                while (index != firstCap)
                {
                    sides[1].Add(curve.CurveList[index]);
                    index = (index - 1 + curve.CurveList.Count) % curve.CurveList.Count;
                }

                if (sides[0].Count == sides[1].Count && sides[0].Count >= 3)
                {
                    Profex profex = new Profex();
                    profex.Thickness = Math.Round(thickness, 3);
                    profex.Name = Profile.ProfileName;

                    // The bend radius is the larger scaled radius of the second piece in each
                    // list, and those pieces must be arcs or the cast throws.
                    double radius = Math.Max(((Arc)sides[0][1]).Radius, ((Arc)sides[1][1]).Radius) * scale;

                    // The first piece must be a line and gives the first edge with its absolute
                    // direction. Each later arc adds an edge for the line after it, whose bend is
                    // measured against the line before the arc, negated and rounded to 0.1 degree.
                    // The last piece is reached only as nextLine.
                    for (int j = 0; j < sides[0].Count - 1; j++)
                    {
                        if (j == 0)
                        {
                            Line line = sides[0][j] as Line;
                            profex.Edges.Add(new ProfexEdge(MathUtil.Rad2Deg(line.Direction.AngleInXY), line.Length() * scale));
                        }

                        if (j > 0 && sides[0][j] is Arc)
                        {
                            Line nextLine = sides[0][j + 1] as Line;
                            Line previousLine = sides[0][j - 1] as Line;
                            LineSegment nextSegment = new LineSegment(
                                nextLine.StartPoint.X, nextLine.StartPoint.Y,
                                nextLine.EndPoint.X, nextLine.EndPoint.Y);
                            LineSegment previousSegment = new LineSegment(
                                previousLine.StartPoint.X, previousLine.StartPoint.Y,
                                previousLine.EndPoint.X, previousLine.EndPoint.Y);

                            double angle = -Math.Round(MathUtil.Rad2Deg(nextSegment.AngleBetweenDir(previousSegment)), 1);
                            double length = nextLine.Length() * scale;

                            profex.Edges.Add(new ProfexEdge(angle, length));

                            // The offset for this bend at the shared radius is added to both the
                            // new edge and the one before it, and both lengths are rounded to 0.1.
                            double lineOffset = ProfileHelper.GetLineOffset(Math.Abs(angle), radius, true);
                            profex.Edges[profex.Edges.Count - 1].Length = Math.Round(
                                profex.Edges[profex.Edges.Count - 1].Length + lineOffset, 1);
                            profex.Edges[profex.Edges.Count - 2].Length = Math.Round(
                                profex.Edges[profex.Edges.Count - 2].Length + lineOffset, 1);
                        }
                    }

                    // Assigning Profile goes through the setter, which raises change
                    // notifications; from here on Profile is the one built by FromProfex, not the
                    // one made in the constructor.
                    Profile = Profile.FromProfex(profex);
                }
            }
        }
    }
}
