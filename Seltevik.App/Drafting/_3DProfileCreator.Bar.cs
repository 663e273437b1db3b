/*
 * Builds one straight bar of the 3D profile as a four-cornered region extruded by the sheet
 * thickness. It then advances the start offsets and the length and conicity totals that the next
 * section uses.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Region = devDept.Eyeshot.Entities.Region;

namespace Seltevik.App.Drafting
{
    public partial class _3DProfileCreator
    {
        // a straight section between two bends, without their setbacks; its far end is longer by the conicity
        public void AddBar(double length, double conicity)
        {
            // For example, length 100 with setbacks 2 and 3 gives len0 95, and conicity 1 then
            // gives len1 96.
            double len0 = length - offsetBegin - offsetEnd;
            double len1 = len0 + conicity;
            var bar = Region.CreatePolygon(new Point3D[] {
                 new Point3D(0, _start0, 0),
                 new Point3D(_len, _start1, 0),
                 new Point3D(_len, _start1 + len1, 0),
                 new Point3D(0, _start0 + len0, 0)
            }).ExtrudeAsBrep(0, 0, _thickness);
            ProfileSections.Add(bar);
            TranslateProfile(0, -len0, 0);
            // The next section starts its far edge higher by this conicity, so the taper adds up
            // over the bars.
            _start1 += conicity;
            _totalConicity += conicity;
            _len0 += len0;
            _len1 += len1;
        }
    }
}
