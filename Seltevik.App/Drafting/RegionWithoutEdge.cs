/*
 * Region copied from another region whose DrawEdges override does nothing, so its edges are never
 * drawn.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Eyeshot;

namespace Seltevik.App.Drafting
{
    public class RegionWithoutEdge : Region
    {
        
        public RegionWithoutEdge(Region another) : base(another, false)
        {
        }

        protected override void DrawEdges(DrawParams data)
        {
            return;
        }
    }
}
