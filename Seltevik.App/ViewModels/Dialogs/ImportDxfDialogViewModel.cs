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
                Profile.Material = _selectedMaterial.ID.ToString();
                RaisePropertyChanged("Profile");
            }
        }

        public ImportDxfDialogViewModel(string fn)
        {
            FileName = fn;
            Profile = new Profile(Path.GetFileName(fn).Replace(Path.GetExtension(fn), ""));
            SelectedMaterial = Profile.MaterialData;
        }

        public RelayCommand ImportProfileCommand
            => new RelayCommand(ImportProfile);

        private void ImportProfile()
        {
            try
            {
                double num = 1.0;
                if (Design.Document.Units == linearUnitsType.Meters)
                    num = 1000.0;

                var selectedCurves = Design.Entities
                    .Where(e => e.Selected && (e is ICurve || e is BlockReference))
                    .ToArray();

                if (selectedCurves.Length == 1)
                {
                    ErrorMessage = "";
                    if (selectedCurves[0] is LinearPath linearPath)
                    {
                        ImportLinearPath(linearPath, num);
                    }
                    else if (selectedCurves[0] is CompositeCurve composite)
                    {
                        if (!composite.IsClosed && !IsCirculating(composite))
                            ImportCompositeCurve(composite);
                        else
                            ImportCirculatingCurve(composite);
                    }
                    else if (selectedCurves[0] is BlockReference blockRef)
                    {
                        ImportBlockReference(blockRef);
                    }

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
                    selectedCurves = Design.Entities
                        .Where(e => e.Selected && e is ICurve)
                        .ToArray();

                    CompositeCurve compositeCurve = new CompositeCurve(
                        selectedCurves.Cast<ICurve>(), true);
                    compositeCurve.Regen(0.01);

                    if (!compositeCurve.IsClosed)
                        ImportCompositeCurve(compositeCurve);
                    else
                        ImportCirculatingCurve(compositeCurve);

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

        private void ImportLinearPath(LinearPath e, double scale = 1.0)
        {
            LineSegment lineSegment = null;
            LineSegment lineSegment2 = null;

            for (int i = 1; i < e.Vertices.Length; i++)
            {
                lineSegment = new LineSegment(e.Vertices[i - 1].X, e.Vertices[i - 1].Y, e.Vertices[i].X, e.Vertices[i].Y);

                if (lineSegment2 == null)
                {
                    SequenceStep sequenceStep = new SequenceStep(Profile);
                    sequenceStep.IsFirst = true;
                    sequenceStep.Length = lineSegment.Length * scale;
                    sequenceStep.Angle = MathUtil.Rad2Deg(lineSegment.Vector.Angle);
                    Profile.Sequence.Add(sequenceStep);
                }
                else
                {
                    SequenceStep sequenceStep2 = new SequenceStep(Profile);
                    sequenceStep2.IsFirst = false;
                    sequenceStep2.Length = lineSegment.Length * scale;
                    sequenceStep2.Angle = -MathUtil.Rad2Deg(lineSegment.AngleBetweenDir(lineSegment2));
                    Profile.Sequence.Add(sequenceStep2);
                }
                lineSegment2 = lineSegment;
            }
        }

        private void ImportCompositeCurve(CompositeCurve e)
        {
            double circleRadius = 0.0;
            double lineOffset = 0.0;
            LineSegment lineSegment = null;
            LineSegment lineSegment2 = null;

            e.SortAndOrient();

            for (int i = 0; i < e.CurveList.Count; i++)
            {
                if (e.CurveList[i] is Line line)
                {
                    lineSegment = new LineSegment(
                        line.StartPoint.X, line.StartPoint.Y,
                        line.EndPoint.X, line.EndPoint.Y);

                    if (lineSegment.Length < 2.0)
                        lineSegment.OffsetEnd(2.0 - lineSegment.Length);

                    if (lineSegment2 == null)
                    {
                        SequenceStep sequenceStep = new SequenceStep(Profile);
                        sequenceStep.IsFirst = true;
                        sequenceStep.Length = lineSegment.Length;
                        sequenceStep.Angle = MathUtil.Rad2Deg(lineSegment.Vector.Angle);
                        Profile.Sequence.Add(sequenceStep);
                    }
                    else
                    {
                        SequenceStep sequenceStep2 = new SequenceStep(Profile);
                        sequenceStep2.IsFirst = false;
                        sequenceStep2.Length = lineSegment.Length + lineOffset;
                        lineOffset = 0.0;
                        sequenceStep2.Angle = -MathUtil.Rad2Deg(lineSegment.AngleBetweenDir(lineSegment2));
                        Profile.Sequence.Add(sequenceStep2);
                    }
                    lineSegment2 = lineSegment;
                }
                else if (e.CurveList[i] is Arc arc)
                {
                    circleRadius = ((Circle)arc).Radius;
                    if (circleRadius > 2.0)
                    {
                        Line line2 = new Line(((Circle)arc).StartPoint, ((Circle)arc).EndPoint);
                        lineSegment = new LineSegment(
                            ((Circle)arc).StartPoint.X, ((Circle)arc).StartPoint.Y,
                            ((Circle)arc).StartPoint.X + ((Circle)arc).StartTangent.X,
                            ((Circle)arc).StartPoint.Y + ((Circle)arc).StartTangent.Y);

                        double num = MathUtil.Rad2Deg(lineSegment.AngleBetweenDir(lineSegment2));

                        Profile.AddSequenceCurve(
                            ((Circle)arc).StartPoint.DistanceTo(((Circle)arc).EndPoint),
                            line2.MidPoint.DistanceTo(arc.MidPoint),
                            ((Circle)arc).Length(),
                            num,
                            MathUtil.Rad2Deg(line2.Tangent.AngleInXY),
                            arc.Domain.t0 < 0.0,
                            false);

                        lineSegment = new LineSegment(
                            ((Circle)arc).EndPoint.X - ((Circle)arc).EndTangent.X,
                            ((Circle)arc).EndPoint.Y - ((Circle)arc).EndTangent.Y,
                            ((Circle)arc).EndPoint.X, ((Circle)arc).EndPoint.Y);
                        lineSegment2 = lineSegment;
                    }
                    else
                    {
                        lineOffset = ProfileHelper.GetLineOffset(arc.AngleInRadians, circleRadius, false);
                        if (Profile.Sequence.Count > 0)
                            Profile.Sequence[Profile.Sequence.Count - 1].Length += lineOffset;
                    }
                }
            }
        }

        private void ImportBlockReference(BlockReference r)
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
                ImportCompositeCurve(compositeCurve);
            else
                ImportCirculatingCurve(compositeCurve);
        }

        private bool IsCirculating(CompositeCurve curve)
        {
            bool flag = true;
            for (int i = 0; i < curve.CurveList.Count; i++)
            {
                if (!(curve.CurveList[i] is Line))
                {
                    flag = false;
                    break;
                }
            }

            if (flag) return false;

            for (int j = 1; j < curve.CurveList.Count - 1; j++)
            {
                if (curve.CurveList[j] is Line && curve.CurveList[j - 1] is Line && curve.CurveList[j + 1] is Line)
                    return true;
            }

            return false;
        }

        private void ImportCirculatingCurve(CompositeCurve curve)
        {
            int num = -1;
            int num2 = -1;
            int count = curve.CurveList.Count;

            for (int i = 0; i < count; i++)
            {
                ICurve curve2 = curve.CurveList[i];
                ICurve curve3 = curve.CurveList[(i + 1) % count];
                ICurve curve4 = curve.CurveList[(i + 2) % count];

                if (curve2 is Line && curve3 is Line && curve4 is Line)
                {
                    if (num == -1) num = (i + 1) % count; else num2 = (i + 1) % count;
                }
            }

            var obj = new List<ICurve>[2];
            obj[0] = new List<ICurve>();
            obj[1] = new List<ICurve>();

            if (num >= 0 && num2 >= 0)
            {
                double num3 = ((Line)curve.CurveList[num]).Length();

                int num4 = (num + 1) % count;
                while (num4 != num2)
                {
                    obj[0].Add(curve.CurveList[num4]);
                    num4 = (num4 + 1) % curve.CurveList.Count;
                }

                num4 = (num2 - 1 + count) % count;
                while (num4 != num)
                {
                    obj[1].Add(curve.CurveList[num4]);
                    num4 = (num4 - 1 + curve.CurveList.Count) % curve.CurveList.Count;
                }

                if (obj[0].Count == obj[1].Count && obj[0].Count >= 3)
                {
                    Profex profex = new Profex();
                    profex.Thickness = Math.Round(num3, 3);
                    profex.Name = Profile.ProfileName;

                    double num6 = Math.Max(((Arc)obj[0][1]).Radius, ((Arc)obj[1][1]).Radius);

                    for (int j = 0; j < obj[0].Count - 1; j++)
                    {
                        if (j == 0)
                        {
                            Line line = obj[0][j] as Line;
                            profex.Edges.Add(new ProfexEdge(MathUtil.Rad2Deg(line.Direction.AngleInXY), line.Length()));
                        }

                        if (j > 0 && obj[0][j] is Arc)
                        {
                            Line line3 = obj[0][j + 1] as Line;
                            Line line2 = obj[0][j - 1] as Line;
                            LineSegment lineSegment = new LineSegment(
                                line3.StartPoint.X, line3.StartPoint.Y,
                                line3.EndPoint.X, line3.EndPoint.Y);
                            LineSegment lineSegment2 = new LineSegment(
                                line2.StartPoint.X, line2.StartPoint.Y,
                                line2.EndPoint.X, line2.EndPoint.Y);

                            double num10 = -Math.Round(MathUtil.Rad2Deg(lineSegment.AngleBetweenDir(lineSegment2)), 1);
                            double length = line3.Length();

                            profex.Edges.Add(new ProfexEdge(num10, length));

                            double lineOffset = ProfileHelper.GetLineOffset(Math.Abs(num10), num6, true);
                            profex.Edges[profex.Edges.Count - 1].Length = Math.Round(
                                profex.Edges[profex.Edges.Count - 1].Length + lineOffset, 1);
                            profex.Edges[profex.Edges.Count - 2].Length = Math.Round(
                                profex.Edges[profex.Edges.Count - 2].Length + lineOffset, 1);
                        }
                    }

                    Profile = Profile.FromProfex(profex);
                }
            }
        }
    }
}
