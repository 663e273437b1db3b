using System.Globalization;
using System.Text;

namespace Seltevik.Core.Data.profex
{
    public partial class Profex
    {
        // the profex text: the material line read by ReadMaterialData, then one line per edge as ProfexEdge.FromString reads it
        public override string ToString()
        {
            var sb = new StringBuilder();
            // The invariant culture keeps '.' as the decimal separator, matching the invariant
            // parsing in ReadMaterialData, e.g. M=Steel;T=0.6;L=2000.
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "M={0};T={1};L={2}", Material, Thickness, Length));
            foreach (var e in Edges)
                sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "E {0};{1};C={2};R={3};H={4};D={5}",
                    e.Angle, e.Length, e.Conicity, e.Radius, e.HemType, e.Distance));
            return sb.ToString();
        }
    }
}
