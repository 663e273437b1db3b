/*
 * Grows a bounding box point by point, from single points or from both end points of an EdgeData.
 */
using Seltevik.Core.Data;

namespace Seltevik.Core.Util
{
    // bounding box
    public class RectD
    {
        /// <summary>
        /// This flag stays true after the constructor, so the first included point sets all four
        /// bounds, replacing the width and height given there.
        /// </summary>
        private bool _empty = true;
        public double MinX { get; private set; }
        public double MinY { get; private set; }
        public double MaxX { get; private set; }
        public double MaxY { get; private set; }

        public RectD(double width, double height)
        {
            MaxX = width;
            MaxY = height;
        }

        public void Clear()
        {
            _empty = true;
            // After Clear, the next included point again sets all four bounds.
            MinX = MinY = MaxX = MaxY = 0;
        }

        public void IncludePoint(PointD p)
        {
            if (_empty)
            {
                MinX = MaxX = p.X;
                MinY = MaxY = p.Y;
                _empty = false;
                return;
            }
            MinX = Math.Min(MinX, p.X);
            MinY = Math.Min(MinY, p.Y);
            MaxX = Math.Max(MaxX, p.X);
            MaxY = Math.Max(MaxY, p.Y);
        }

        public void IncludeEdgeData(EdgeData e)
        {
            IncludePoint(e._p1);
            IncludePoint(e._p2);
        }
    }
}
