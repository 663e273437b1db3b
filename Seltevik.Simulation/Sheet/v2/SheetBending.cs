/*
 * Bend section of the sheet, given a target angle at construction. It starts as the same two
 * parallel lines as a straight section. Bend replaces them with two concentric arcs whose radius
 * comes from ProfileHelper.ArcRadius and whose centre is anchored to the first curve. It records
 * the angle, radius and centre that Sheet.Bend uses to reorient earlier sections. IsBendPos
 * reports whether the section currently straddles x = 0 on the y = 0 line.
 */
using Seltevik.Core.Data;
using Seltevik.Core.Util;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Drawing;

namespace Seltevik.Simulation.Sheet.v2
{

    public class SheetBending : SheetSection
    {
        public double AngleInDegree { get; private set; }
        public double AngleInRad { get => AngleInDegree.Deg2Rad(); }

        /// <summary>
        /// IsBent requires an exact match between the reached angle and the target angle.
        /// IsPartBent is true for any non-zero angle reached.
        /// </summary>
        public bool IsBent { get => AngleInDegree == CurrentAngleInDegree; }
        public bool IsPartBent { get => Math.Abs(CurrentAngleInDegree) > 0; }
        public double Radius { get; private set; }

        public Point3D Center { get; private set; }

        public double CurrentAngleInDegree { get; private set; } = 0;

        public SheetBending(double length, double angleInDegree, double thickness) : base(length, thickness)
        {
            AngleInDegree = angleInDegree;
            Color1 = Color.Red;
        }

        protected override void CreateSection()
        {
            base.CreateSection();
            Entities.ForEach(e => e.Color = Color1);
        }

        /// <summary>
        /// True when some curve touches y = 0 at either end and its endpoints lie strictly on
        /// opposite sides of x = 0. Example: (-3,0) to (2,0) counts, but (0,0) to (5,0) does not.
        /// </summary>
        public override bool IsBendPos()
        {
            bool result = false;
            Entities.ForEach(e =>
            {
                if (e is ICurve curve)
                {
                    if (curve.StartPoint.Y == 0 || curve.EndPoint.Y == 0)
                    {
                        if (curve.StartPoint.X > 0 && curve.EndPoint.X < 0 || (curve.StartPoint.X < 0 && curve.EndPoint.X > 0))
                            result = true;
                    }
                }
            });
            return result;
        }

        public void Bend(double angleInDegree)
        {
            // The radius is derived from the section's length and the requested angle. The outer
            // arc is always this radius plus Thickness.
            double r = ProfileHelper.ArcRadius(Length, angleInDegree, true);
            ICurve ent1 = Entities[0] as ICurve;
            ICurve ent2 = Entities[1] as ICurve;
            var cp1 = ent1.EndPoint as Point3D;
            Point3D pcenter = Center;
            // For a negative angle, the centre sits r + Thickness above the anchor, so the outer
            // arc's lowest point touches it. The arcs run from 3π/2 + angle to 3π/2. For -90° that
            // is π to 3π/2.
            if (angleInDegree < 0)
            {
                Center = new Point3D(ent1.EndPoint.X, ent1.EndPoint.Y + r + Thickness);
                var curv1 = new Arc(Center, r, 3 * Math.PI / 2 + angleInDegree.Deg2Rad(), 3 * Math.PI / 2);
                var curv2 = new Arc(Center, r + Thickness, 3 * Math.PI / 2 + angleInDegree.Deg2Rad(), 3 * Math.PI / 2);
                Entities.Clear();
                // The outer arc is stored first and the inner arc second.
                Entities.Add(curv2);
                Entities.Add(curv1);
            }
            else
            {
                // For a positive angle, the centre sits r below the anchor, so the inner arc's top
                // point touches it. If the section is already an arc, its start point becomes the
                // anchor instead.
                Center = new Point3D(ent1.EndPoint.X, ent1.EndPoint.Y + -r);

                if (ent1 is Arc)
                {
                    Center = new Point3D(ent1.StartPoint.X, ent1.StartPoint.Y + -r);
                    cp1 = ent1.StartPoint as Point3D;
                }

                // The expression 2π/2 - 2π/4 equals π/2, the top of the circle. For example, 90°
                // spans π/2 to π.
                var curv1 = new Arc(Center, r, 2 * Math.PI / 2 - 2 * Math.PI / 4, 2 * Math.PI / 2 - 2 * Math.PI / 4 + angleInDegree.Deg2Rad());
                var curv2 = new Arc(Center, r + Thickness, 2 * Math.PI / 2 - 2 * Math.PI / 4 + angleInDegree.Deg2Rad(), 2 * Math.PI / 2 - 2 * Math.PI / 4);
                Entities.Clear();
                Entities.Add(curv1);
                Entities.Add(curv2);
            }

            CurrentAngleInDegree = angleInDegree;
            Radius = r;

            // New arcs are recoloured with Color1, because the freshly created entities do not
            // carry the section colour.
            Entities.ForEach(e => e.Color = Color1);
        }

    }
}
