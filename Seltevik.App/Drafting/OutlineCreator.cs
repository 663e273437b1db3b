/*
 * Builds the contour geometry of a profile: each step becomes a line or curve drawn on both faces
 * of the sheet, and bends become arcs between them. Face 0 holds the drawn path, and face 1 is the
 * same path shifted one Thickness to its left. HandleSequenceStep passes the previous step's state
 * through lastAngle, lastLine and p, so steps must be handled in sequence order.
 * CreateFittingProfile and CreateFittingProfile2 then build OutlineList2 from the finished faces:
 * copies of one face pushed outward and joined by arcs from GetArc. In drafting mode the thickness
 * is 0 and every bend radius is 1.5.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Seltevik.App.Core;
using Seltevik.Core.Util;
using Seltevik.Core.Data;
using Newtonsoft.Json.Linq;
using Serilog;
using System.Media;
using System.Windows.Media;
using Microsoft.VisualBasic;
using Seltevik.Localization;
using System.Data.Common;





namespace Seltevik.App.Drafting
{
    public partial class OutlineCreator: DraftingFunction
    {

        /// <summary>
        /// Is -1 for an empty drafting list.
        /// </summary>
        private int LastIdx { get { return Model.DraftingList.Count - 1; } }

        private bool IsSingle { get { return Model.DraftingList.Count == 1; } }

        /// <summary>
        /// Index 0 and 1 are the two faces. Entities are added to both lists in step, so the same
        /// index refers to the same step on each face.
        /// </summary>
        public List<devDept.Eyeshot.Entities.Entity>[] OutlineList { get; private set; }

        /// <summary>
        /// Filled only by the fitting-profile methods: index 0 is the copy offset by the gap, index
        /// 1 the copy offset by gap plus thickness.
        /// </summary>
        public List<devDept.Eyeshot.Entities.Entity>[] OutlineList2 { get; private set; }

        private double[] radius = new double[2]; // the bending radius of the inner ,the bending radius of the outer

        /// <summary>
        /// Current end point of each face. AddArcs and AddBar set both, but AddLines and AddCurves
        /// start from p[0] only.
        /// </summary>
        private devDept.Geometry.Point3D[] p = new devDept.Geometry.Point3D[2];

        // the begin position offset and end co-ordinate offset
        private double offsetBegin = 0;

        private double offsetEnd = 0;


        /// <summary>
        /// Zero in drafting mode, so both faces lie on the same path.
        /// </summary>
        private double Thickness
        {
            get 
            {
                if (isDrafting) return 0;
                else return Material.Thickness; 
            }
        }

        /// <summary>
        /// Heading of the last segment in radians, measured in the XY plane.
        /// </summary>
        private double lastAngle = 0;

        /// <summary>
        /// Last straight piece of each face. Bends start from its end point and direction, and
        /// curves leave a short tangent piece here.
        /// </summary>
        private BendLine[] lastLine = new BendLine[2];

        private bool isDrafting = false;

        /// <summary>
        /// The four lists start empty and are filled only by the builder methods.
        /// </summary>
        public OutlineCreator(bool isDrafting = false):base()
        {
            OutlineList = new List<devDept.Eyeshot.Entities.Entity>[2]; // 0,1 单板轮廓

            //outline
            OutlineList[0] = new List<devDept.Eyeshot.Entities.Entity>();
            OutlineList[1] = new List<devDept.Eyeshot.Entities.Entity>();
            //offset outline
            OutlineList2 = new List<devDept.Eyeshot.Entities.Entity>[2];
            OutlineList2[0] = new List<devDept.Eyeshot.Entities.Entity>();
            OutlineList2[1] = new List<devDept.Eyeshot.Entities.Entity>();

            this.isDrafting = isDrafting;
        }

        /// <summary>
        /// A non-first step first adds the bend joining it to the previous segment: an arc when
        /// enabled, a straight bar when disabled. An enabled step then turns the heading by its
        /// angle. For example, heading 0 with a 90° step gives an arc and then a line at 90°. A
        /// disabled step keeps the heading. The new heading is read back from lastLine afterwards.
        /// </summary>
        private void HandleSequenceStep(SequenceStep step,bool isLast)
        {

            double angleInDegree = step.Angle;

            var arcType = step.GetArcType();

            double angleInRadians = MathUtil.Deg2Rad(angleInDegree);

            if (!step.IsFirst)
            {
                if (step.Enabled) AddArcs(step.AngleID, angleInRadians, step.GetArcType());

                else AddBar(step.AngleID, angleInRadians, step.GetArcType());
            }
            
            if(step.Enabled)
                angleInRadians = MathUtil.Deg2Rad(MathUtil.ModAngle(MathUtil.Rad2Deg(lastAngle) + angleInDegree));

            else 
                angleInRadians = lastAngle;

            if (step.IsCurve)
            {
                var curve = step as SequenceCurve;
                double baseAngle = 0;

                // The curve leaves at the heading ±(90° minus half its angle). For example, a 120°
                // curve gives 30°, so an unflipped curve starts 60° left of the heading. A first
                // curve uses its stored base angle instead.
                double inputAngle = ( Math.PI - curve.GetAngle(true)) / 2.0;

                if (curve.Flip) baseAngle = angleInRadians -Math.PI / 2.0 + inputAngle;

                else baseAngle = angleInRadians +Math.PI / 2.0 - inputAngle;

                if (curve.IsFirst) baseAngle = MathUtil.Deg2Rad(curve.CurveBaseAngle);

                AddCurves(curve.ID, curve.CurveWidth, curve.CurveHeight, baseAngle, curve.Flip, curve.Conicity);

            }
            else
            {
                AddLines(step.ID, step.Length - offsetBegin - offsetEnd, angleInRadians, step.Conicity);
            }

            lastAngle = lastLine[0].Direction.AngleInXY;


        }

        /// <summary>
        /// For each face, the arc centre lies one radius from the last line's end, on the left of
        /// its direction for positive bends and on the right for negative ones. The arc sweeps from
        /// the old heading to the new one, each offset by ∓90°, and its end point becomes the
        /// face's new start point.
        /// </summary>
        private void AddArcs(string id, double anlgeInRadians, ArcType arcType)
        {
            double lastAngleInRadians = lastAngle;
            double angleInRadians = lastAngleInRadians + anlgeInRadians;

            double[] radiusList = ReadBendRadius(MathUtil.Rad2Deg(anlgeInRadians), arcType);

            for (int i = 0; i < 2; i++)
            {
                devDept.Geometry.Vector3D converseVector = new devDept.Geometry.Vector3D(lastLine[i].Direction.Y, lastLine[i].Direction.X);

                if (anlgeInRadians > 0) converseVector = new devDept.Geometry.Vector3D(-lastLine[i].Direction.Y, lastLine[i].Direction.X, 0);

                else converseVector = new devDept.Geometry.Vector3D(lastLine[i].Direction.Y, -lastLine[i].Direction.X, 0);

                converseVector.Normalize();

                converseVector = converseVector * radiusList[i]; //调制向量长度

                devDept.Geometry.Point3D p2 =lastLine[i].EndPoint + converseVector;

                BendArc arc = null;

                if (anlgeInRadians > 0)
                {
                    arc = new BendArc(p2, radiusList[i], lastAngleInRadians - (Math.PI / 2), angleInRadians - (Math.PI / 2));
                    arc.ID = id;
                    arc.IsPositiv = true;
                    OutlineList[i].Add(arc);
                }
                else
                {
                    arc = new BendArc(p2, radiusList[i], (Math.PI / 2) + lastAngleInRadians, (Math.PI / 2) + angleInRadians);
                    arc.ID = id;
                    arc.IsPositiv = false;
                    OutlineList[i].Add(arc);
                }

                p[i] = arc.EndPoint;
            }
        }

        /// <summary>
        /// A disabled bend becomes a straight bar along the previous heading. Its length is the arc
        /// length at the mean of the two radii. For example, 90° with radii 1 and 2 gives 1.5 ×
        /// 1.571 ≈ 2.36.
        /// </summary>
        private void AddBar(string id, double anlgeInRadians, ArcType arcType)
        {
            double[] radiusList = ReadBendRadius(MathUtil.Rad2Deg(anlgeInRadians), arcType);
            double medianRadius = (radiusList[0] + radiusList[1]) / 2;
            double dis = Math.Abs(anlgeInRadians) * medianRadius;

            BendLine barline1 = new BendLine(0, 0, dis, 0);
            barline1.Rotate(lastAngle, devDept.Geometry.Vector3D.AxisZ, new devDept.Geometry.Point3D(0, 0));
            barline1.Translate(lastLine[0].EndPoint.X, lastLine[0].EndPoint.Y, 0);
            barline1.ID = id;

            BendLine barline2 = getParalellLine(barline1);

            OutlineList[1].Add(barline2);
            OutlineList[0].Add(barline1);

            p[0] = barline1.EndPoint;
            p[1] = barline2.EndPoint;
        }

        
        /// <summary>
        /// The line is laid along the heading from p[0], and the second face is its copy shifted
        /// left by Thickness. Storing both in lastLine gives the next bend its start.
        /// </summary>
        private void AddLines(string id, double length, double angleInRadians,double conicity)
        {
            BendLine line1 = new BendLine(0, 0, length, 0);
            line1.ID = id;

            line1.Rotate(angleInRadians, devDept.Geometry.Vector3D.AxisZ, new devDept.Geometry.Point3D(0, 0));

            line1.Translate(p[0].X, p[0].Y, 0);
      
            line1.Conicity = conicity;

            BendLine line2 = getParalellLine(line1);

            line2.Conicity = conicity;

            OutlineList[1].Add(line2);

            OutlineList[0].Add(line1);

            lastLine[0] = line1;
            lastLine[1] = line2;
        }

        /// <summary>
        /// The first face's curve runs through (0,0), the apex and (width,0), with the apex below
        /// the base unless flipped. The second face pushes both ends along their normals by
        /// Thickness and raises the apex by Thickness. Both curves are rotated to the base angle,
        /// then moved to p[0].
        /// </summary>
        private void AddCurves(string id, double width, double height, double angleInRadians, bool flip, double conicity)
        {
            // height should be signed 
            double curveHeight = flip ? height : -height;

            BendCurve curve = new BendCurve(new devDept.Geometry.Point3D(0, 0), new devDept.Geometry.Point3D(width / 2, curveHeight), new devDept.Geometry.Point3D(width, 0),flip);

            curve.ID = id;

            if (flip) curve.Reverse();

            devDept.Geometry.Vector3D converseVector = new devDept.Geometry.Vector3D(-curve.StartTangent.Y, curve.StartTangent.X);
            converseVector.Normalize();
            converseVector *= Thickness;

            devDept.Geometry.Vector3D converseVector2 = new devDept.Geometry.Vector3D(curve.EndTangent.Y, -curve.EndTangent.X);
            converseVector2.Normalize();
            converseVector2 *= Thickness;

            BendCurve curve1 = new BendCurve(new devDept.Geometry.Point3D(0, 0) + converseVector, new devDept.Geometry.Point3D(width / 2, curveHeight + Thickness), new devDept.Geometry.Point3D(width, 0) - converseVector2,flip);
            curve1.ID = id;

            if (flip) curve1.Reverse();

            double entityAngle = angleInRadians;

            var t = new devDept.Geometry.Transformation();
            t.Translation(p[0].X, p[0].Y, 0);
            t.Rotation(entityAngle, devDept.Geometry.Vector3D.AxisZ, new devDept.Geometry.Point3D(0, 0));


            curve.Rotate(entityAngle, devDept.Geometry.Vector3D.AxisZ, new devDept.Geometry.Point3D(0, 0));
            curve.Translate(p[0].X, p[0].Y, 0);
            curve.Conicity = conicity;

            OutlineList[0].Add(curve);

            t = new devDept.Geometry.Transformation();
            t.Translation(p[0].X, p[0].Y, 0);
            t.Rotation(entityAngle, devDept.Geometry.Vector3D.AxisZ, new devDept.Geometry.Point3D(0, 0));


            curve1.Rotate(entityAngle, devDept.Geometry.Vector3D.AxisZ, new devDept.Geometry.Point3D(0, 0));
            curve1.Translate(p[0].X, p[0].Y, 0);
            curve1.Conicity = conicity;

            OutlineList[1].Add(curve1);

            // Ten-unit tangent pieces ending at the curve ends stand in as the last lines. The
            // next bend and heading then continue from the curve's end direction.
            lastLine[0] = new BendLine(curve.EndPoint - curve.EndTangent * 10, curve.EndPoint);
            lastLine[1] = new BendLine(curve1.EndPoint - curve1.EndTangent * 10, curve1.EndPoint);

        }

        /// <summary>
        /// Only the standard face is copied. The other face serves only to find which way is
        /// outward, by the vector between the two start points. Arcs are collected in order, and a
        /// null is recorded between two adjacent lines, the bar case. Curves are neither copied nor
        /// collected here.
        /// </summary>
        public void CreateFittingProfile(double dist, int side)
        {
            int idx = side; // 标准侧轮廓
            int idx1 = side != 0 ? 0 : 1; // 拟合侧轮廓


            List<BendLine> list1 = new List<BendLine>();
            List<BendLine> list2 = new List<BendLine>();
            List<BendArc> arcs = new List<BendArc>();

            for (int i = 0; i < OutlineList[idx].Count; i++)
            {
                if (OutlineList[idx][i] is BendLine)
                {
                    // a disabled bend stands as a bar line: the lines on each side of it meet it with no arc
                    if (i > 0 && OutlineList[idx][i - 1] is BendLine) arcs.Add(null);

                    BendLine l1 = OutlineList[idx][i].Clone() as BendLine;
                    // This cast relies on both faces holding the same entity type at each index,
                    // as the builders above add them in step.
                    BendLine l2 = OutlineList[idx1][i] as BendLine;

                    devDept.Geometry.Vector3D v = new devDept.Geometry.Vector3D(l1.StartPoint,l2.StartPoint);
                    v.Normalize();

                    // The vector points from the standard face toward the other one, so negative
                    // factors push away from it. For example, gap 0.5 and thickness 1 give shifts
                    // of 0.5 and 1.5.
                    devDept.Geometry.Vector3D v1 = v * -dist;
                    devDept.Geometry.Vector3D v2 = v * -(Thickness + dist);

                    l1.Translate(v1);

                    list1.Add(l1);

                    l1 = OutlineList[idx][i].Clone() as BendLine;

                    l1.Translate(v2);

                    list2.Add(l1);
                }
                else if (OutlineList[idx][i] is not BendCurve) arcs.Add(OutlineList[idx][i] as BendArc);
            }

            // Each pair of neighbouring lines is joined by the arc built for bend i, and the lines
            // are trimmed to its ends. The first line is added only at i == 0, so every line is
            // listed once. A null arc joins the lines directly.
            for (int i = 0; i < list1.Count - 1;i++)
            {
                BendLine currentLine = list1[i];
                BendLine nextLine = list1[i + 1];

                if (arcs[i] == null)
                {
                    if (i == 0) { OutlineList2[0].Add(currentLine); OutlineList2[1].Add(list2[i]); }
                    OutlineList2[0].Add(nextLine);
                    OutlineList2[1].Add(list2[i + 1]);
                    continue;
                }

                BendArc arc = GetArc(currentLine, nextLine, side,false, arcs[i], dist);
                currentLine.EndPoint = arc.StartPoint;
                nextLine.StartPoint = arc.EndPoint;

                if (i == 0) OutlineList2[0].Add(currentLine);
                OutlineList2[0].Add(arc);
                OutlineList2[0].Add(nextLine);

                    currentLine = list2[i];
                    nextLine = list2[i + 1];

                    arc = GetArc(currentLine, nextLine, side,true, arcs[i], dist);
                    currentLine.EndPoint = arc.StartPoint;
                    nextLine.StartPoint = arc.EndPoint;


                    if (i == 0)OutlineList2[1].Add(currentLine);
                    OutlineList2[1].Add(arc);
                    OutlineList2[1].Add(nextLine);
            }
        }

        /// <summary>
        /// Like CreateFittingProfile, but curves are also copied with the same two shifts. Those
        /// copies go straight into OutlineList2 during the first pass, so they come before all
        /// lines and arcs added in the second pass.
        /// </summary>
        public void CreateFittingProfile2(double dist, int side)
        {
            int idx = side; // 标准侧轮廓
            int idx1 = side != 0 ? 0 : 1; // 拟合侧轮廓

            List<BendLine> list1 = new List<BendLine>();
            List<BendLine> list2 = new List<BendLine>();
            List<BendArc> arcs = new List<BendArc>();

            for (int i = 0; i < OutlineList[idx].Count; i++)
            {
                if (OutlineList[idx][i] is BendLine)
                {
                    // a disabled bend stands as a bar line: the lines on each side of it meet it with no arc
                    if (i > 0 && OutlineList[idx][i - 1] is BendLine) arcs.Add(null);

                    BendLine l1 = OutlineList[idx][i].Clone() as BendLine;
                    BendLine l2 = OutlineList[idx1][i] as BendLine;

                    devDept.Geometry.Vector3D v = new devDept.Geometry.Vector3D(l1.StartPoint, l2.StartPoint);
                    v.Normalize();

                    devDept.Geometry.Vector3D v1 = v * -dist;
                    devDept.Geometry.Vector3D v2 = v * -(Thickness + dist);

                    l1.Translate(v1);

                    list1.Add(l1);

                    l1 = OutlineList[idx][i].Clone() as BendLine;

                    l1.Translate(v2);

                    list2.Add(l1);
                }
                else if (OutlineList[idx][i] is BendCurve)
                {
                    BendCurve l1 = OutlineList[idx][i].Clone() as BendCurve;
                    BendCurve l2 = OutlineList[idx1][i] as BendCurve;

                    devDept.Geometry.Vector3D v = new devDept.Geometry.Vector3D(l1.StartPoint, l2.StartPoint);
                    v.Normalize();

                    devDept.Geometry.Vector3D v1 = v * -dist;
                    devDept.Geometry.Vector3D v2 = v * -(Thickness + dist);

                    l1.Translate(v1);
                    OutlineList2[0].Add(l1);

                    l1 = OutlineList[idx][i].Clone() as BendCurve;

                    l1.Translate(v2);
                    OutlineList2[1].Add(l1);
                }
                else arcs.Add(OutlineList[idx][i] as BendArc);
            }

            for (int i = 0; i < list1.Count - 1; i++)
            {
                BendLine currentLine = list1[i];
                BendLine nextLine = list1[i + 1];

                if (arcs[i] == null)
                {
                    if (i == 0) { OutlineList2[0].Add(currentLine); OutlineList2[1].Add(list2[i]); }
                    OutlineList2[0].Add(nextLine);
                    OutlineList2[1].Add(list2[i + 1]);
                    continue;
                }

                BendArc arc = GetArc(currentLine, nextLine, side,false, arcs[i], dist);
                currentLine.EndPoint = arc.StartPoint;
                nextLine.StartPoint = arc.EndPoint;

                if (i == 0) OutlineList2[0].Add(currentLine);
                OutlineList2[0].Add(arc);
                OutlineList2[0].Add(nextLine);

                currentLine = list2[i];
                nextLine = list2[i + 1];

                arc = GetArc(currentLine, nextLine, side,true, arcs[i], dist);
                currentLine.EndPoint = arc.StartPoint;
                nextLine.StartPoint = arc.EndPoint;

                if (i == 0) OutlineList2[1].Add(currentLine);
                OutlineList2[1].Add(arc);
                OutlineList2[1].Add(nextLine);
            }
        }

        #region private

        /// <summary>
        /// In drafting mode both radii are 1.5 and are never swapped. Otherwise index 0 is the
        /// material radius for the bend size and index 1 is that plus Thickness. Positive bends
        /// swap them, so that radius 2 with thickness 1 gives [3, 2] at +90° and [2, 3] at -90°.
        /// </summary>
        private double[] ReadBendRadius(double angleInDegrees, ArcType arcType)
        {
            double[] radiusArr = new double[2] { 0, 0 };

            if (isDrafting) // 绘图
            {
                radiusArr[0] = 1.5;
                radiusArr[1] = 1.5;

                return radiusArr;
            }

            
            else{
                radiusArr[0] = Material.MaterialBendInfo.GetBendRadius(Math.Abs(angleInDegrees));

                radiusArr[1] = radiusArr[0] + Thickness;
            }
            

            if (angleInDegrees > 0)
            {
                double x1 = radiusArr[0];
                double x2 = radiusArr[1];

                radiusArr[0] = x2;
                radiusArr[1] = x1;
            }

            return radiusArr;
        }

        /// <summary>
        /// The copy keeps the ID and is moved by Thickness along the left normal (-y, x). A line
        /// running along +X therefore moves toward +Y.
        /// </summary>
        private BendLine getParalellLine(BendLine l)
        {
            var line2 = (BendLine)l.Clone();

            line2.ID = l.ID;

            devDept.Geometry.Vector3D vect = new devDept.Geometry.Vector3D(-line2.Direction.Y, line2.Direction.X, 0);

            vect.Normalize();

            vect = vect * Thickness;

            line2.Translate(vect);

            return line2;

        }

        /// <summary>
        /// Returns null at either end of the list or when the neighbour is not a BendArc.
        /// </summary>
        private BendArc NextArc(int idx)
        {
            if (idx + 1 < Model.DraftingList.Count)
                return Model.DraftingList[idx + 1] as BendArc;
            return null;
        }

        private BendArc PrevArc(int idx)
        {
            if (idx - 1 >= 0)
                return Model.DraftingList[idx - 1] as BendArc;
            return null;
        }
        /// <summary>
        /// Inner dimensioning measures from the smaller radius, any other reference from the larger
        /// one.
        /// </summary>
        private double GetLineOffset(double angleInDegree, ArcType arcType)
        {
            double[] radius = ReadBendRadius(angleInDegree, arcType);

            if (Profile.DimReference == Seltevik.Core.Data.DimReference.Inner)
                return ProfileHelper.GetLineOffset(MathUtil.Deg2Rad(angleInDegree), Math.Min(radius[0], radius[1]), false);

            else
                return ProfileHelper.GetLineOffset(MathUtil.Deg2Rad(angleInDegree), Math.Max(radius[0], radius[1]), false);
        }

        /// <summary>
        /// Returns null for an empty list. Otherwise the last entity is read as a curve.
        /// </summary>
        private devDept.Geometry.Point3D GetEndPoint(List<devDept.Eyeshot.Entities.Entity> list)
        {
            if (list.Count == 0) return null;
            return (list[list.Count - 1] as devDept.Eyeshot.Entities.ICurve).EndPoint;
        }

        private BendLine GetLastOutline(int idx = 0)
        {
            if (OutlineList[idx].Count == 0)
                return null;

            return DraftingShape.GetLineAt(OutlineList[idx], OutlineList[idx].Count - 1, false);
        }

        /// <summary>
        /// Three from the end is the line before the last bend, since a line, an arc and a line sit
        /// at the end. It is null with fewer than three entities.
        /// </summary>
        private BendLine GetPrevOutline(int idx = 0)
        {
            if (OutlineList[idx].Count < 3)
                return null;

            return DraftingShape.GetLineAt(OutlineList[idx], OutlineList[idx].Count - 3, false);
        }

        #endregion
    }
}
