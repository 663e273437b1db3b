/*
 * Holds fixed machine geometry as public fields with preset values: a name and version string,
 * reference points as PointD coordinates, lengths, and a clamping beam radius. There is no logic.
 * Readers take the values directly, and since every field is public and not readonly, any caller
 * can overwrite them.
 */
using Seltevik.Core.Util;
using System;

namespace Seltevik.Config.MechDesign
{
    //Fennevio 6m V2
    public class CAD_Data
    {
        public string Name = "Fennevio 6m";
        public string Version = "V2";
        /// <summary>
        /// Drehpunkt von Oberkeil und Gerätearm
        /// </summary>
        public PointD H1 = new PointD(3809.557, 520.923);
        /// <summary>
        /// Mittelpunkt Spanngummi
        /// </summary>
        public PointD H4 = new PointD(2788.145, 1034.398);
        public PointD F1 = new PointD(3824.913, 412);
        public PointD F2 = new PointD(3524.623, 282);       
        public PointD F3 = new PointD(4183.392, 1094.515);

        public double l1 = 110;

        //Länge des Hebels vom Niederhalter Ausgang zum Drehpunkt des Niederhalters 193 mm + einfahrt
        public double l2 = 240;

        /// <summary>
        /// Länge des Hebels vom Niederhalter (Drehpunkt) zum Eingangspunkt
        /// </summary>

        public double l3 = 300;

        public double l4 = 496;
        public double l5 = 833.958;
        public double l6 = 1396.542;
        
        public double Radius_Clampingbeam = 1.5;

        /// <summary>
        /// Uses the same coordinates as H4. The lower clamp position below differs slightly, at
        /// (2788.071, 1032.051).
        /// </summary>
        public PointD UpperClampPosition = new PointD(2788.145, 1034.398);
        public PointD UpperBendingTool_Ref = new PointD(2881.117, 1131.959);
        /// <summary>
        /// The P1 and P2 fields come in pairs under a common prefix, so changing only one point of
        /// a pair changes the line through both.
        /// </summary>
        public PointD MoveDir_UpperWedge_P1 = new PointD(3211.611, 1292.854);
        public PointD MoveDir_UpperWedge_P2 = new PointD(2922.259, 1119.439);
        public PointD MoveDir_UpperBend_P1 = new PointD(3068.643, 1391.447);
        public PointD MoveDir_UpperBend_P2 = new PointD(2911.806, 1159.494);

        public PointD LowerClampPosition = new PointD(2788.071, 1032.051);
        public PointD LowerBendingTool_Ref = new PointD(2911.288, 904.566);
        public PointD MoveDir_LowerWedge_P1 = new PointD(3226.844, 774.107);
        public PointD MoveDir_LowerWedge_P2 = new PointD(2934.699, 942.777);
        public PointD MoveDir_LowerBend_P1 = new PointD(3103.024, 648.173);
        public PointD MoveDir_LowerBend_P2 = new PointD(2942.422, 877.535);

        public PointD MoveDir_Table1_P1 = new PointD(3928.126, 968.107);
        public PointD MoveDir_Table1_P2 = new PointD(3861.904, 1004.581);

        /// <summary>
        /// Table2_P1 repeats Table1_P2, so the two pairs share an end point. Both Table2 points
        /// have y = 1004.581, so that pair is horizontal and 400 apart in x.
        /// </summary>
        public PointD MoveDir_Table2_P1 = new PointD(3861.904, 1004.581);
        public PointD MoveDir_Table2_P2 = new PointD(3461.904, 1004.581);
    }
}
