using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Seltevik.App.Core.Variants
{
    // one piece of a conical profile made in several parts ("Original" holds the edges as drawn)
    [Serializable]
    public class ProfileVariant
    {
        public string Name { get; set; }
        public bool IsOriginal { get; set; }
        public double Length { get; set; }
        public List<VariantEdge> Edges { get; set; } = new List<VariantEdge>();

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2:0.00}:{3}", Name, IsOriginal, Length, string.Join(";", Edges.Select(e => e.ToString())));
        }
    }

    [Serializable]
    public class VariantEdge
    {
        public string ID { get; set; }
        public double Angle { get; set; }
        public double Length { get; set; }
        public double Conicity { get; set; }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}:{1:0.00},{2:0.00},{3:0.00}", ID, Angle, Length, Conicity);
        }
    }
}
