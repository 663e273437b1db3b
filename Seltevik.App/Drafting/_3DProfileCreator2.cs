/*
 * Builds the bent profile by first laying out every segment flat and unbent. x holds edge
 * positions along Y=0 and y holds them along Y=_len, so conicity turns a segment into a trapezoid.
 * Each bend between segments is stored as an angle plus an axis from option1 to option2 with a
 * revolve centre in baseCoor. The second loop extrudes each segment and rotates it through all
 * earlier bends in order. It then revolves a face of the previous segment to fill the bend gap.
 * ColorSide decides which face indices are coloured red, and a negative value leaves the sections
 * light grey.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using Seltevik.Core.Data;
using Seltevik.Core.Material;
using Seltevik.Core.Util;
using Colors = System.Windows.Media.Colors;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Point = System.Windows.Point;
using Region = devDept.Eyeshot.Entities.Region;

namespace Seltevik.App.Drafting
{
    public class _3DProfileCreator2 : DraftingFunction
    {
        public List<Entity> ProfileSections { get; set; }


        private Region _rectangle;

        private double _len = 0;
        private double _thickness = 0;
        int colorIdxBarUp = 4;
        int colorIdxBarDown = 5;
        int colorIdxArcUp = 8;
        int colorIdxArcDown = 6;

        public _3DProfileCreator2() { }

        public override void Execute()
        {
            // ColorSide 0 swaps the face indices so that red lands on the opposite side of the
            // sheet.
            if (Profile.ColorSide == 0)
            {
                colorIdxBarUp = 5;
                colorIdxBarDown = 4;
                colorIdxArcUp = 6;
                colorIdxArcDown = 8;

            }
            Model.Layers.Empty("Mesh");
            ProfileSections = new List<Entity>();
            _thickness = ViewModel.Profile.MaterialData.Thickness;
            // A profile length of zero or less falls back to 1250.
            _len = ViewModel.Profile.ProfileLength > 0 ? ViewModel.Profile.ProfileLength : 1250.0;

            CreateFlatSheets2();
        }

        private void CreateFlatSheets2()
        {

            // Stworzenie względnej geomterii bez kątów gięcia, następnie zastosowanie macierzy przekształceń dla całej bryły.
            List<double> x = new List<double>();
            // x and y grow in start/end pairs, so x[2k] and x[2k+1] bound segment k, and
            // angles[k-1] with the axis lists at index k-1 describe the bend that precedes segment
            // k.
            List<double> y = new List<double>();
            List<Point3D> option1 = new List<Point3D>();
            List<Point3D> option2 = new List<Point3D>();
            List<Point3D> baseCoor = new List<Point3D>();
            List<double> angles = new List<double>();
            List<Vector3D> facesDirectionAxis = new List<Vector3D>();
            List<double> curveAngleList = new List<double>();
            double base_x = 0;
            double base_y = 0;
            x.Add(base_x);
            y.Add(base_y);


            // trace1 is the offset for the bend after the current step and trace2 the one before
            // it; each straight segment is shortened by both.
            double trace1 = 0;
            double trace2 = 0;
            double smallB = 0;
            double nextAngleRad = 0;
            double conParam2 = 0;

            // utworzenie tablicy geometrii bazowej
            for (int i = 0; i < ViewModel.Profile.Sequence.Count; i++)
            {
                var seqStep = ViewModel.Profile.Sequence[i];
                trace2 = trace1;
                trace1 = 0;

                if (i < ViewModel.Profile.Sequence.Count - 1)
                {
                    // Only a following bend sets these values; on the last step conParam2 and
                    // nextAngleRad keep the values of the previous bend.
                    conParam2 = Material.MaterialBendInfo.GetBendRadius(Math.Abs(Profile.Sequence[i + 1].Angle)) + _thickness;
                    nextAngleRad = MathUtil.Deg2Rad(Profile.Sequence[i + 1].Angle);
                    smallB = (conParam2 - _thickness / 2) * Math.Abs(nextAngleRad);

                    trace1 = ProfileHelper.GetLineOffset(MathUtil.Deg2Rad(ViewModel.Profile.Sequence[i + 1].Angle), conParam2, false);
                }

                if (seqStep.IsCurve)
                {
                    Core.SequenceCurve c = seqStep as Core.SequenceCurve;

                    // Same circle as in the other creator, written as r = w²/(8h) + h/2. For w=100
                    // and h=10, r=130 and angle = 2·asin(50/130) ≈ 0.790 rad, split evenly into
                    // Steps facets.
                    double radius = (c.CurveWidth * c.CurveWidth / 8) / c.CurveHeight + c.CurveHeight / 2;
                    double angle = 2 * Math.Asin((c.CurveWidth / 2) / radius);
                    var stepAngle = angle / c.Steps;
                    double stepWidth = c.StepWidth;
                    if (c.Flip)
                        stepAngle = -stepAngle;

                    // A curve of n facets gets n−1 internal bends. Both edges advance by the same
                    // StepWidth, so the facets carry no conicity.
                    for (int j = 0; j < c.Steps; j++)
                    {
                        // The axis height uses conParam2, the radius of the bend after this step
                        // (or of the last one computed if this step is last).
                        var offset = conParam2 - _thickness;

                        base_x += stepWidth;
                        base_y += stepWidth;
                        x.Add(Math.Round(base_x, 3));
                        y.Add(Math.Round(base_y, 3));
                        if (j < c.Steps - 1)
                        {
                            x.Add(Math.Round(base_x, 3));
                            y.Add(Math.Round(base_y, 3));

                            var sign = stepAngle < 0 ? -offset : offset;

                            angles.Add(stepAngle);
                            option1.Add(new Point3D(base_x, 0, sign));
                            baseCoor.Add(new Point3D(base_x, 0, sign));
                            option2.Add(new Point3D(base_y, _len, sign));
                        }

                    }
                }
                else
                {
                    // With length 100, conicity 2, trace1 3 and trace2 4, the Y=0 edge advances 93
                    // and the Y=_len edge advances 95.
                    base_x = base_x + seqStep.Length - trace1 - trace2;
                    base_y = base_y + seqStep.Length + seqStep.Conicity - trace1 - trace2;
                    x.Add(Math.Round(base_x, 3));
                    y.Add(Math.Round(base_y, 3));
                }

                if (i < ViewModel.Profile.Sequence.Count - 1)
                {

                    // The end is repeated as the start of the next segment, so segments touch and
                    // the bend is filled later by the face revolve.
                    x.Add(Math.Round(base_x, 3));
                    y.Add(Math.Round(base_y, 3));

                    // The axis sits on the negative Z side for positive angles; after a curve the
                    // side is mirrored.
                    var sign = nextAngleRad > 0 ? -(conParam2 - _thickness) : conParam2 - _thickness;
                    if (seqStep.IsCurve)
                        sign = -sign;

                    angles.Add(nextAngleRad);

                    option1.Add(new Point3D(base_x, 0, sign));
                    baseCoor.Add(new Point3D(base_x, 0, sign));
                    option2.Add(new Point3D(base_y, _len, sign));
                }

            }

            // t keeps the last rotation built in the inner loop, which the axis update below
            // depends on.
            Transformation t = new Transformation();

            // Steps over the pairs; i/2 is the segment index, and every segment after the first
            // needs the bends 0..i/2−1.
            for (int i = 0; i < x.Count; i = i + 2)
            {

                Brep profileSection;
                var secRect = Region.CreatePolygon(

                 new Point3D(x[i], 0, 0),
                 new Point3D(y[i], _len, 0),
                 new Point3D(y[i + 1], _len, 0),
                 new Point3D(x[i + 1], 0, 0));

                // Extrudes the flat trapezoid by the thickness along Z.
                profileSection = (Brep)secRect.ExtrudeAsBrep(_thickness, (double)0, (double)0);
                /// testowa implementacja koloru
                ((Entity)profileSection).Color = System.Drawing.Color.LightGray;
                ((Entity)profileSection).ColorMethod = colorMethodType.byEntity;
                ((Entity)profileSection).LineWeight = 0.01f;
                ((Entity)profileSection).LineWeightMethod = colorMethodType.byEntity;

                if (Profile.ColorSide >= 0)
                {
                    profileSection.Faces[colorIdxBarUp].Color = System.Drawing.Color.Red;
                    profileSection.Faces[colorIdxBarDown].Color = System.Drawing.Color.LightGray;
                }


                if (i > 0)
                {
                    double added = 0;

                    // The axes at index below i/2 were already carried through the earlier bends,
                    // so rotating about them in order puts the segment at the end of the chain.
                    for (int j = 0; j <= i / 2 - 1; j++) //do ostatniego optionu
                    {
                        added = angles[j];

                        t = Transformation.CreateRotation(added, option1[j], option2[j]);
                        profileSection.TransformBy(t);
                    }

                    // The remaining axes get this iteration's last rotation, so each later axis
                    // has passed through every bend before it by the time it is used.
                    for (int j = i / 2; j < option2.Count; j++)
                    {
                        option1[j].TransformBy(t);
                        option2[j].TransformBy(t);
                        baseCoor[j].TransformBy(t);
                    }


                    // The bend between the previous segment and this one.
                    added = angles[i / 2 - 1];

                    Vector3D prevDirAxis = new Vector3D(option1[i / 2 - 1], option2[i / 2 - 1]);
                    // The last Brep in the list is the previous segment, still in its final
                    // position.
                    var toApplyForAdd = ProfileSections.Where(b => b is Brep).Last() as Brep;

                    // When face 2 of the previous segment is planar, it is swept by the bend angle
                    // about the bend axis to form the bend zone. Otherwise face 4 is only marked
                    // green.
                    if (toApplyForAdd.Faces[2].IsPlanar() != null)
                    {
                        toApplyForAdd.RevolveFace(2, added, prevDirAxis, baseCoor[i / 2 - 1]);
                        toApplyForAdd.Regen(.01);

                        if (Profile.ColorSide >= 0)
                        {
                            toApplyForAdd.Faces[colorIdxArcUp].Color = System.Drawing.Color.Red;
                            toApplyForAdd.Faces[colorIdxArcDown].Color = System.Drawing.Color.LightGray;
                        }
                    }
                    else
                    {
                        toApplyForAdd.Faces[4].Color = System.Drawing.Color.Green;
                    }

                }


                ProfileSections.Add(profileSection);
            }
        }

        /// <summary>
        /// Rotates every section about the global Y axis through the origin by angleRad.
        /// </summary>
        private void AddArc(double angleDeg, double angleRad, double radius)
        {
            RotateProfile(angleRad, Vector3D.AxisY, new Point3D(0, 0, 0));
        }

        /// <summary>
        /// Extrudes _rectangle by the length, tilts it 0.05 rad about Z and trims it at the ZY
        /// plane. After adding it, all sections are shifted by −length along X.
        /// </summary>
        private void AddBar(double length, double conicity = 0)
        {
            Brep profileSection = (Brep)_rectangle.ExtrudeAsBrep(length, (double)0, (double)0);
            profileSection.Color = System.Drawing.Color.Wheat;
            profileSection.ColorMethod = colorMethodType.byEntity;
            profileSection.Rotate(0.05, devDept.Geometry.Vector3D.AxisZ, new Point3D());
            profileSection.CutBy(Plane.ZY);
            ProfileSections.Add(profileSection);
            TranslateProfile(-length, 0, 0);
        }

        /// <summary>
        /// Removes a 0.2 rad revolve of _rectangle about Z from the solid, then regenerates it with
        /// a 0.01 tolerance.
        /// </summary>
        private void MakeConical(Brep s, double c)
        {
            s.RevolveRemove(_rectangle, (double)0.2, Vector3D.AxisZ, new Point3D());
            s.RegenMode = devDept.Eyeshot.Entities.regenType.RegenOnly;
            s.Regen(0.01);
        }
        private void RotateProfile(double angle, Vector3D axis, Point3D center)
        {
            foreach (Entity profileMesh in ProfileSections)
                profileMesh.Rotate(angle, axis, center);
        }

        private void TranslateProfile(double dx, double dy, double dz)
        {
            foreach (Entity profileMesh in ProfileSections)
                profileMesh.Translate(dx, dy, dz);
        }
    }
}
