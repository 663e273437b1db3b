/*
 * Builds a bent sheet-metal profile as 3D solids by walking the profile's sequence steps in order
 * and adding one piece per step to ProfileSections. A bend is made by revolving a rectangular
 * cross-section about an axis beside the sheet. All pieces built so far are then rotated back by
 * the same angle, so the next piece always starts from the same local position. Curve steps are
 * handled the same way with a radius taken from the curve's width and height. Straight steps go to
 * AddBar with the step's conicity plus any bow conicity. offsetEnd is carried from one step to the
 * next as offsetBegin.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Seltevik.Core.Data;
using Seltevik.Core.Material;
using Seltevik.Core.Util;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Material = Seltevik.Core.Material.Material;
using Region = devDept.Eyeshot.Entities.Region;

namespace Seltevik.App.Drafting
{
    public partial class _3DProfileCreator : DraftingFunction
    {
        private double _len = 0;
        private double _thickness = 0;
        private double _currentAngle = 0;
        private double _totalConicity = 0;
        private double _start0 = 0, _start1 = 0, _len0 = 0, _len1 = 0;
        int colorIdxBarUp = 4;
        int colorIdxBarDown = 5;
        int colorIdxArcUp = 0;
        int colorIdxArcDown = 2;
        private double offsetBegin = 0;
        private double offsetEnd = 0;

        public _3DProfileCreator() { }

        public List<Entity> ProfileSections { get; set; }
        public override void Execute()
        {
            // Clears the "Mesh" layer before the sections are rebuilt from scratch.
            Model.Layers.Empty("Mesh");
            ProfileSections = new List<Entity>();
            // A profile length of zero or less falls back to 1250 so the solids always have a
            // nonzero extent along X.
            _len = ViewModel.Profile.ProfileLength > 0 ? ViewModel.Profile.ProfileLength : 1250.0;
            _thickness = ViewModel.Profile.MaterialData.Thickness;
            // ColorSide 0 swaps the up and down face indices, which moves the red and green faces
            // to the opposite side of the sheet.
            if (Profile.ColorSide == 0)
                {
                    colorIdxBarUp = 5;
                    colorIdxBarDown = 4;
                    colorIdxArcUp = 2;
                    colorIdxArcDown = 0;
                }


            // Sets up offsetEnd for the first step from the bend that follows it; a single-step
            // profile keeps offsetEnd at 0.
            if (Profile.Sequence.Count > 1) { 
                // c is the bend radius for the absolute angle plus one thickness, which
                // GetLineOffset uses with the signed angle.
                double c = Material.MaterialBendInfo.GetBendRadius(Math.Abs(Profile.Sequence[1].Angle)) + _thickness;
                offsetEnd = ProfileHelper.GetLineOffset(MathUtil.Deg2Rad(Profile.Sequence[1].Angle), c, false);  
            }

            for (int i = 0; i < ViewModel.Profile.Sequence.Count; i++)
            {
                var seqStep = ViewModel.Profile.Sequence[i];
                double currAngleRad = MathUtil.Deg2Rad(seqStep.Angle);


                Core.Bow bow = null;
                double bowConicity = 0;
                // Bow conicity is added only when a bend setup exists and it returns a bow for
                // this step's AngleID; otherwise it stays 0.
                if (ViewModel.Profile.BendSetup != null)
                {
                    bow = ViewModel.Profile.BendSetup.GetBow(seqStep.AngleID);
                    if (bow != null)
                        bowConicity = bow.OrigConicity;
                }


                if (i > 0)
                {
                    // The last step has no following bend, so its end offset is zero; every other
                    // step takes its offset from the next step's angle.
                    if (i == Profile.Sequence.Count - 1)
                        offsetEnd = 0;
                    else { 
                    double c = Material.MaterialBendInfo.GetBendRadius(Math.Abs(Profile.Sequence[i+1].Angle)) + _thickness;
                    offsetEnd = ProfileHelper.GetLineOffset(MathUtil.Deg2Rad(ViewModel.Profile.Sequence[i+1].Angle), c, false); }
                }

                // Pierwszy segment nie wymaga rozginania
                if (!seqStep.IsFirst)
                {
                    // The radius is taken to mid-thickness. For example, a bend radius of 2,
                    // thickness 1 and 90° give r = 2.5 and an arc length of about 3.93.
                    double rInside = Material.MaterialBendInfo.GetBendRadius(Math.Abs(seqStep.Angle)) + (_thickness / 2.0);
                    AddArc(seqStep.Angle, MathUtil.Deg2Rad(seqStep.Angle), rInside);
                    
                }
                if (seqStep.IsCurve)
                {
                    Core.SequenceCurve c = seqStep as Core.SequenceCurve;

                    double currentCurveAngle = 0;

                    // relativeCurveAngle is half of what the curve's angle leaves of a straight
                    // angle; Flip picks which side of the current direction it is applied on.
                    double relativeCurveAngle = (Math.PI - c.GetAngle(true))/2;

                    if (c.Flip)
                        currentCurveAngle = currAngleRad - Math.PI / 2 + relativeCurveAngle;
                    else
                        currentCurveAngle = currAngleRad + Math.PI / 2 - relativeCurveAngle;

                    // A curve that is the first step ignores the sequence angle and uses its own
                    // CurveBaseAngle.
                    if (c.IsFirst)
                        currentCurveAngle = MathUtil.Deg2Rad(c.CurveBaseAngle);

                    AddCurve(c.CurveWidth, c.CurveHeight, currentCurveAngle, c.Flip);
                }
                else
                {
                    AddBar(seqStep.Length, seqStep.Conicity + bowConicity);
                }

                // The end offset of this step becomes the begin offset of the next step.
                offsetBegin = offsetEnd;
            }
        }
        public void AddArc(double angleDeg, double angleRad, double radius)
        {

            // The arc length along the mid-thickness radius is added to both running lengths after
            // the revolve.
            var lengthArc = Math.Abs(radius * angleRad);
            // The cross-section spans X from 0 to _len and thickness along Z, with its Y edges at
            // _start0 and _start1.
            var sectionProfile = Region.CreatePolygon(new Point3D[] {
                 new Point3D(0, _start0, 0),
                 new Point3D(_len, _start1, 0),
                 new Point3D(_len, _start1, _thickness),
                 new Point3D(0, _start0, _thickness)
            });

            // The axis sits at Z = -radius for positive angles and at radius + thickness for
            // negative ones, so the sheet always bends toward the axis side.
            var shift = -radius;
            if (angleRad < 0)
                shift = radius + _thickness;

            var rotAxis = new Vector3D(new Point3D(0, _start0 + (lengthArc), shift), new Point3D(_len, _start1 + (lengthArc), shift));
            rotAxis.Normalize();

            // Revolves the section into the bend solid, then colours the two faces picked by the
            // ColorSide indices.
            var brp = sectionProfile.RevolveAsBrep(angleRad, rotAxis * -1, new Point3D(0, _start0, shift), (double) 0);
            brp.Faces[colorIdxArcUp].Color = Color.Red;
            brp.Faces[colorIdxArcDown].Color = Color.LimeGreen;
            ProfileSections.Add(brp);
            // Rotating every piece, this one included, by minus the bend angle about the same axis
            // brings the bend's end face back to the starting pose for the next step.
            RotateProfile(-angleRad, rotAxis * -1, new Point3D(0, _start0, shift));

            _len0 += lengthArc;
            _len1 += lengthArc;
        }

        public void AddCurve(double width, double height, double angleRad, bool flip)
        {
            // Circle radius from chord w and height h: r = (w²/4 + h²)/(2h). For w=100 and h=10
            // this gives r=130, angle about 0.790 rad and an arc length of about 102.6.
            double radius = (width * width / 4 + height * height) / 2 / height;
            double angle = 2 * Math.Acos(1 - height / radius);
            double length = radius * angle;

            var sectionProfile = Region.CreatePolygon(new Point3D[] {
                 new Point3D(0, _start0, 0),
                 new Point3D(_len, _start1, 0),
                 new Point3D(_len, _start1, _thickness),
                 new Point3D(0, _start0, _thickness)
            });

            var rotAxis = new Vector3D(new Point3D(0, _start0, radius), new Point3D(_len, _start1, radius));
            rotAxis.Normalize();
            double shift = radius;
            // Flip moves the axis past the far face to the other side and reverses the sweep
            // direction.
            if (flip)
            {
                shift = radius + _thickness;
                shift = -shift;
                angle = angle * -1;
            }

            // The revolve centre is at Z = -shift, which is -radius without flip and radius +
            // thickness with flip.
            var brp = sectionProfile.RevolveAsBrep(angle, rotAxis * -1, new Point3D(0, _start0, -shift), (double) 0);

            brp.Faces[colorIdxArcUp].Color = Color.Red;
            brp.Faces[colorIdxArcDown].Color = Color.LimeGreen;
            ProfileSections.Add(brp);
            RotateProfile(-angle, rotAxis * -1, new Point3D(0, _start0, -shift));

            _len0 += length;
            _len1 += length;
        }
        
        /// <summary>
        /// Applies to every section built so far, so the order of calls decides which pieces move.
        /// </summary>
        private void RotateProfile(double angle, Vector3D axis, Point3D center)
        {
            foreach (var e in ProfileSections)
                e.Rotate(angle, axis, center);
        }

        private void TranslateProfile(double dx, double dy, double dz)
        {
            foreach (var e in ProfileSections)
                e.Translate(dx, dy, dz);
        }
    }
}
