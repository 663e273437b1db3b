/*
 * Computes the machine geometry for a given opening angle from a fresh CAD_Data. It copies the
 * fixed points, builds circles around the pivots, and normalises the movement directions. It
 * solves the toggle point H3 with two circle intersections, then rotates the upper clamp position
 * and the upper direction vectors by the opening angle. The home centres of both bending beams are
 * then placed relative to their clamp positions. Only the upper parts depend on the angle; the
 * lower values and H3 come out the same for every angle.
 */
using System.Linq;
using Seltevik.Config.MechDesign;
using Seltevik.Core.Util;

namespace Seltevik.Config
{
    /// <summary>
    /// Geometrie der Maschine (CAD_Data) bei einer Öffnungsstellung des Oberteils, das sich um F3 dreht
    /// </summary>
    public class MechDesignData
    {
        public PointD H1;
        /// <summary>
        /// Anlenkpunkt des Spannhebels an F3 (Schließstellung)
        /// </summary>
        public PointD H3;
        public PointD H4;
        public PointD F1;
        public PointD F3;

        public double l2;
        public double l4;

        /// <summary>
        /// The radii come from CAD_Data: l1 around F1, l3 around F2 and l5 around F3.
        /// </summary>
        public Circle CircleF1;
        public Circle CircleF2;
        public Circle CircleF3;

        public double Radius_Clampingbeam;
        /// <summary>
        /// This default of 1.5 is not changed by GetDesignData.
        /// </summary>
        public double Radius_UpperBendingbeam = 1.5;
        public double Radius_LowerBendingbeam = 1.5;
        /// <summary>
        /// GetDesignData never sets this field, so it stays at 0.
        /// </summary>
        public double clampOffsetX = 0;

        public PointD UpperClampPosition;
        public PointD LowerClampPosition;

        /// <summary>
        /// Mittelpunkt des Biegewangenradius in Achs-Nullstellung (am Spannbalken anliegend)
        /// </summary>
        public PointD UpperBendingbeam_Home;
        public PointD LowerBendingbeam_Home;

        /// <summary>
        /// Bewegungsrichtungen von Keil und Biegewange (Einheitsvektoren)
        /// </summary>
        public Vector2D MoveDir_UpperWedge;
        public Vector2D MoveDir_UpperBendingbeam;
        public Vector2D MoveDir_LowerWedge;
        public Vector2D MoveDir_LowerBendingbeam;

        /// <summary>
        /// Verfahrwege des Tisches, erst Table1, dann Table2
        /// </summary>
        public Vector2D MoveDir_Table1;
        /// <summary>
        /// Unlike the wedge and beam directions, the two table vectors are not normalised, so their
        /// length is kept.
        /// </summary>
        public Vector2D MoveDir_Table2;

        public static MechDesignData GetDesignData()
        {
            // An angle of 0 gives the geometry with no rotation.
            return GetDesignData(0);
        }

        /// <param name="openingAngle">Drehung des Oberteils um F3 in rad</param>
        public static MechDesignData GetDesignData(double openingAngle)
        {
            // Every call builds a new CAD_Data and a new result object, so results do not share
            // state.
            var cad = new CAD_Data();
            var d = new MechDesignData
            {
                H1 = cad.H1,
                H4 = cad.H4,
                F1 = cad.F1,
                F3 = cad.F3,
                l2 = cad.l2,
                l4 = cad.l4,
                CircleF1 = new Circle(cad.F1, cad.l1),
                CircleF2 = new Circle(cad.F2, cad.l3),
                CircleF3 = new Circle(cad.F3, cad.l5),
                Radius_Clampingbeam = cad.Radius_Clampingbeam,
                LowerClampPosition = cad.LowerClampPosition,
                MoveDir_LowerWedge = VectorUtil.Normalize(new Vector2D(cad.MoveDir_LowerWedge_P1, cad.MoveDir_LowerWedge_P2)),
                MoveDir_LowerBendingbeam = VectorUtil.Normalize(new Vector2D(cad.MoveDir_LowerBend_P1, cad.MoveDir_LowerBend_P2)),
                MoveDir_Table1 = new Vector2D(cad.MoveDir_Table1_P1, cad.MoveDir_Table1_P2),
                MoveDir_Table2 = new Vector2D(cad.MoveDir_Table2_P1, cad.MoveDir_Table2_P2)
            };

            // Kniehebel in Schließstellung: H2 unter F1, H3 waagrecht rechts von H2
            PointD h2 = d.CircleF2.IntersectWith(new Circle(cad.H1, cad.l2)).OrderBy(p => p.Y).First();
            // The crossing with the larger X is taken for H3, and h2 was taken as the crossing
            // with the smaller Y. If either intersection yields no points, First or Last throws.
            d.H3 = d.CircleF3.IntersectWith(new Circle(h2, cad.l4)).OrderBy(p => p.X).Last();

            var clamp = new LineSegment(cad.F3, cad.UpperClampPosition);
            // The segment from F3 is turned by openingAngle, and its end becomes the upper clamp
            // position for this angle.
            clamp.RotateStartPoint(openingAngle);
            d.UpperClampPosition = clamp.End;
            // The upper directions are normalised first and then rotated by the same angle as the
            // clamp, so they stay unit vectors. The lower directions are not rotated.
            d.MoveDir_UpperWedge = VectorUtil.Rotate(VectorUtil.Normalize(new Vector2D(cad.MoveDir_UpperWedge_P1, cad.MoveDir_UpperWedge_P2)), openingAngle);
            d.MoveDir_UpperBendingbeam = VectorUtil.Rotate(VectorUtil.Normalize(new Vector2D(cad.MoveDir_UpperBend_P1, cad.MoveDir_UpperBend_P2)), openingAngle);

            // The beam's centre sits left of the clamp by both radii and lower by the difference
            // of the radii. For example, a clamp at (100, 50) with a clamping radius of 2 and a
            // beam radius of 1.5 gives (96.5, 49.5).
            d.UpperBendingbeam_Home = new PointD(d.UpperClampPosition.X - d.Radius_UpperBendingbeam - d.Radius_Clampingbeam,
                d.UpperClampPosition.Y - d.Radius_Clampingbeam + d.Radius_UpperBendingbeam);
            // This mirrors the upper case in Y: with the same numbers, a lower clamp at (100, 50)
            // gives (96.5, 50.5).
            d.LowerBendingbeam_Home = new PointD(d.LowerClampPosition.X - d.Radius_LowerBendingbeam - d.Radius_Clampingbeam,
                d.LowerClampPosition.Y + d.Radius_Clampingbeam - d.Radius_LowerBendingbeam);
            return d;
        }
    }
}
