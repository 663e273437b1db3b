/*
 * An Eyeshot arc in the XY plane through three points, used as a curved bend with an ID, one bend
 * order and a conicity value. The static factories place the middle point off the chord's
 * midpoint, on the side chosen by flip. The constructor caches the rounded chord width and height,
 * and helper methods turn the curve into BendLine objects for its tangents and chord.
 */
using Seltevik.App;
using devDept.Serialization;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Security.Cryptography;
using System.Xml.Linq;

namespace Seltevik.App.Drafting
{
    /// <summary>
    /// Bendingcurve. Left and right
    /// </summary>
    public class BendCurve : Arc, ICurve, IBendEntity
    {
        public string ID { get; set; }

        public Point3D P1 { get; private set; }

        public Point3D P2 { get; private set; }

        public Point3D P3 { get; private set; }
        /// <summary>
        /// The defining points and flip are set only at construction, so Translate and Rotate move
        /// the arc but leave these values and the cached width and height unchanged.
        /// </summary>
        public bool Flip { get; private set; }

        public double CurveWidth { get; private set; }
        public double CurveHeight { get; private set; }

        public int BendOrder1 { get; set; }

        /// <summary>
        /// Angle to overide outer profile
        /// </summary>
        public double Conicity { get; set; }

        public bool BendOrderValid => (BendOrder1 != 0);

        public BendCurve(Point3D p1, Point3D p2, Point3D p3, bool flip) : base(Plane.XY, p1, p2, p3, flip)
        {
            P1 = p1;
            P2 = p2;
            P3 = p3;
            Flip = flip;
            Conicity = 0;
            // Rounded to three decimals: width is the chord between the arc's end points, and
            // height is the distance of P2 from the P1–P3 segment.
            CurveWidth = Math.Round(GetWidth(),3);
            CurveHeight = Math.Round(GetHeight(),3);
        }

        public static BendCurve CreateBendCurve(Point3D baseP1, Point3D baseP2, Point3D p1, Point3D p3, double distance, bool flip)
        {
            var line = new Line(baseP1, baseP2);
            // Left-hand normal of the base line scaled to distance: for base (0,0)-(10,0) and
            // distance 2 the bend point is (5,2) with flip and (5,-2) without.
            var perpVect = new Vector2D(-line.Direction.Y, line.Direction.X);
            perpVect.Normalize();
            perpVect *= distance;
            Point2D bend;
            if (flip)
                bend = line.MidPoint + perpVect;
            else
                bend = line.MidPoint - perpVect;
            var arc3 = new BendCurve(p1, new Point3D(bend.X, bend.Y, 0), p3, flip);
            // Reversing swaps the arc's start and end but not P1 and P3.
            if(flip)
                arc3.Reverse();

            return arc3;
        }

        public static BendCurve CreateBendCurve(Point3D p1, Point3D p3, double distance, bool flip)
        {
            // The end points themselves serve as the base line.
            return CreateBendCurve(p1, p3, p1, p3, distance, flip);
        }

        public override object Clone()
        {
            var bc = new BendCurve(P1, P2, P3, Flip);
            bc.P1 = P1;
            bc.P2 = P2;
            bc.P3 = P3;
            bc.Flip = Flip;
            bc.Conicity = Conicity;
            bc.ID = ID;

            return bc;
        }

        public override void Translate(double dx, double dy, double dz = 0)
        {
            base.Translate(dx, dy, dz);
        }

        public override void Rotate(double angleInRadians, Vector3D axis, Point3D center)
        {
            base.Rotate(angleInRadians, axis, center);
        }

        public BendLine GetStartLine()
        {
            
            // Tangent stub of ten times StartTangent beginning at StartPoint and tagged with this
            // curve's ID; GetEndLine mirrors it so that it ends at EndPoint.
            var line = new BendLine(StartPoint, StartPoint + StartTangent * 10);
            line.ID = ID;
            return line;
        }

        public BendLine GetEndLine()
        {
            var line = new BendLine(EndPoint - EndTangent * 10,  EndPoint);
            line.ID = ID;
            return line;
        }

        public BendLine GetBaseLine()
        {
            return new BendLine(StartPoint, EndPoint);
        }

        /// <summary>
        /// Calculates distance of middle Point to base Point
        /// </summary>
        /// <returns></returns>
        public double Distance()
        {
            Segment2D segment = new Segment2D(P1, P3);
            return P2.DistanceTo(segment);
        }

        public double GetHeight()
        {
            return Distance();
        }

        public double GetWidth()
        {
            return new BendLine(StartPoint, EndPoint).Length();
        }
    }
}
