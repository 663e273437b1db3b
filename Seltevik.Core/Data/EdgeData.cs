/*
 * Computed geometry of one edge: start point, end point and absolute direction in degrees.
 */
using Seltevik.Core.Util;

namespace Seltevik.Core.Data
{
    public class EdgeData
    {
        public PointD _p1;
        public PointD _p2;
        public double angle;
    }
}
