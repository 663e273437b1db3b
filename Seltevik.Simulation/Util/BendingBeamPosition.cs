/*
 * Holds one bending beam target. It keeps the sheet point x/y, the target and a scaled copy of the
 * target, and the wedge and bend axis values. Those axis values are converted from the point by a
 * BendingBeam built for the given material, using its upper or lower conversion. Speeds start at 0
 * and all other setters are public.
 */
namespace Seltevik.Simulation.Util
{
    public class BendingBeamPosition
    {
        public double X { get; private set; }
        public double Y { get; private set; }

        public double X_Sheet { get; set; }
        public double Y_Sheet { get; set; }

        public double TargetPosition { get; internal set; }
        public double AxisWedge { get; set; }
        public double AxisBend { get; set; }
        public double BendRadius { get; set; }

        public double SpeedWedge { get; set; }
        public double SpeedBend { get; set; }

        public double ScaledTargetPosition { get; set; }

        public BendingBeamPosition(double target, double x, double y, Seltevik.Core.Material.Material material, double bendRadius, bool isUpper)
        {
            BendRadius = bendRadius;
            TargetPosition = target;
            ScaledTargetPosition = target;
            X = x;
            Y = y;

            double axisY = 0, axisX = 0;
            BendingBeam bb = new BendingBeam(material);
            if (isUpper)
                bb.PointToAxis_Upper2(x, y, ref axisX, ref axisY);
            else
                bb.PointToAxis_Lower2(x, y, ref axisX, ref axisY);
            // The conversion's Y output becomes the bend axis and its X output the wedge axis.
            AxisBend = axisY;
            AxisWedge = axisX;

            X_Sheet = x;
            Y_Sheet = y;

            SpeedBend = 0;
            SpeedWedge = 0;
        }
    }
}
