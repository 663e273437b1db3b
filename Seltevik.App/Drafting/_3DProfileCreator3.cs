/*
 * Builds a 3D model of the profile's flat sheet. CreateFlatSheet walks the sequence and, for every
 * flat strip and bend zone, records its cumulative X position on the right and left edges plus a
 * BendInfo. The point lists may be mirrored, and each interval is then extruded into a Brep tagged
 * with its BendInfo. Execute must run first: it clears the Mesh layer, resets ProfileSections and
 * reads the thickness, length and reference point.
 */
using Seltevik.App;
using Seltevik.App.Core;
using Seltevik.Config;
using Seltevik.Core.Data;
using Seltevik.Core.Util;
using devDept.Eyeshot.Control;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace Seltevik.App.Drafting
{
    /// <summary>
    /// Creates the 3D-Profile.
    /// </summary>
    internal class _3DProfileCreator3 : DraftingFunction
    {
        private Region _rectangle;


        /// <summary>
        /// gets or sets the list with the drawn sections after after execution.
        /// </summary>
        public List<Entity> ProfileSections { get; set; }

        private Profile ExecProfile { get; set; }

        private double _len = 0;

        private double _thickness = 0;

        /// <summary>
        /// Default Y of the right edge; Execute replaces it with the profile's reference point.
        /// </summary>
        double offsetY = 600;

        /// <summary>
        /// Face indices of a flat-strip Brep that receive the side colors.
        /// </summary>
        int colorIdxBarUp = 4;
        int colorIdxBarDown = 5;
        int colorIdxArcUp = 8;
        int colorIdxArcDown = 6;


        /// <summary>
        /// Cumulative X positions along each edge, which differ only by the conicity of line steps.
        /// Both start at 0 and gain one entry per BendInfo, so the interval from j to j+1 matches
        /// listData[j].
        /// </summary>
        private List<double> leftPts = new List<double> { };
        private List<double> rightPts = new List<double> { };

        public _3DProfileCreator3(Profile p)
        {
            this.ExecProfile = p;
        }

        public override void Execute()
        {
            Model?.Layers.Empty("Mesh");
            ProfileSections = new List<Entity>();
            _thickness = ExecProfile.MaterialData.Thickness;
            // Falls back to 1250 when the profile has no positive length.
            _len = ExecProfile.ProfileLength > 0 ? ExecProfile.ProfileLength : 1250;
            offsetY = ExecProfile.BendSetup.ReferencePoint;
            CreateFlatSheet();
        }


        private void CreateFlatSheet()
        {
            List<BendInfo> listData = new List<BendInfo>() { };
            leftPts.Clear();
            rightPts.Clear();
            double calcWidth1 = 0;
            double calcWidth2 = 0;
            leftPts.Add(calcWidth1);
            rightPts.Add(calcWidth2);
            double calcWidth = 0;
            double lastDistance = 0;
            double curveOffset = 0;
            double retractArc = 0;
            double DataThickness = ExecProfile.MaterialData.Thickness;
            bool isUpsideDown = ExecProfile.BendSetup.UpsideDown;
            Brep iMesh = null;

            for (int i = 0; i < ExecProfile.Sequence.Count; i++)
            {
                SequenceStep step = ExecProfile.Sequence[i];                

                if (i < ExecProfile.Sequence.Count - 1)
                {
                    // Each step looks ahead to the bend before the next step: with bend radius 2
                    // and thickness 2 at 90 degrees, retractArc is 4 and curveOffset is (4 -
                    // 1)·π/2 ≈ 4.71, the arc length at mid-thickness.
                    retractArc = ExecProfile.MaterialData.MaterialBendInfo.GetBendRadius(Math.Abs(ExecProfile.Sequence[i + 1].Angle)) + DataThickness;
                    var arcRad = MathUtil.Deg2Rad(ExecProfile.Sequence[i + 1].Angle);
                    curveOffset = (retractArc - DataThickness / 2) * Math.Abs(arcRad);

                    // calcWidth is the allowance the bend takes from the adjacent flat, measured
                    // from the inner radius for inner dimensions and from retractArc otherwise.
                    if (ExecProfile.DimReference == DimReference.Inner)
                        calcWidth = ProfileHelper.GetLineOffset(MathUtil.Deg2Rad(ExecProfile.Sequence[i + 1].Angle), retractArc - DataThickness, false);
                    else
                        calcWidth = ProfileHelper.GetLineOffset(MathUtil.Deg2Rad(ExecProfile.Sequence[i + 1].Angle), retractArc, false);
                }

                if (step.IsCurve)
                {
                    // Create Bend-Curve, and Arcs between
                    SequenceCurve crv = step as SequenceCurve;
                    // Radius from chord width w and height h is w²/(8h) + h/2, so w = 100 and h =
                    // 10 give r = 130 and an arc angle of 2·asin(50/130) ≈ 0.79 rad.
                    double r = (crv.CurveWidth * crv.CurveWidth) / 8 / crv.CurveHeight + crv.CurveHeight / 2;
                    double arcAngle = 2 * Math.Asin(crv.CurveWidth / 2 / r);

                    // The arc is split into Steps + 1 flat strips of StepWidth, with Steps small
                    // bends between them that share the angle equally.
                    double partialAngle = arcAngle / (crv.Steps + 1);
                    double partialWidth = crv.StepWidth;
                    double pAngle = MathUtil.Rad2Deg(partialAngle);

                    double arcTInnerRad = ExecProfile.MaterialData.MaterialBendInfo.GetBendRadius(Math.Abs(pAngle)) + DataThickness;
                    double arcT = (arcTInnerRad - DataThickness / 2) * Math.Abs(partialAngle);

                    for (int j = 0; j < crv.Steps + 1; j++)
                    {
                        calcWidth2 += partialWidth;
                        calcWidth1 += partialWidth;
                        rightPts.Add(Math.Round(calcWidth2, 3));
                        leftPts.Add(Math.Round(calcWidth1, 3));
                        BendInfo info = new BendInfo() { ID = step.ID, IsCurve = true};
                        listData.Add(info);
                        if (j < crv.Steps)
                        {
                            // Insert an arc between two bend-lines
                            info = new BendInfo() { ID = string.Format("({0}:{1})", step.ID, j), 
                                IsCurve = true, IsArc = true, 
                                ArcLen = arcT, 
                                TargetAngle = MathUtil.Rad2Deg(partialAngle), 
                                Overbend = crv.Overbend 
                            };
                            listData.Add(info);

                            calcWidth2 += arcT;
                            calcWidth1 += arcT;

                            rightPts.Add(Math.Round(calcWidth2, 3));
                            leftPts.Add(Math.Round(calcWidth1, 3));
                        }
                    }
                }

                else
                {
                    // Create Bend-Lines
                    var info = new BendInfo() { ID = step.ID, IsCurve = false };
                    listData.Add(info);

                    // The strip is the step length minus the allowances on both sides,
                    // lastDistance for the bend before and calcWidth for the bend after, so length
                    // 50 with allowances of 4 and 4 gives 42; the left edge also adds Conicity.
                    calcWidth2 = calcWidth2 + step.Length - calcWidth - lastDistance;
                    calcWidth1 = calcWidth1 + step.Length + step.Conicity - calcWidth - lastDistance;

                    rightPts.Add(Math.Round(calcWidth2, 3));
                    leftPts.Add(Math.Round(calcWidth1, 3));
                    lastDistance = calcWidth;
                    calcWidth = 0;
                }

                // A bend zone follows every piece, but its interval is recorded only when a next
                // step exists.
                calcWidth2 += curveOffset;
                calcWidth1 += curveOffset;
               
                if (i < ExecProfile.Sequence.Count - 1)
                {
                    var info = new BendInfo() { ID =  string.Format("({0},{1})", step.ID, ExecProfile.Sequence[i+1].ID), 
                        IsArc = true, 
                        TargetAngle = isUpsideDown ? - ExecProfile.Sequence[i + 1].Angle : ExecProfile.Sequence[i + 1].Angle, 
                        ArcLen = curveOffset };
                    info.Overbend = ExecProfile.MaterialData.GetOverbend(info.TargetAngle);
                    listData.Add(info);

                    rightPts.Add(Math.Round(calcWidth2, 3));
                    leftPts.Add(Math.Round(calcWidth1, 3));
                }

            }

            // With BowIndex 0 both edges are mirrored and re-sorted, so [0, 42, 46.7, 90] becomes
            // [0, 43.3, 48, 90], and listData is reversed to keep each BendInfo on its interval.
            if (ExecProfile.BendSetup.BowIndex == 0)
            {
                // reverse blend bow direction
                double maxLenR = rightPts.Last<double>();
                rightPts = rightPts.Select(v => maxLenR - v).ToList();
                rightPts.Reverse();
                double maxLenL = leftPts.Last<double>();
                leftPts = leftPts.Select(v => maxLenL - v).ToList(); ;
                leftPts.Reverse();     
                
                listData.Reverse();

            }


            // Create mesh sheet
            for (int j = 0; j < (rightPts.Count - 1); j++)
            {
                // Pieces alternate between flat strip and bend zone, starting with a flat one;
                // even intervals are quads between the two edges, extruded by the thickness.
                if (j % 2 == 0)
                {
                    Region outline = devDept.Eyeshot.Entities.Region.CreatePolygon(new Point3D[] { 
                        new Point3D(rightPts[j], 0 + offsetY, 0), 
                        new Point3D(rightPts[j+1], 0 + offsetY, 0), 
                        new Point3D(leftPts[j + 1], _len + offsetY, 0), 
                        new Point3D(leftPts[j], _len + offsetY, 0) });

                    iMesh = outline.ExtrudeAsBrep(_thickness, 0, 0);
                    iMesh.Color = System.Drawing.Color.LightGray;
                }
                else
                {
                    // A bend zone takes its outline from edges 1 and 5 of the preceding flat
                    // strip's Brep rather than from the point lists, so it depends on that Brep
                    // and its edge order; it is extruded by the zone's arc length.
                    Line upper = (iMesh.Edges[1].Curve as Line) as Line;
                    Line lower = (iMesh.Edges[5].Curve as Line) as Line;
                    
                    Region outline = Region.CreatePolygon(new Point3D[] {
                    upper.StartPoint,
                    upper.EndPoint,
                    lower.EndPoint,
                    lower.StartPoint});

                    iMesh = outline.ExtrudeAsBrep(listData[j].ArcLen, 0, 0);
                    iMesh.Color = System.Drawing.Color.LightCoral;
                }


                // Order is the position after any reversal.
                listData[j].Order = j;
                iMesh.EntityData = listData[j];

                iMesh.ColorMethod = colorMethodType.byLayer;
                iMesh.LineWeight = 0.01f;
                iMesh.LineWeightMethod = colorMethodType.byLayer;

                // A non-negative ColorSide paints face colorIdxBarUp red and face colorIdxBarDown
                // light gray.
                if (ExecProfile.ColorSide >= 0)
                {
                    iMesh.Faces[colorIdxBarUp].Color = System.Drawing.Color.Red;
                    iMesh.Faces[colorIdxBarDown].Color = System.Drawing.Color.LightGray;
                }
                ProfileSections.Add(iMesh as Entity);
            }

        }

    }
}
