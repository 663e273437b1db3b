/*
 * Rebuilds the drafted profile between its two representations and renders it as images.
 * GetProfileFromSequence turns the bound Profile's step sequence into bend entities in
 * DraftingList, and UpdateProfile turns DraftingList back into a new step sequence. Both then
 * rebuild the outline and push the sheet width to the view model. DrawToBitmap and Draw3DToBitmap
 * read DraftingList to produce a flat 2D line picture or a rendered 3D extrusion, and Dilate
 * thickens a bitmap by grayscale dilation. RegenerateProfileVertices redraws the start and end
 * markers on the "Drafting" layer.
 */
using Seltevik.App.Core;
using Seltevik.App.ViewModels;
using Seltevik.Core.Util;
using Seltevik.Localization;
using devDept.Eyeshot;
using devDept.Eyeshot.Control;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Region = devDept.Eyeshot.Entities.Region;

namespace Seltevik.App.Drafting
{
    public partial class DraftingModel : Design
    {
        public void GetProfileFromSequence()
        {
            // The profile comes from DataContext, so nothing happens on the rebuild path unless a
            // Profile is bound and has at least one step.
            Profile profile = (this.DataContext as Profile);
            if (profile != null && profile.Sequence != null && profile.Sequence.Count > 0)
            {
                double sx = 0;
                double sy = 0;
                // The start point of the current first curve is captured before the list is
                // cleared, so the regenerated profile stays anchored where the old one began; with
                // no entities it starts at the origin.
                if (this.DraftingList.Count > 0)
                {
                    ICurve curve = this.DraftingList[0] as ICurve;
                    sx = curve.StartPoint.X;
                    sy = curve.StartPoint.Y;
                }
                this.DraftingList.Clear();
                OutlineCreator oc = new OutlineCreator(true);
                oc.Execute(new Point3D(sx, sy));
                this.DraftingList.AddRange(oc.OutlineList[0]);

                // Every BendArc is expected to sit between two entities implementing IBendEntity,
                // and its ID is derived from their IDs. Bend orders are then copied from the
                // profile's BendSetup when a matching Bow exists.
                for (int i = 0; i < this.DraftingList.Count; i++)
                {
                    if (this.DraftingList[i] is BendArc)
                    {
                        BendArc arc = this.DraftingList[i] as BendArc;
                        IBendEntity begin = this.DraftingList[i - 1] as IBendEntity;
                        IBendEntity end = this.DraftingList[i + 1] as IBendEntity;
                        arc.ID = Profile.GetAngleId(begin.ID, end.ID);
                        if (profile.BendSetup != null)
                        {
                            Bow bow = profile.BendSetup.GetBow(arc.ID);
                            if (bow != null)
                            {
                                arc.BendOrder1 = bow.Order1;
                                arc.BendOrder2 = bow.Order2;
                            }
                        }
                    }
                    else if (this.DraftingList[i] is BendCurve)
                    {
                        BendCurve curve = this.DraftingList[i] as BendCurve;
                        if (profile.BendSetup != null)
                        {
                            Bow bow = profile.BendSetup.GetBow(curve.ID);
                            if (bow != null)
                            {
                                curve.BendOrder1 = bow.Order1;
                            }
                        }
                        // A BendCurve is regenerated at 0.01 tolerance after its order changes;
                        // BendArc entries are not regenerated here.
                        this.DraftingList[i].Regen(0.01);
                    }
                }
                // Path, outline and sheet widths are refreshed only after all IDs and bend orders
                // are set, so the widths reflect the finished entities.
                this.RegenerateProfilePath();
                this.CreateOutline(false);
                this.ViewModel.SetProfileWidth(this.CalculateSheetWidth(), this.CalculateSheetWidth2());
                this.ViewModel.RaisePropertyChanged("StickTogetherSelected");
            }
            else
            {
                // With no usable sequence, both outline sets and the drafting list are emptied and
                // the markers are redrawn. Clearing LastProfilePoint means
                // RegenerateProfileVertices draws no start triangle.
                this.OutlineList[0].Clear();
                this.OutlineList[1].Clear();
                this.OutlineList2[0].Clear();
                this.OutlineList2[1].Clear();
                this.DraftingList.Clear();
                this.RegenerateProfilePath();
                this.RegenerateProfileVertices();
                this.LastProfilePoint = null;
            }
        }

        /// <summary>
        /// Returns null when the extrusion cannot be turned into a solid or when any exception is
        /// thrown, so callers must handle a missing image.
        /// </summary>
        private System.Drawing.Bitmap Draw3DToBitmap(int width, int height)
        {
            ICurve[] curves = this.DraftingList.Select(c => c as ICurve).ToArray();
            CompositeCurve compositeCurve = new CompositeCurve(curves, 10);
            compositeCurve.Regen(0.01);
            try
            {
                // The profile is extruded 100 units along Z into a mesh, then converted to a solid
                // for shaded rendering.
                Mesh mesh = compositeCurve?.ExtrudeAsMesh(0.0, 0.0, 100.0);
                Solid solid = mesh.ConvertToSolid();
                if (solid != null)
                {
                    solid.Color = System.Drawing.Color.SlateGray;
                    solid.ColorMethod = colorMethodType.byLayer;
                    solid.MaterialName = "Aluminium";
                    // The _3d viewport is emptied first so the rendered image shows only this
                    // solid, seen trimetric and zoomed to fit.
                    _3d.Entities.Clear();
                    _3d.Entities.Add(solid);
                    _3d.SetView(viewType.Trimetric);
                    _3d.ZoomFit();
                    _3d.Invalidate();
                    _3d.UpdateBoundingBox();
                    return _3d.RenderToBitmap(new System.Drawing.Size(width, height));
                }
            }
            catch (System.Reflection.TargetInvocationException)
            {

            }
            catch (Exception)
            {

            }
            return null;
        }

        /// <summary>
        /// Draws the profile as 2D strokes onto a transparent bitmap of the requested size, scaled
        /// uniformly to fit with a 2 pixel margin.
        /// </summary>
        private System.Drawing.Bitmap DrawToBitmap(int width, int height)
        {
            double scale = 20f;
            float space = 2f;
            float offsetX = 0f;
            float offsetY = 0f;
            ICurve[] data = this.DraftingList.Select(c => c as ICurve).ToArray();
            CompositeCurve fullCurve = new CompositeCurve(data);
            fullCurve.Regen(0.01);
            // The longer bounding-box side sets the scale, and the other axis is centered.
            // Example: a 200x100 bitmap and a 50x10 box give scale (200-4)/50 = 3.92 and offsetY =
            // (100-39.2)/2 = 30.4.
            if (fullCurve.BoxSize.X > fullCurve.BoxSize.Y)
            {
                scale = (width - 2f * space) / fullCurve.BoxSize.X;
                offsetY = (height - (float)(fullCurve.BoxSize.Y * scale)) / 2f;
            }
            else
            {
                scale = (height - 2f * space) / fullCurve.BoxSize.Y;
                offsetX = (width - (float)(fullCurve.BoxSize.X * scale)) / 2f;
            }
            System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(width, height);
            using (System.Drawing.Graphics grafik = System.Drawing.Graphics.FromImage(bitmap))
            {
                grafik.Clear(System.Drawing.Color.Transparent);
                // One 5 pixel pen in a dark blue ARGB colour draws every segment type.
                System.Drawing.Pen black = new System.Drawing.Pen(System.Drawing.Color.FromArgb(255, 0x00, 0x45, 0x73), 5f);
                double offsetAngle = 0;
                for (int i = 0; i < this.DraftingList.Count; i++)
                {
                    if (this.DraftingList[i] is BendLine)
                    {
                        BendLine line = this.DraftingList[i] as BendLine;
                        offsetAngle = MathUtil.Rad2Deg(line.Direction.AngleInXY);
                        // Each model point maps to pixels as (coordinate - box minimum) * scale +
                        // margin + centering offset.
                        float x1 = (float)(line.StartPoint.X * scale - fullCurve.BoxMin.X * scale) + space + offsetX;
                        float y1 = (float)(line.StartPoint.Y * scale - fullCurve.BoxMin.Y * scale) + space + offsetY;
                        float x2 = (float)(line.EndPoint.X * scale - fullCurve.BoxMin.X * scale) + space + offsetX;
                        float y2 = (float)(line.EndPoint.Y * scale - fullCurve.BoxMin.Y * scale) + space + offsetY;
                        grafik.DrawLine(black, x1, y1, x2, y2);
                    }
                    if (this.DraftingList[i] is BendCurve)
                    {
                        BendCurve curve = this.DraftingList[i] as BendCurve;
                        double r = curve.Radius * scale;
                        double dx = 2 * r;
                        double dy = 2 * r;
                        double x = curve.Center.X * scale - fullCurve.BoxMin.X * scale - (dx / 2);
                        double y = curve.Center.Y * scale - fullCurve.BoxMin.Y * scale - (dy / 2);
                        System.Drawing.Rectangle bendCurveRect = new System.Drawing.Rectangle(
                            (int)((((curve.Center.X - curve.Radius) * scale) - (fullCurve.BoxMin.X * scale)) + space + offsetX),
                            (int)((((curve.Center.Y - curve.Radius) * scale) - (fullCurve.BoxMin.Y * scale)) + space + offsetY),
                            (int)(curve.Radius * 2 * scale), (int)(curve.Radius * 2 * scale));

                        // The arc is drawn inside the bounding square of its full circle: the
                        // center minus the radius, with a side of twice the scaled radius.
                        bendCurveRect = new System.Drawing.Rectangle(
                            (int)(x + space + offsetX),
                            (int)(y + space + offsetY),
                            (int)dx, (int)dy);
                        // The start angle is the base line direction shifted by half of (180 -
                        // sweep), and Flip sets the sweep's sign. Example: base 0°, sweep 90°
                        // gives start 45° with +90°, or start -45° with -90° when not flipped.
                        double angle = curve.GetBaseLine().Direction.AngleInXY;
                        angle = MathUtil.Rad2Deg(angle);
                        if (curve.Flip)
                            grafik.DrawArc(black, bendCurveRect, (float)angle + (float)((180 - curve.AngleInDegrees) / 2.0), (float)curve.AngleInDegrees);
                        else
                            grafik.DrawArc(black, bendCurveRect, (float)angle - (float)((180 - curve.AngleInDegrees) / 2.0), -(float)curve.AngleInDegrees);

                    }
                    // A BendArc is approximated by a GDI+ cardinal spline through its start, mid
                    // and end points. A failure there skips only that arc.
                    if (this.DraftingList[i] is BendArc)
                    {
                        BendArc arc = this.DraftingList[i] as BendArc;
                        try
                        {
                            System.Drawing.PointF[] _points = new System.Drawing.PointF[3];
                            _points[0].X = (float)(arc.StartPoint.X * scale - fullCurve.BoxMin.X * scale) + space + offsetX;
                            _points[0].Y = (float)(arc.StartPoint.Y * scale - fullCurve.BoxMin.Y * scale) + space + offsetY;
                            _points[1].X = (float)(arc.MidPoint.X * scale - fullCurve.BoxMin.X * scale) + space + offsetX;
                            _points[1].Y = (float)(arc.MidPoint.Y * scale - fullCurve.BoxMin.Y * scale) + space + offsetY;
                            _points[2].X = (float)(arc.EndPoint.X * scale - fullCurve.BoxMin.X * scale) + space + offsetX;
                            _points[2].Y = (float)(arc.EndPoint.Y * scale - fullCurve.BoxMin.Y * scale) + space + offsetY;
                            grafik.DrawCurve(black, _points);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                grafik.Dispose();
            }
            // GDI+ y grows downward while model y grows upward, so the finished bitmap is flipped
            // vertically to match the model orientation.
            bitmap.RotateFlip(System.Drawing.RotateFlipType.RotateNoneFlipY);
            return bitmap;
        }

        /// <summary>
        /// Performs grayscale dilation with a 5x5 diamond kernel: each output pixel takes the
        /// brightest neighbour averaged over the three channels. Both bitmaps are locked as 24bpp
        /// with equal sizes, so their strides match.
        /// </summary>
        public System.Drawing.Bitmap Dilate(System.Drawing.Bitmap SrcImage)
        {
            System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(SrcImage.Width, SrcImage.Height);
            System.Drawing.Imaging.BitmapData srcData = SrcImage.LockBits(
                new System.Drawing.Rectangle(0, 0, SrcImage.Width, SrcImage.Height),
                System.Drawing.Imaging.ImageLockMode.ReadOnly,
                System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            System.Drawing.Imaging.BitmapData dataDST = bitmap.LockBits(
                new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height),
                System.Drawing.Imaging.ImageLockMode.ReadWrite,
                System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            // Only cells holding 1 take part, so the neighbourhood is every pixel within a
            // Manhattan distance of 2.
            byte[,] kernel = new byte[,]{
                {0, 0, 1, 0, 0},
                {0, 1, 1, 1, 0},
                {1, 1, 1, 1, 1},
                {0, 1, 1, 1, 0},
                {0, 0, 1, 0, 0} };
            int filterWidth = 5;
            unsafe
            {
                byte max, current;
                int filterOffset = filterWidth / 2;
                // Loops stop 2 pixels short of each edge so the kernel never reads outside the
                // image, and those border pixels are not written.
                for (int offsetY = filterOffset; offsetY < dataDST.Height - filterOffset; offsetY++)
                {
                    byte* rowSrc = (byte*)srcData.Scan0 + (offsetY * srcData.Stride);
                    byte* rowDest = (byte*)dataDST.Scan0 + (offsetY * srcData.Stride);
                    for (int offsetX = filterOffset; offsetX < dataDST.Width - filterOffset; offsetX++)
                    {
                        max = 0;
                        current = 0;
                        for (int y = 0; y < 5; y++)
                        {
                            int filterY = y - filterOffset;
                            byte* rowSrcFilter = (byte*)srcData.Scan0 + ((offsetY + filterY) * srcData.Stride);
                            for (int x = 0; x < 5; x++)
                            {
                                int filterX = x - filterOffset;
                                // The channel values are averaged with integer division. Example:
                                // bytes 30, 60 and 90 give 60.
                                current = (byte)((rowSrcFilter[(offsetX + filterX) * 3] + rowSrcFilter[((offsetX + filterX) * 3) + 1] + rowSrcFilter[((offsetX + filterX) * 3) + 2]) / 3);
                                // The max starts at 0, so a fully black neighbourhood stays 0. A
                                // cell only counts if the kernel allows it.
                                if (max < current)
                                    if (kernel[y, x] != 0)
                                        max = current;
                            }
                        }
                        // The maximum goes into all three channels, so the output is gray even
                        // when the source was coloured.
                        rowDest[2] = rowDest[1] = rowDest[0] = max;
                        rowSrc += 3;
                        rowDest += 3;
                    }
                }
                SrcImage.UnlockBits(srcData);
                bitmap.UnlockBits(dataDST);
            }
            return bitmap;
        }

        /// <summary>
        /// Rebuilds profile.Sequence from DraftingList, then refreshes the outline, the flat sheet,
        /// the sheet width and the bend-angle check.
        /// </summary>
        private void UpdateProfile()
        {
            Profile profile = (this.DataContext as Profile);
            if (profile != null)
            {
                ObservableCollection<SequenceStep> line = new ObservableCollection<SequenceStep>();
                for (int i = 0; i < this.DraftingList.Count; i++)
                {
                    string info = string.Empty;
                    if (this.DraftingList[i] is BendLine)
                    {
                        var current = this.DraftingList[i] as BendLine;
                        LineSegment ls = DraftingShape.CreateLineSegment(current);
                        // The first step stores the absolute direction of the opening segment,
                        // while later steps store relative bend angles.
                        if (i == 0)
                        {
                            SequenceStep step = new SequenceStep();
                            step.Length = Math.Round(DraftingShape.GetLength(i), 2);
                            step.Angle = Math.Round(MathUtil.Rad2Deg(ls.Vector.Angle), 2);
                            step.Conicity = current.Conicity;
                            line.Add(step);
                        }
                    }
                    if (this.DraftingList[i] is BendCurve)
                    {
                        BendCurve current = this.DraftingList[i] as BendCurve;
                        if (i == 0)
                        {
                            SequenceStep step = new SequenceStep();
                            step.Length = Math.Round(DraftingShape.GetLength(i), 2);
                            step.Angle = Math.Round(MathUtil.Rad2Deg(current.GetBaseLine().Direction.AngleInXY), 2);
                            step.Conicity = current.Conicity;
                            line.Add(step);
                        }

                    }
                    else if (this.DraftingList[i] is BendArc)
                    {
                        var current = this.DraftingList[i] as BendArc;
                        // An arc's step takes the length at index i + 1 and the conicity of the
                        // line DraftingShape returns for that index.
                        BendLine next = DraftingShape.GetLineAt(i + 1, true);
                        // IsPositiv gives the bend its sign, so the stored angle is negative for
                        // bends the other way.
                        int posNeg = current.IsPositiv ? 1 : -1;
                        double angle = Math.Round(current.AngleInDegrees, 2) * posNeg;
                        SequenceStep step = new SequenceStep();
                        step.Length = Math.Round(DraftingShape.GetLength(i + 1), 2);
                        step.Angle = Math.Round(angle, 2);
                        step.Conicity = next.Conicity;
                        line.Add(step);
                    }
                }
                profile.Sequence = line;
                // The outline is created with true in every drafting mode other than Draw.
                CreateOutline(this.ViewModel.SelectedDraftingMode != DraftingMode.Draw);
                DrawFlatSheet();
                this.ViewModel.SetProfileWidth(this.CalculateSheetWidth(), this.CalculateSheetWidth2());
                this.CheckMaxBendAngle();
            }
        }

        /// <summary>
        /// Redraws the markers only when a "Drafting" layer exists, emptying it first so old
        /// markers never pile up.
        /// </summary>
        private void RegenerateProfileVertices()
        {
            if (Layers.Contains("Drafting"))
            {
                Layers.Empty("Drafting");
                if (DraftingList.Count > 0)
                {
                    BendLine line, line2;
                    // When inserting in reverse, the ending lines are cloned before being
                    // reversed, so the markers move to the opposite ends without changing the
                    // entities in the list.
                    if (_reversInsert)
                    {
                        line2 = DraftingShape.GetEndingLine(false).Clone() as BendLine;
                        line = DraftingShape.GetEndingLine(true).Clone() as BendLine;
                        line2.Reverse();
                        line.Reverse();
                    }
                    else
                    {
                        line = DraftingShape.GetEndingLine(false);
                        line2 = DraftingShape.GetEndingLine(true);
                    }
                    if (line != null && line2 != null)
                    {
                        // A 2x2 square is placed with a corner on the end point and turned by the
                        // line direction minus 45°. Its diagonal then runs along the line, so it
                        // sits just past the end.
                        Region region = devDept.Eyeshot.Entities.Region.CreateRectangle(line.EndPoint.X, line.EndPoint.Y, 2, 2);
                        region.Rotate(line.Direction.AngleInXY - (Math.PI / 4), Vector3D.AxisZ, line.EndPoint);
                        Entities.Add(region, "Drafting");
                        // The triangle has its tip 1 unit along +X and its base 1 unit behind.
                        // Rotating it by the line's direction points the tip along the start of
                        // the profile.
                        region = Region.CreatePolygon(new Point2D[] {
                                        new Point2D(line2.StartPoint.X + 1, line2.StartPoint.Y),
                                        new Point2D(line2.StartPoint.X - 1, line2.StartPoint.Y - 1),
                                        new Point2D(line2.StartPoint.X - 1, line2.StartPoint.Y + 1) });
                        region.Rotate(line2.Direction.AngleInXY, Vector3D.AxisZ, line2.StartPoint);
                        Entities.Add(region, "Drafting");
                    }
                }
                else if (LastProfilePoint != null)
                {
                    // With no entities but a known last point, an unrotated triangle pointing
                    // along +X marks where drafting will start.
                    Region region = Region.CreatePolygon(new Point2D[] {
                                    new Point2D(LastProfilePoint.X + 1, LastProfilePoint.Y),
                                    new Point2D(LastProfilePoint.X - 1, LastProfilePoint.Y - 1),
                                    new Point2D(LastProfilePoint.X - 1, LastProfilePoint.Y + 1) });
                    Entities.Add(region, "Drafting");
                }
            }
        }
    }
}
