using System;
using System.Globalization;
using System.Linq;
using Seltevik.Core.Material;

namespace Seltevik.App.Core
{
    // corrections of the material's bend data kept with one profile: per machine stand and per beam
    [Serializable]
    public class ProfileMaterialSettings
    {
        /// <summary>
        /// Five entries by default, but ToString writes every entry of whatever array is set.
        /// </summary>
        public double[] UpperBendCorrection { get; set; } = new double[5];
        public double[] LowerBendCorrection { get; set; } = new double[5];
        public double UpperOverbend { get; set; }
        public double LowerOverbend { get; set; }

        // starts without corrections on top of the given material
        public ProfileMaterialSettings(MaterialBendInfo materialBendInfo)
        {
        }

        public override string ToString()
        {
            // Invariant culture keeps "." as the decimal mark, so it can't clash with "," between
            // entries or ";" between fields. For example, all zeros give
            // "0.00,0.00,0.00,0.00,0.00;0.00,0.00,0.00,0.00,0.00;0.00;0.00".
            return string.Format(CultureInfo.InvariantCulture, "{0};{1};{2:0.00};{3:0.00}",
                string.Join(",", UpperBendCorrection.Select(v => v.ToString("0.00", CultureInfo.InvariantCulture))),
                string.Join(",", LowerBendCorrection.Select(v => v.ToString("0.00", CultureInfo.InvariantCulture))),
                UpperOverbend, LowerOverbend);
        }
    }
}
