/*
 * Straight piece of the sheet: a bottom line at y = 0 and a top line at y = Thickness, both
 * running from x = 0 to Length. The constructor calls the virtual CreateSection, so a subclass
 * override runs during base construction. That happens before the subclass constructor body sets
 * its own values. OffsetX places the section along the sheet. Revese reverses each curve's
 * direction and swaps the first two entities, which Sheet.Flip relies on.
 */
using Seltevik.Core.Data;
using Seltevik.Core.Util;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Drawing;
using System.Linq;

namespace Seltevik.Simulation.Sheet.v2
{
    using devDept.Eyeshot;

    public class SheetSection
    {
        public double Length { get; set; }
        public double Thickness { get; set; }

        public Color Color1 { get; set; } = Color.Black;
        public Color Color2 { get; set; } = Color.Red;

        public EntityList Entities { get; set; } = new EntityList();

        public SheetSection(double length, double thickness)
        {
            Length = length;
            Thickness = thickness;
            // A virtual call from the constructor: a subclass override runs here, before the
            // subclass constructor body.
            CreateSection();
        }

        protected virtual void CreateSection()
        {
            Line line1 = new Line(0, 0, Length, 0);
            Line line2 = new Line(0, Thickness, Length, Thickness);

            line1.Color = Color1;
            // With byLayer, the layer's colour governs display, and the Color value set above is
            // only stored on the entity.
            line1.ColorMethod = colorMethodType.byLayer;

            line2.Color = Color2;
            line2.ColorMethod = colorMethodType.byLayer;

            Entities.Add(line1);
            Entities.Add(line2);
        }


        public virtual bool IsBendPos()
        {
            return false;
        }

        // Section을 X 방향 오프셋만큼 이동
        public void OffsetX(double dx)
        {
            Entities.Translate(dx, 0, 0);
        }

        public virtual void Revese(bool isFlip)
        {
            Entities.ForEach(e =>
            {
                if (e is ICurve te)
                { te.Reverse(); }
            });
            // The swap keeps index 0 and index 1 in the order that Sheet.Bend and SheetBending
            // expect after a flip. It needs at least two entities.
            var tmp = Entities[0];
            Entities[0] = Entities[1];
            Entities[1] = tmp;
        }
    }
}
