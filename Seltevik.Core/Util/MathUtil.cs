/*
 * Converts between degrees and radians and wraps angles into the range 0..360.
 */
namespace Seltevik.Core.Util
{
    public static class MathUtil
    {
        public static double Deg2Rad(this double deg)
        {
            return deg * Math.PI / 180.0;
        }

        public static double Rad2Deg(double rad)
        {
            return rad * 180.0 / Math.PI;
        }

        // angle in degree normalized to 0..360
        public static double ModAngle(double deg)
        {
            // The remainder keeps its sign: -30 stays -30 and then becomes 330, while 725 becomes
            // 5.
            deg %= 360.0;
            if (deg < 0) deg += 360.0;
            return deg;
        }
    }
}
