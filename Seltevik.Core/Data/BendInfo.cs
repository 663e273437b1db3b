/*
 * Describes one bend by its order, target, current and overbend angles, and arc length.
 */
using System;

namespace Seltevik.Core.Data
{
    public class BendInfo
    {
        public int Order { get; set; }
        public double TargetAngle { get; set; }
        public double CurrentAngle { get; set; } 
        public double Overbend { get; set; } 

        public double ArcLen { get; set; }
        /// <summary>
        /// True only above 150, so 150 itself is not a hem while 151 is.
        /// </summary>
        public bool IsHem => TargetAngle > 150;

        public bool IsArc { get; set; } = false;
        public String ID { get; set; } = string.Empty;
        public bool IsCurve { get; set; } = false;

        public override string ToString()
        {
            // The angle prints rounded to a whole number, e.g. "Arc c: 90" for ID "c".
            if (IsArc)
                return $"Arc {ID}: {TargetAngle:0}";
            else
                return $"Edge {ID}";
        }


    }
}
