using System;
using System.Linq;
using Seltevik.Core.Util;

namespace Seltevik.App.Core
{
    public partial class Profile
    {
        /// <summary>
        /// True as soon as any step has a Conicity other than zero.
        /// </summary>
        public bool IsConical()
        {
            return Sequence.Any(s => s.Conicity != 0);
        }

        // opening of a hem from its flange length and bend angle: the inverse of CalcHemAngle
        public double CalcHemOpening(double len, double angle, bool isDrafting = true)
        {
            // Drafting uses radius 1.5, otherwise the material radius for 150°. len must be at
            // least twice that radius or Asin gives NaN. Example: len 20, angle 170 gives about
            // 6.19.
            var hemRadius = 1.5;
            if (!isDrafting)
                hemRadius = MaterialData.GetBendRadius(150);

            var l = Math.Sqrt((len - hemRadius) * (len - hemRadius) + hemRadius * hemRadius);
            var t = Math.Asin(hemRadius / (len - hemRadius));
            return l * Math.Sin(MathUtil.Deg2Rad(180 - Math.Abs(angle)) + t) + hemRadius;
        }
    }
}
