/*
 * Static helpers for sheet bends that convert between angle, radius and arc length; angles are in
 * radians unless isDegree is set.
 */
using Seltevik.Core.Util;
using System;

namespace Seltevik.Core.Data
{
    public class ProfileHelper
    {
        /// <summary>
        /// Returns |r·tan(θ/2)| below a quarter turn and the radius itself from a quarter turn up.
        /// For example, 60 degrees with radius 2 gives about 1.155, and 90 degrees gives 2.
        /// </summary>
        public static double GetLineOffset(double angle, double radius, bool isDegree = false)
        {
            try
            {
                if (isDegree) angle = MathUtil.Deg2Rad(angle);
                if (Math.Abs(angle) < Math.PI / 2)
                {
                    return Math.Abs(radius * Math.Tan(angle / 2));
                }
                else return radius;
            }catch
            {
                return 0;
            }
        }

        /// <summary>
        /// For example, 90 degrees with radius 2 gives π, about 3.14.
        /// </summary>
        public static double ArcLength(double angle, double radius, bool isDegree = false)
        {
            if (isDegree) angle = MathUtil.Deg2Rad(angle);
            return Math.Abs(angle) * radius;
        }

        /// <summary>
        /// Inverse of ArcLength; a zero angle returns 0 instead of dividing by zero.
        /// </summary>
        public static double ArcRadius(double arclen, double angle, bool isDegree = false)
        {
            if (isDegree) angle = MathUtil.Deg2Rad(angle);
            if (Math.Abs(angle) > 0)
                return arclen / Math.Abs(angle);
            else
                return 0;
        }

    }
}
