/*
 * Describes a profile as a chain of straight edges joined by bends, together with material data,
 * and derives geometry from it: an SVG path, a bounding box, a preview bitmap and flat-sheet
 * segment widths. ToSvgPath, GetBoundingBox and ToBitmap walk Edges the same way. Each edge's
 * Angle is added to a running direction, its straight part starts at the last point and is turned
 * with RotateStartPoint, and every edge except the last is followed by an arc whose Radius and
 * Angle come from the next edge. GetBoundingBox supplies ToBitmap's scale and offsets, and
 * FromBendex fills an instance from the first Profile element of an XML document.
 */
using Seltevik.Core.Util;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Xml;

namespace Seltevik.Core.Data.profex
{
    public partial class Profex
    {
        public string Name { get; set; } = string.Empty;
        public List<ProfexEdge> Edges { get; set; }

        public string Material { get; set; } = String.Empty;
        public double Thickness { get; set; } = 0.6; // in mm
        public double Length { get; set; } = 0; // te length of the workpiece in mm

        public Profex()
        {
            Edges = new List<ProfexEdge>();
        }

        private void ReadMaterialData(string s)
        {
            // Takes the material name from the first field after a two-character prefix, then
            // reads T= and L= fields in any order. For example, "M Steel;T=0.8;L=2000" gives
            // Material "Steel", Thickness 0.8 and Length 2000. A first field of two characters or
            // fewer leaves Material unchanged.
            string[] parts = s.Split(new char[] { ';' });
            if (parts[0].Length > 2) Material = parts[0].Substring(2);
            for (int i = 1; i < parts.Length; i++)
            {
                if (parts[i].StartsWith("T="))
                    Thickness = double.Parse(parts[i].Substring(2), CultureInfo.InvariantCulture);
                else if (parts[i].StartsWith("L="))
                    Length = double.Parse(parts[i].Substring(2), CultureInfo.InvariantCulture);
            }
        }

        // Erstellt die Proflies als Pfadbeschreibung im SVG-Format
        public string ToSvgPath(bool opposide = false)
        {
            // path start
            string path = "M0,0";

            // tx is the running direction in degrees. Angles are subtracted here but added in
            // GetBoundingBox and ToBitmap, so Angle 90 turns this path to -90 degrees but turns
            // those to +90.
            var tx = 0.0;
            var lastPoint = new PointD(0, 0);
            for (int i = 0; i < Edges.Count; i++)
            {
                var edge = Edges[i];

                // calc gerade
                tx -= edge.Angle; // negative Winkel, sonst dreht das Profil um den falschen Sinn
                var txRad = MathUtil.Deg2Rad(tx);
                // Each straight runs Length, plus Conicity when opposide is set, from the end of
                // the previous arc, or from the origin for the first edge.
                var nextLine = new LineSegment(lastPoint, new PointD(lastPoint.X + edge.Length + (opposide ? Edges[i].Conicity : 0), lastPoint.Y));
                nextLine.RotateStartPoint(txRad);
                // Coordinates use the invariant culture with at most two decimals; a first edge of
                // Length 25 at angle 0 writes "L25,0 ".
                path += string.Format(CultureInfo.InvariantCulture, "L{0:0.##},{1:0.##} ", nextLine.End.X, nextLine.End.Y);

                // calc radius only if it is not the last edge
                if (i < Edges.Count - 1)
                {
                    // The bend after edge i takes its values from edge i + 1, so edge 0's Radius
                    // is never used for an arc.
                    var r = Edges[i + 1].Radius;
                    var arc = -Edges[i + 1].Angle;
                    Vector2D toCenter = VectorUtil.TurnLeft(nextLine.Vector);

                    // The centre sits one Radius from the line end along the TurnLeft normal,
                    // which is flipped for negative sweeps. The arc end is the line end rotated
                    // about that centre by the sweep.
                    if (arc < 0) toCenter *= -1;
                    var center = (VectorUtil.Normalize(toCenter)) * r + nextLine.End; // Zentrum des Radius

                    var arcSeg = new LineSegment(center, nextLine.End);
                    arcSeg.RotateStartPoint(MathUtil.Deg2Rad(arc));
                    // The A command gets rx = ry = r, the sweep in the x-axis-rotation field
                    // (which has no visible effect on a circle), large-arc 0, and sweep flag 1 for
                    // non-negative sweeps.
                    path += string.Format(CultureInfo.InvariantCulture, "A{0:0.##},{1:0.##},{2:0.##},{3},{4},{5:0.##},{6:0.##} ", r, r, arc, 0, (arc < 0) ? 0 : 1, arcSeg.End.X, arcSeg.End.Y);
                    lastPoint = arcSeg.End;
                }
            }

            return path;
        }

        void GetBoundingBox(ref double width, ref double height, ref double min_x, ref double min_y, bool opposide = false)
        {
            // min and max start at the opposite extremes of double, so an empty Edges list still
            // gives the origin as minimum with width and height 0.
            double max_x = double.MinValue;
            double max_y = double.MinValue;
            min_x = double.MaxValue;
            min_y = double.MaxValue;

            // Angles are added here with the same sign as in ToBitmap, so the box matches the
            // drawn preview. The points sampled are each edge's start and the final end point.
            var tx = 0.0;
            var lastPoint = new PointD(0, 0);
            for (int i = 0; i < Edges.Count; i++)
            {
                if (lastPoint.X < min_x) min_x = lastPoint.X;
                if (lastPoint.X > max_x) max_x = lastPoint.X;
                if (lastPoint.Y < min_y) min_y = lastPoint.Y;
                if (lastPoint.Y > max_y) max_y = lastPoint.Y;

                var edge = Edges[i];

                // calc gerade
                tx += edge.Angle;
                var txRad = MathUtil.Deg2Rad(tx);
                var nextLine = new LineSegment(lastPoint, new PointD(lastPoint.X + edge.Length + (opposide ? Edges[i].Conicity : 0), lastPoint.Y));
                nextLine.RotateStartPoint(txRad);

                if (i < Edges.Count - 1)
                {
                    var r = Edges[i + 1].Radius;
                    var arc = Edges[i + 1].Angle;
                    Vector2D toCenter = VectorUtil.TurnLeft(nextLine.Vector);

                    if (arc < 0) toCenter *= -1;
                    var center = (VectorUtil.Normalize(toCenter)) * r + nextLine.End; // Zentrum des Radius

                    var arcSeg = new LineSegment(center, nextLine.End);
                    arcSeg.RotateStartPoint(MathUtil.Deg2Rad(arc));
                    lastPoint = arcSeg.End;
                }
                else lastPoint = nextLine.End;
            }
            if (lastPoint.X < min_x) min_x = lastPoint.X;
            if (lastPoint.X > max_x) max_x = lastPoint.X;
            if (lastPoint.Y < min_y) min_y = lastPoint.Y;
            if (lastPoint.Y > max_y) max_y = lastPoint.Y;
            width = Math.Abs(max_x - min_x);
            height = Math.Abs(max_y - min_y);
        }

        // draws a preview picture of the profile
        public Bitmap ToBitmap(int width, int height, bool opposide = false)
        {
            // Both branches below overwrite this value with the fitted scale.
            var scale = 20.0; // multipliert alle millimeter in der Werte
            float border = 2;
            float offX = 0;
            float offY = 0;

            var bmp = new Bitmap(width, height);

            double bWidth = 0, bHeight = 0, minX = 0, minY = 0;
            GetBoundingBox(ref bWidth, ref bHeight, ref minX, ref minY, opposide);

            // Fits the longer side of the box into the bitmap minus a 2-pixel border on each side,
            // and centres the other axis. For example, a 100 by 40 box in a 204 by 104 bitmap
            // gives scale (204 - 4) / 100 = 2 and offY (104 - 40 * 2) / 2 = 12.
            if (bWidth > bHeight)
            {
                scale = (width - 2 * border) / bWidth;
                offY = (float)(height - bHeight * scale) / 2;
            }
            else
            {
                scale = (height - 2 * border) / bHeight;
                offX = (float)(width - bWidth * scale) / 2;
            }

            using (var gfx = Graphics.FromImage(bmp))
            {
                gfx.Clear(System.Drawing.Color.Transparent);
                var pen = new Pen(Color.FromArgb(255, 0, 69, 115), 5.0f);

                var tx = 0.0;
                var lastPoint = new PointD(0, 0);
                for (int i = 0; i < Edges.Count; i++)
                {
                    var edge = Edges[i];

                    // calc gerade
                    tx += edge.Angle;
                    var txRad = MathUtil.Deg2Rad(tx);
                    var nextLine = new LineSegment(lastPoint, new PointD(lastPoint.X + edge.Length + (opposide ? Edges[i].Conicity : 0), lastPoint.Y));
                    nextLine.RotateStartPoint(txRad);

                    // Each model point is shifted by the box minimum, scaled, and then moved by
                    // the border and centring offset; every drawn point below uses the same
                    // mapping.
                    var x1 = (float)((nextLine.Start.X * scale) - minX * scale) + border + offX;
                    var y1 = (float)((nextLine.Start.Y * scale) - minY * scale) + border + offY;
                    var x2 = (float)((nextLine.End.X * scale) - minX * scale) + border + offX;
                    var y2 = (float)((nextLine.End.Y * scale) - minY * scale) + border + offY;

                    gfx.DrawLine(pen, x1, y1, x2, y2);

                    // calc radius only if it is not the last edge
                    if (i < Edges.Count - 1)
                    {
                        var r = Edges[i + 1].Radius;
                        var arc = Edges[i + 1].Angle;
                        Vector2D toCenter = VectorUtil.TurnLeft(nextLine.Vector);

                        if (arc < 0) toCenter *= -1;
                        // The arc is drawn as a GDI+ cardinal curve through three points: the line
                        // end, the line end rotated by half the sweep, and the line end rotated by
                        // the full sweep about the centre.
                        var points = new PointF[3];
                        var center = (VectorUtil.Normalize(toCenter)) * r + nextLine.End; // Zentrum des Radius
                        var arcNextLine = new LineSegment(center, nextLine.End); // Vektor für die Kreisbogenberechnung

                        points[0].X = (float)((nextLine.End.X * scale) - minX * scale) + border + offX;
                        points[0].Y = (float)((nextLine.End.Y * scale) - minY * scale) + border + offY;

                        arcNextLine.RotateStartPoint(MathUtil.Deg2Rad(arc / 2.0));
                        points[1].X = (float)((arcNextLine.End.X * scale) - minX * scale) + border + offX;
                        points[1].Y = (float)((arcNextLine.End.Y * scale) - minY * scale) + border + offY;

                        arcNextLine.RotateStartPoint(MathUtil.Deg2Rad(arc / 2.0));
                        points[2].X = (float)((arcNextLine.End.X * scale) - minX * scale) + border + offX;
                        points[2].Y = (float)((arcNextLine.End.Y * scale) - minY * scale) + border + offY;

                        gfx.DrawCurve(pen, points);

                        // After the second half-rotation, arcNextLine.End is the arc end, which
                        // becomes the start of the next edge.
                        lastPoint = arcNextLine.End;
                    }
                }

                gfx.Dispose();
            }
            // Flips the finished image vertically, so the model's y axis points up in the picture
            // while GDI+ draws with y growing downward.
            bmp.RotateFlip(RotateFlipType.RotateNoneFlipY);
            return bmp;
        }

        public static Profex FromBendex(XmlDocument xml)
        {
            var profex = new Profex();
            var profiles = xml.GetElementsByTagName("Profile");
            // Only the first Profile element is read; a document without one fails as soon as its
            // attributes are accessed.
            var profileAttributes = profiles[0].Attributes;

            double lastAngle = 0; // each segment offers two angles, this one holds the previous segments end angle

            for (int i = 0; i < profileAttributes.Count; i++)
            {
                var attrib = profileAttributes[i].Name;
                var value = profileAttributes[i].Value;

                // Attribute names are compared after ToLower, so their case does not matter.
                // startangle is stored negated and becomes the first edge's Angle.
                if (attrib.ToLower() == "name") profex.Name = value;
                else if (attrib.ToLower() == "length") profex.Length = double.Parse(value, CultureInfo.InvariantCulture);
                else if (attrib.ToLower() == "thickness") profex.Thickness = double.Parse(value, CultureInfo.InvariantCulture);
                else if (attrib.ToLower() == "startangle") lastAngle = -double.Parse(value, CultureInfo.InvariantCulture);
            }

            // Edges come from the children of the Profile element's first child node, one edge per
            // child in document order.
            var profileNodes = profiles[0].ChildNodes[0].ChildNodes;

            for (int i = 0; i < profileNodes.Count; i++)
            {
                var node = profileNodes[i];
                var attributesList = node.Attributes;
                ProfexEdge newEdge = new ProfexEdge();

                for (int j = 0; j < attributesList.Count; j++)
                {
                    var attrib = attributesList[j].Name;
                    var value = attributesList[j].Value;

                    if (attrib.ToLower() == "length") newEdge.Length = double.Parse(value, CultureInfo.InvariantCulture);
                    else if (attrib.ToLower() == "angle")
                    {
                        // Each segment's angle is applied to the next edge. With startangle 0 and
                        // segment angles 90 and 45, the edges get Angle 0 and -90, and the final
                        // -45 is not used. A segment without an angle attribute keeps Angle 0 and
                        // does not advance lastAngle.
                        newEdge.Angle = lastAngle;
                        lastAngle = -double.Parse(value, CultureInfo.InvariantCulture);
                    }
                    else if (attrib.ToLower() == "hemri")
                    {
                        newEdge.Distance = double.Parse(value, CultureInfo.InvariantCulture);
                        // Whatever the attribute order, a hemtype of "closed" ends at HemType 1.
                        // Otherwise, hemri sets HemType to 2, and other hemtype values change
                        // nothing.
                        newEdge.HemType = (newEdge.HemType == 0) ? 2 : newEdge.HemType; // interim solution until the hem type is revealed
                    }
                    else if (attrib.ToLower() == "hemtype")
                    {
                        if (value == "closed") newEdge.HemType = 1;
                    }
                }

                profex.Edges.Add(newEdge);
            }
            return profex;
        }

        // returns the overal width of the flatsheet
        public double CalculateFlatSheetWidth(bool opposide = false)
        {
            // Sums GetSegments, so each bend adds its arc length and takes one line offset off
            // each of the two straights beside it.
            return this.GetSegments(opposide).Sum(x => x);
        }

        // returns the length of all line segments
        public double[] GetSegments(bool opposide = false)
        {
            // Unrolls the profile into widths: the first straight, then for each later edge an arc
            // and its straight, so n edges give 2n - 1 values and no edges give an empty array.
            // Each bend takes GetLineOffset at Radius plus the full Thickness off both
            // neighbouring straights, and adds an ArcLength at Radius plus half the Thickness.
            // When opposide is set, Conicity is added to every straight.
            List<double> widths = new List<double>();

            if (Edges.Count > 0)
            {
                widths.Add((Edges[0].Length + (opposide ? Edges[0].Conicity : 0)));
                for (int i = 1; i < Edges.Count; i++)
                {
                    var offset = ProfileHelper.GetLineOffset(Edges[i].Angle, Edges[i].Radius + Thickness, true);
                    var arc = ProfileHelper.ArcLength(Edges[i].Angle, Edges[i].Radius + Thickness / 2.0, true);

                    widths[widths.Count - 1] -= offset; // adjust last segment width
                    widths.Add(arc);
                    widths.Add(Edges[i].Length - offset + (opposide ? Edges[i].Conicity : 0));
                }
            }
            return widths.ToArray();
        }
    }
}
