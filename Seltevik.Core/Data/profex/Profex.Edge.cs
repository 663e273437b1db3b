/*
 * Holds one edge of a profile, with Angle, Length, Conicity, Radius, HemType and Distance, and
 * parses it from a semicolon-separated text line.
 */
using Seltevik.Core.Util;
using System.Globalization;
using System.Numerics;

namespace Seltevik.Core.Data.profex
{
    public class ProfexEdge
    {
        public string Name { get; set; } = string.Empty;
        public double Angle { get; set; } = 0;
        public double Length { get; set; } = 0;
        public double Conicity { get; set; } = 0; // konische kante des übernächsten Segments

        public double Radius { get; set; } = 1.5; // In mm?
        public int HemType { get; set; } = 0; // Hemming Type (0: no hemming, 1: closed flange, 2: simple tool)
        public double Distance { get; set; } = 0.0;   // Hemming distance (mm)

        public ProfexEdge() { }
        public ProfexEdge(double angle, double length)
        {
            this.Angle = angle;
            this.Length = length;
        }

        public static ProfexEdge FromString(string str)
        {
            ProfexEdge edge = new ProfexEdge();
            string[] parts = str.Split(new char[] { ';' });

            if (parts.Length == 0) return edge;
            // A line that does not start with "E " gives an edge with default values (Radius 1.5)
            // instead of an error. A line with that prefix but no second field throws
            // IndexOutOfRangeException at parts[1].
            if (!parts[0].StartsWith("E ")) return edge;

            // "E 90;25.5;R=2;H=1" gives Angle 90, Length 25.5, Radius 2 and HemType 1. All numbers
            // are parsed with the invariant culture.
            edge.Angle = double.Parse(parts[0].Substring(2), CultureInfo.InvariantCulture);
            edge.Length = double.Parse(parts[1], CultureInfo.InvariantCulture);

            // Optional fields after the length are matched by prefix in any order. Unknown fields
            // are ignored, a repeated key keeps its last value, and a malformed number throws
            // FormatException.
            for (int i = 2; i < parts.Length; i++)
            {
                if (parts[i].StartsWith("C="))
                {
                    edge.Conicity = double.Parse(parts[i].Substring(2), CultureInfo.InvariantCulture);
                }
                else if (parts[i].StartsWith("R="))
                {
                    edge.Radius = double.Parse(parts[i].Substring(2), CultureInfo.InvariantCulture);
                }
                else if (parts[i].StartsWith("H="))
                {
                    edge.HemType = int.Parse(parts[i].Substring(2), CultureInfo.InvariantCulture);
                }
                else if (parts[i].StartsWith("D="))
                {
                    edge.Distance = double.Parse(parts[i].Substring(2), CultureInfo.InvariantCulture);
                }
            }
            return edge;
        }
    }
}
