/*
 * Records the bend angle between two sheet segments by name, and builds its Name in the same
 * "(first,second)" form the profile angles use. Segments "a" and "b" with 90 print as "(a,b)=90°".
 */
using System.Text.Json;
using System.Xml.Serialization;

namespace Seltevik.Core.Data
{
    public class BendContraint : DraftingContraint
    {
        public string Name{ get; set; }
        public double Angle { get; set; }
        public string Segment1 { get; set; }
        public string Segment2 { get; set; }
        public BendContraint(SheetSegment a, SheetSegment b, double angle) : base()
        {
            Angle = angle;
            Segment1 = a.Name;
            Segment2 = b.Name;
            Name = $"({Segment1},{Segment2})";
        }

        public override string ToString()
        {
            return $"{Name}={Angle}°";
        }
    }
}
