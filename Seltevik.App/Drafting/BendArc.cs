/*
 * An Eyeshot arc that also carries a bend ID, a sign and up to two bend-order numbers, and
 * classifies itself as a bend or a press from its sweep angle. Clone copies every added property,
 * while FLip builds a bare arc with the angles swapped.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;

namespace Seltevik.App.Drafting
{
    public class BendArc : Arc, ICurve, IBendEntity
    {
        public string ID { get; set; }
        public int BendOrder1 { get; set; }
        public int BendOrder2 { get; set; }

        /// <summary>
        /// An absolute sweep above 150.1 degrees counts as a press, so 160 is a press and 150 is a
        /// bend; IsBend is the exact complement.
        /// </summary>
        public bool IsPress => Math.Abs(AngleInDegrees) > (180-29.9);

        public bool IsBend => Math.Abs(AngleInDegrees) <= (180 - 29.9);

        public bool IsPositiv { get; set; }

        public double SignedAngleInRadians => AngleInRadians * (IsPositiv ? 1 : -1);
        public double SignedAngleInDegrees => AngleInDegrees * (IsPositiv ? 1 : -1);

        /// <summary>
        /// A bend needs only BendOrder1, a press needs both orders; zero means unassigned.
        /// </summary>
        public bool BendOrderValid => IsBend ? (BendOrder1 != 0): (BendOrder1 != 0 && BendOrder2 != 0);

        /// <summary>
        /// Set only by the constructor from its arguments, and reused by FLip and Clone.
        /// </summary>
        public double StartAngle { get; private set; }
        public double EndAngle { get; private set; }


        public BendArc(Point3D center, double radius, double startAngleInRadians, double endAngleInRadians) : base(center, radius, startAngleInRadians, endAngleInRadians)
        {
            StartAngle = startAngleInRadians;
            EndAngle = endAngleInRadians;
            BendOrder1 = 0;
            BendOrder2 = 0;
            FlapSize = -1;
        }

        public double FlapSize { get; set; }

        public BendArc FLip()
        {
            var flipArc = new BendArc(Center, Radius, EndAngle, StartAngle);
            return flipArc;
        }

        public override object Clone()
        {
            var bendingArc2 = new BendArc(Center, Radius, StartAngle, EndAngle);
            bendingArc2.IsPositiv = IsPositiv;
            bendingArc2.ID = ID;
            bendingArc2.BendOrder1 = BendOrder1;
            bendingArc2.BendOrder2 = BendOrder2;
            bendingArc2.FlapSize = FlapSize;
            return bendingArc2;
        }

        public override string ToString()
        {
            return string.Format("Acr {0}: {1:0.00}",ID, AngleInDegrees);
        }

    }
}
