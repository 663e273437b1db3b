namespace Seltevik.Core.Material
{
    public class MaterialBendInfo
    {
        // finger strength limit of the gripper in %
        public static double MaxFingerStrength { get; set; } = 100;

        public double ToolRadius { get; set; } = 8;
        public double MinToolRadius { get; set; }

        // bend angle in degree (row 0) to inner bend radius in mm (row 1)
        public double[][] bendRadius { get; set; } = [[], []];
        // bend angle in degree (row 0) to overbend in degree (row 1)
        public double[][] overbend { get; set; } = [[], []];

        public double ClampForce { get; set; }
        public double PressForce { get; set; }

        public RadiusBendInfo RadiusCoarse { get; set; } = new();
        public RadiusBendInfo RadiusMiddle { get; set; } = new();
        public RadiusBendInfo RadiusFine { get; set; } = new();

        public bool EnablePinch { get; set; }

        public double GetBendRadius(double angle)
        {
            // The sign of the angle is dropped, so bends of equal size in either direction use the
            // same table entry.
            return Interpolate(bendRadius, Math.Abs(angle));
        }

        public double GetOverbend(double angle)
        {
            return Interpolate(overbend, Math.Abs(angle));
        }

        // linear between the table points, the end values outside of them
        private static double Interpolate(double[][] table, double x)
        {
            // A missing or empty table gives 0 for radius and overbend. Row 0 must be ascending,
            // and row 1 must be at least as long as row 0.
            if (table == null || table.Length < 2 || table[0].Length == 0) return 0;
            double[] xs = table[0];
            double[] ys = table[1];
            if (x <= xs[0]) return ys[0];
            for (int i = 1; i < xs.Length; i++)
            {
                // Example: row 0 [0, 90] and row 1 [1, 3]. Angle 45 gives 1 + 2 * 45 / 90 = 2, and
                // any angle above 90 gives 3.
                if (x <= xs[i])
                    return ys[i - 1] + (ys[i] - ys[i - 1]) * (x - xs[i - 1]) / (xs[i] - xs[i - 1]);
            }
            return ys[xs.Length - 1];
        }
    }

    // emboss settings of one radius
    public class RadiusBendInfo
    {
        public double OverBend { get; set; }
        public double StepWidth { get; set; }
    }
}
