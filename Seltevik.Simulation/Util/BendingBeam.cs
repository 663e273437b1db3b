/*
 * Generates motion paths for the upper and lower bending beams as ordered arrays of
 * BendingBeamPosition samples, and converts between tool-point coordinates and the two drive axes,
 * wedge and bend. The constructor loads design geometry for the gap that the material thickness
 * opens, and every later conversion and path reads that shared _design. Most path methods follow
 * the same pattern. They build a linear approach resampled to about 151 points, may reshape its
 * axis values with cubic splines, then add one or two circular sweeps sampled one degree apart, or
 * a straight run. A 39-point lead-in with negative targets is then prepended. SetSpeed turns
 * neighbouring axis values into per-sample differences, and WritePointsToFile dumps the list to a
 * CSV before the array is returned.
 */
using Seltevik.Config;
using Seltevik.Core.Util;
using MathNet.Numerics;
using MathNet.Numerics.Interpolation;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace Seltevik.Simulation.Util
{
    /// <summary>
    /// Holds one material and the design geometry chosen for its thickness. The path methods also
    /// rewrite bend_home and bend_min at their start, so every call on one instance shares and
    /// resets that state.
    /// </summary>
    public class BendingBeam
    {
        /// <summary>
        /// Design geometry for one clamp opening angle. The constructor first loads it for a zero
        /// gap to derive the tool offsets, then replaces it with the geometry for
        /// Material.Thickness, which every later conversion and path uses.
        /// </summary>
        private MechDesignData _design;

        /// <summary>
        /// Cosine and sine of the lower wedge and lower bending-beam move angles. The constructor
        /// replaces these initial values from the design data after each of its two design lookups.
        /// </summary>
        private double _cos150L = -0.8660254037844386;
        private double _cos125L = -0.573576436351046;
        private double _sin150L = 0.5;
        private double _sin125L = 0.8191520442889918;

        /// <summary>
        /// Upper counterparts of the lower cosine and sine fields, refreshed at the same two points
        /// in the constructor.
        /// </summary>
        private double _cos150U = -0.8660254037844386;
        private double _cos125U = -0.573576436351046;
        private double _sin150U = 0.5;
        private double _sin125U = 0.8191520442889918;

        /// <summary>
        /// Paired by index with radius: six limits rising from 0 to 164, each matched with a radius
        /// that falls from 15 to 1.5.
        /// </summary>
        private double[] limit = { 0D, 35D, 55D, 90D, 130D, 164D };
        private double[] radius = { 15, 6, 4, 2, 1.5, 1.5 };

        /// <summary>
        /// Wedge-axis value of the home pose. It is combined with bend_min for the lead-in start
        /// and with bend_home for the approach start.
        /// </summary>
        private double wedge_home = -99D;
        /// <summary>
        /// Every path method overwrites this from MachineConfigService (LowerHomeBend or
        /// UpperHomeBend), so the initializer only holds until the first path is built.
        /// </summary>
        private double bend_home = -10D;
        /// <summary>
        /// Bend-axis value where the lead-in starts. Each path method resets it to -35 before use.
        /// </summary>
        private double bend_min = -35D;

        IInterpolation spline;

        /// <summary>
        /// Axis-space images of the configured tool offsets, stored negated. They are computed once
        /// in the constructor against the zero-gap design, not against the thickness design used
        /// afterwards.
        /// </summary>
        public double UpperWedgeOffset { get; private set; }
        public double UpperBendOffset { get; private set; }
        public double LowerWedgeOffset { get; private set; }
        public double LowerBendOffset { get; private set; }

        /// <summary>
        /// Material must be assigned first, because the second design lookup reads
        /// Material.Thickness. The trig fields are refreshed after each lookup so they match
        /// whichever _design is current.
        /// </summary>
        public BendingBeam(Seltevik.Core.Material.Material material)
        {
            this.Material = material;
            // Opening angle for a zero clamp distance. The offset conversions below run against
            // this geometry.
            var oa = ClampingMotor.DistanceToOpeningAngle(0);
            _design = Seltevik.Config.MechDesignData.GetDesignData(oa);
            _cos150L = Math.Cos(_design.MoveDir_LowerWedge.Angle);
            _sin150L = Math.Sin(_design.MoveDir_LowerWedge.Angle);
            _cos125L = Math.Cos(_design.MoveDir_LowerBendingbeam.Angle);
            _sin125L = Math.Sin(_design.MoveDir_LowerBendingbeam.Angle);

            _cos150U = Math.Cos(_design.MoveDir_UpperWedge.Angle);
            _sin150U = Math.Sin(_design.MoveDir_UpperWedge.Angle);
            _cos125U = Math.Cos(_design.MoveDir_UpperBendingbeam.Angle);
            _sin125U = Math.Sin(_design.MoveDir_UpperBendingbeam.Angle);


            double xw = 0;
            double xb = 0;
            // The configured Y offset is passed negated, and the conversion adds y to the clamp Y,
            // so a positive configured offset lowers y1. xw and xb are overwritten by each call,
            // which lets the lower conversion reuse them.
            CoordinatesToAxis_Upper(MachineConfigService.Instance.UpperToolOffsetX, -MachineConfigService.Instance.UpperToolOffsetY, ref xw, ref xb);
            UpperWedgeOffset = -xw;
            UpperBendOffset = -xb;
            CoordinatesToAxis_Lower(MachineConfigService.Instance.LowerToolOffsetX, -MachineConfigService.Instance.LowerToolOffsetY, ref xw, ref xb);
            LowerWedgeOffset = -xw;
            LowerBendOffset = -xb;


            // Reloads design data for the gap the material thickness opens. From here on, all
            // conversions and paths use this geometry, not the zero-gap one the offsets were
            // derived from.
            var ua = ClampingMotor.DistanceToOpeningAngle(Material.Thickness);
            _design = Seltevik.Config.MechDesignData.GetDesignData(ua);
            _cos150L = Math.Cos(_design.MoveDir_LowerWedge.Angle);
            _sin150L = Math.Sin(_design.MoveDir_LowerWedge.Angle);
            _cos125L = Math.Cos(_design.MoveDir_LowerBendingbeam.Angle);
            _sin125L = Math.Sin(_design.MoveDir_LowerBendingbeam.Angle);

            _cos150U = Math.Cos(_design.MoveDir_UpperWedge.Angle);
            _sin150U = Math.Sin(_design.MoveDir_UpperWedge.Angle);
            _cos125U = Math.Cos(_design.MoveDir_UpperBendingbeam.Angle);
            _sin125U = Math.Sin(_design.MoveDir_UpperBendingbeam.Angle);


        }


        /// <summary>
        /// Every path method reads thickness and bend info from it. Assigning a new material later
        /// does not reload _design, which stays tied to the thickness given at construction.
        /// </summary>
        public Seltevik.Core.Material.Material Material { get; set; }


        /// <summary>
        /// Maps a tool-point coordinate to lower wedge and bend axis values. The point is taken
        /// from the clamp position, with x subtracted and shifted by the clamping-beam and
        /// bending-beam radii, then made relative to the bending beam's home before the axis solve.
        /// </summary>
        public void CoordinatesToAxis_Lower(double x, double y, ref double axisWedge, ref double axisBend)
        {
            // Use design data to intilize
            double x1 = _design.LowerClampPosition.X - _design.Radius_LowerBendingbeam - _design.Radius_Clampingbeam - x;
            // Y gets plus the clamp radius and minus the beam radius here. The upper version uses
            // the opposite signs, mirroring which side of the sheet the beam works on.
            double y1 = _design.LowerClampPosition.Y + y + _design.Radius_Clampingbeam - _design.Radius_LowerBendingbeam;

            double x2 = x1 - _design.LowerBendingbeam_Home.X;
            double y2 = y1 - _design.LowerBendingbeam_Home.Y;

            PointToAxis_Lower2(x2, y2, ref axisWedge, ref axisBend);
        }

       /// <summary>
       /// Solves axisWedge·W + axisBend·B = (x, y) for the two axis values, where W and B are the
       /// raw lower move-direction vectors. Example: W = (1, 0), B = (1, 1), point (3, 2). The
       /// determinant is 1·1 − 0·1 = 1, axisWedge = (3·1 − 2·1)/1 = 1, axisBend = (3 − 1·1)/1 = 2,
       /// and 1·W + 2·B = (3, 2).
       /// </summary>
       public void PointToAxis_Lower2(double x, double y, ref double axisWedge, ref double axisBend)
        {
            // Kramers rule for linear equations
            axisWedge = (x * _design.MoveDir_LowerBendingbeam.Y - y * _design.MoveDir_LowerBendingbeam.X) / (_design.MoveDir_LowerWedge.X * _design.MoveDir_LowerBendingbeam.Y - _design.MoveDir_LowerWedge.Y * _design.MoveDir_LowerBendingbeam.X);
            // Back-substitutes through the X equation, so the bending-beam direction's X must be
            // nonzero; otherwise the double division yields an infinite or NaN axis value.
            // AxisToCoordinates_Lower normalizes the directions, so the two methods invert each
            // other only when the move vectors have unit length.
            axisBend = (x - axisWedge * _design.MoveDir_LowerWedge.X) / _design.MoveDir_LowerBendingbeam.X;
        }


        /// <summary>
        /// Rebuilds a point from axis values by summing the normalized lower wedge and bend
        /// directions scaled by those values. The result is in the frame PointToAxis_Lower2 takes,
        /// without the clamp and home shift that CoordinatesToAxis_Lower applies.
        /// </summary>
        public void AxisToCoordinates_Lower(double axisWedge, double axisBendref, ref double x, ref double y)
        {
            PointD p = VectorUtil.Normalize(_design.MoveDir_LowerWedge) * axisWedge + VectorUtil.Normalize(_design.MoveDir_LowerBendingbeam) * axisBendref + new PointD(0, 0);
            // Lower results are rounded to four decimals; the upper inverse returns them
            // unrounded.
            x = Math.Round(p.X, 4);
            y = Math.Round(p.Y, 4);
        }


       

        /// <summary>
        /// Builds the standard lower path: 39 lead-in samples, about 151 approach samples from the
        /// home pose via the punch tip to p0, then 165 arc samples from 1° to 165°. Targets run
        /// −39..−1 for the lead-in, 0 upward for the approach, then t+1..t+165 for the arc. isSimu
        /// zeroes the machine offsets, so simulated paths are built around the origin.
        /// </summary>
        public BendingBeamPosition[] CreateToolPath_Lower(bool isSimu, bool rollOver, double userDefinedToolRadius)
        {
            double toolRadius;

            // Any positive user radius wins. Zero or a negative value falls back to the material's
            // standard tool radius.
            if (userDefinedToolRadius > 0)
            {
                System.Diagnostics.Debug.WriteLine("CreateToolPath_Lower: User defined ToolRadius {0}", userDefinedToolRadius);
                toolRadius = userDefinedToolRadius;
            }
            else
            {
                System.Diagnostics.Debug.WriteLine("CreateToolPath_Lower: Standard material ToolRadius {0}", Material.MaterialBendInfo.ToolRadius);
                toolRadius = Material.MaterialBendInfo.ToolRadius;
            }

            double pofThk = Material.Thickness;

            // The lower machine offset plus the design's clampOffsetX. It shifts the path points
            // only; the axis conversions never see it.
            double ox = MachineConfigService.Instance.LowerToolOffsetX + _design.clampOffsetX;
            double oy = MachineConfigService.Instance.LowerToolOffsetY;

            if (isSimu)
            {
                ox = 0;
                oy = 0;
            }

            if (toolRadius < 5)
                rollOver = false; // Too small bend radius (punch nose radius), use only pinch-poses

            // At 15 or above, the arc loop replaces the rollover term with a smooth S-curve.
            // Rollover is always cleared above 12 further down, so with smart sampling the rolled
            // term it replaces is already zero.
            bool smartSampling = toolRadius >= 15;

            List<BendingBeamPosition> positions = new List<BendingBeamPosition>();


            // Resets the shared fields, so the lead-in always starts at bend −35 and the approach
            // at the configured lower home bend.
            bend_home = MachineConfigService.Instance.LowerHomeBend;
            bend_min = -35;
            double x = 0.0;
            double y = 0.0;
            // Lead-in start: the home wedge with the bend axis at its minimum.
            AxisToCoordinates_Lower(wedge_home, bend_min, ref x, ref y);
            PointD bend_startPos = new PointD(x, y);
            // Approach start: the home wedge at the home bend. The lead-in ends on this point.
            AxisToCoordinates_Lower(wedge_home, bend_home, ref x, ref y);
            PointD p5_pos = new PointD(x, y); // Right Side

            // A tool radius below 3 moves the intermediate approach point to wedge −5 instead of
            // −3, at the same home bend.
            if (toolRadius < 3)
                AxisToCoordinates_Lower(-5, bend_home, ref x, ref y);
            else
                AxisToCoordinates_Lower(-3, bend_home, ref x, ref y);

            PointD p5 = new PointD(x, y); // Punch Tip

            // Approach end, one tool radius left of the offset origin at the offset Y. The arc
            // below, taken at 0°, would land on this same point before offsets.
            PointD p0 = new PointD(-toolRadius + ox, 0 + oy); // End point, Punch Tip after Bend
            Vector2D v_p5_p5pos = new Vector2D(p5_pos, p5);  // First points
            Vector2D v_p5_p0 = new Vector2D(p5, p0); // Second points

            // Target point count for both approach legs together. Spacing is total length / 150,
            // so 151 evenly spaced points would span both legs end to end.
            int pp = 151; // Num of point
            double vlength = v_p5_p5pos.Length + v_p5_p0.Length;
            double sampleRate = vlength / (pp - 1);
            Vector2D u_v2 = VectorUtil.Normalize(v_p5_p5pos) * sampleRate;
            Vector2D u_v3 = VectorUtil.Normalize(v_p5_p0) * sampleRate;

            // Each leg gets a whole number of steps, and its step is recomputed as leg length /
            // count so the leg ends exactly on its endpoint. Example: legs of 30 and 45 give
            // spacing 0.5, n1 = 60 and n2 = 90, the loops add 150 points, and the check below adds
            // the 151st at p0. A leg shorter than half a spacing rounds to 0 steps, and its step
            // length then divides by zero.
            int n1 = (int)Math.Round(v_p5_p5pos.Length / u_v2.Length, MidpointRounding.AwayFromZero);
            u_v2 = VectorUtil.Normalize(v_p5_p5pos) * (v_p5_p5pos.Length / n1);
            int n2 = (int)Math.Round(v_p5_p0.Length / u_v3.Length, MidpointRounding.AwayFromZero);
            u_v3 = VectorUtil.Normalize(v_p5_p0) * (v_p5_p0.Length / n2);


            // s is added before it advances. Each leg therefore contributes its start but not its
            // end, and the next leg's first point is the previous leg's end.
            PointD s = new PointD(p5_pos.X, p5_pos.Y);
            double t = 0;

            // Path (linear) no bend before x mm in slider travel, increasing speed
            for (int i = 0; i < n1; ++i)
            {
                // Approach samples carry the bend radius for 0° and isUpper false. t counts up
                // from 0, one unit per point, and matches the list index.
                positions.Add(new BendingBeamPosition(t, s.X, s.Y, Material, Material.MaterialBendInfo.GetBendRadius(0), false));
                s = u_v2 + s;
                t++;
            }

            for (int i = 0; i < n2; ++i)
            {
                positions.Add(new BendingBeamPosition(t, s.X, s.Y, Material, Material.MaterialBendInfo.GetBendRadius(0), false));
                s = u_v3 + s;
                t++;
            }

            // n1 + n2 is 149, 150 or 151, so at most one point is added here. It is the final s,
            // which lies on p0; with 149 the approach ends at 150 points.
            if (positions.Count < pp)
            {
                positions.Add(new BendingBeamPosition(t, s.X, s.Y, Material, Material.MaterialBendInfo.GetBendRadius(0), false));
                t++;
            }

            // Knots at the first point and the last two, taking their current AxisWedge values. A
            // cubic spline passes through all three, so the end values are kept while the interior
            // wedge values follow one smooth curve instead of two straight legs.
            double[] x4f = { 0, positions.Count - 2, positions.Count - 1 };
            double[] y4f = new double[x4f.Length];
            for (int k = 0; k < x4f.Length; k++)
                y4f[k] = positions[(int)x4f[k]].AxisWedge;

            // Evaluated at every integer index from 0 to the last, so the spline's parameter is
            // the sample index.
            IInterpolation spline1 = Interpolate.CubicSpline(x4f, y4f);

            // n2 is reused as the index of the first sample whose smoothed wedge exceeds −16.
            // Index 0 can never be recorded, because 0 also means 'not found'. If no sample
            // exceeds −16, n2 stays 0 and the bend spline below covers the whole approach.
            n2 = 0; // n2 = index to the end of the S
            for (int i = 0; i < positions.Count; ++i)
            {
                positions[i].AxisWedge = spline1.Interpolate(i);
                if (positions[i].AxisWedge > -16 && n2 == 0)
                {
                    n2 = i;// -> index to the end of the S
                }
            }


            // Bend knots at n2, n2+1 and the last point. Samples before n2 keep their own bend
            // values; those from n2 on follow a spline from that pair to the end.
            x4f = new double[] { n2, n2 + 1, positions.Count - 1 };
            y4f = new double[x4f.Length];
            for (int k = 0; k < x4f.Length; k++)
                y4f[k] = positions[(int)x4f[k]].AxisBend;

            // The knots are distinct and increasing only while n2 + 1 is below the last index.
            IInterpolation spline2 = Interpolate.CubicSpline(x4f, y4f);
            for (int i = n2; i < positions.Count; ++i)
            {
                positions[i].AxisBend = spline2.Interpolate(i);
            }

            // G-code Clamping beam
            double Rc = _design.Radius_Clampingbeam; // Clampingbeam
            PointD clampcenter = new PointD(-toolRadius, 0);
            double rbr = _design.Radius_LowerBendingbeam;  // Radius slide right
            // Bend radius at 150, used only in the rollover length s1 below. Inside the arc loop,
            // br is replaced by the clamping-beam radius.
            double br = Material.MaterialBendInfo.GetBendRadius(150); // Bend radius
            double upla = toolRadius;            // Upper plate-
            double btt = pofThk;                // Bendthickness
            double ax = 0.5;                    // Bendfactor

            // brp is the pivot for the sweep: X = beam radius + clamp radius, Y = beam radius +
            // thickness + clamp radius. rp lies straight below it by the clamp radius plus ax
            // times the thickness (half, with ax = 0.5). brp→rp is the arm that the loop rotates.
            PointD brp = new PointD(_design.Radius_LowerBendingbeam + _design.Radius_Clampingbeam,
                _design.Radius_LowerBendingbeam + pofThk + Rc);

            PointD rp = new PointD(_design.Radius_LowerBendingbeam + _design.Radius_Clampingbeam,
                brp.Y - Rc - ax * btt);


            // s1 and s2 are arc lengths of a 150° sweep: s1 at radius br + half the thickness, s2
            // at the beam radius, each times 2π·150/360 ≈ 2.618. Example: br = 2, thickness 1 and
            // beam radius 10 give s1 ≈ 6.545 and s2 ≈ 26.18.
            double s1 = (br + ax * btt) * 2 * Math.PI * 150 / 360;

            double s2 = rbr * 2 * Math.PI * 150 / 360;

            // Normal offset at 0°: tool radius plus both beam radii. The loop shrinks it by the
            // arc lengths rolled so far.
            double sx = upla + Rc + rbr;

            // This is exactly the case where sx − s1 − s2, the normal offset at 150° with
            // rollover, would go negative. Continuing the example with a clamp radius of 5, s1 +
            // s2 − 5 − 10 ≈ 17.72, so any tool radius below that disables rollover.
            if (upla < s1 + s2 - Rc - rbr)
            {
                rollOver = false;
                System.Diagnostics.Debug.WriteLine("No rollover because too small tool radius");
            }

            // Thickness of 1.6 or more, or a tool radius above 12, also disables rollover. The
            // two-sweep variants use 1.5 as the thickness limit.
            if (pofThk >= 1.6 || toolRadius > 12)
            {
                rollOver = false;
                System.Diagnostics.Debug.WriteLine("No rollover because pof thickness ({0}) or tool radius ({1})", pofThk, toolRadius);
            }

            Vector2D vv = new Vector2D(brp, rp);

            // One sample per whole degree from 1° to 165°. There is no 0° sample, so the arc
            // starts one degree in from p0.
            var nos = 165; // Number of samples

            var angle_pace = 0.1; // Pace angle

            for (int i = 1; i <= nos; ++i)
            {
                double angle = MathUtil.Deg2Rad(i);
                // The arm is rebuilt from the same design values on each pass. Every rotation
                // therefore starts from the unrotated arm, and rounding errors do not accumulate.
                brp = new PointD(_design.Radius_LowerBendingbeam + _design.Radius_Clampingbeam,
                    _design.Radius_LowerBendingbeam + pofThk + Rc);

                rp = new PointD(_design.Radius_LowerBendingbeam + _design.Radius_Clampingbeam,
                    brp.Y - Rc - ax * btt);

                vv = new Vector2D(brp, rp);

                // Rotate rotation point
                Vector2D u0 = VectorUtil.Rotate(vv, -angle);

                // Actual bendline is normal to the vector u0' has direction towards top
                Vector2D u0N = new Vector2D(u0.Y, -u0.X); // Normalized normal vector

                // Bendweader Thickness position
                br = Rc;

                // Calc tangent length
                double s11 = (br + ax * btt) * 2 * Math.PI * i / 360;

                // Include Pinch angle
                double s22 = 0;
                // Rollover subtracts the beam's rolled arc length at the current angle as well, so
                // rr shrinks by both arcs.
                if (rollOver)
                    s22 = rbr * 2 * Math.PI * i / 360;

                // Smart tool path sampling
                if (smartSampling)
                {
                    // Replaces the rollover term with an arctangent S-curve centred on 70°. It is
                    // about 0.002 at 1°, about 1.12 at 70° (π/2·0.8 − 0.136) and about 2.28 at
                    // 165°.
                    s22 = (Math.Atan((i - 70) / 12.0) + Math.PI / 2) * 0.8 - 0.136; ;
                    if (s22 < 0) s22 = 0;
                }


                // Remaining normal offset: sx minus the bend-side arc s11 and the beam-side arc
                // s22. At 0° this gives the point (−toolRadius, 0), the same as p0 before offsets.
                // There u0N is (−(Rc + t/2), 0), X = rbr + Rc − sx = −toolRadius, and Y = rbr + t
                // + Rc − (Rc + t/2) − (rbr + t/2) = 0.
                double rr = sx - s11 - s22;

                // pu0 is the rotated arm tip. oo moves rr along the unit normal from it, and pr
                // then steps along the arm by the beam radius plus the other half of the
                // thickness.
                PointD pu0 = u0 + brp;
                PointD oo = rr * VectorUtil.Normalize(u0N) + pu0;

                PointD pr = (rbr + (1 - ax) * btt) * VectorUtil.Normalize(u0) + oo;

                double s44 = pr.X;

                // Arc targets are t + i, starting at t + 1 after the approach. The stored radius
                // is the clamping-beam radius because br was reassigned in the loop, and X_Sheet
                // and Y_Sheet repeat the offset point.
                BendingBeamPosition bbp = new BendingBeamPosition(t + i / 1.0, s44 + ox, pr.Y + oy, Material, br, false);
                bbp.X_Sheet = pr.X + ox;
                bbp.Y_Sheet = pr.Y + oy;
                positions.Add(bbp);
            }

            // Lead-in from the bend start pose to the approach start in 40 equal steps, with
            // targets −39..0. Its last point equals positions[0], the home pose at target 0, so it
            // is removed before inserting, leaving targets −39..−1.
            var retPath = CreateLinearPathBySteps(bend_startPos, p5_pos, 40, false, -40);
            retPath.RemoveAt(retPath.Count - 1);
            positions.InsertRange(0, retPath);

            // Speeds are computed after the lead-in is inserted, so the step from the lead-in into
            // the approach gets a speed too.
            SetSpeed(positions);


            // Written on every call, simulated or not. A failed write is caught inside
            // WritePointsToFile and does not stop the return.
            WritePointsToFile(positions, @"C:\Temp\Lower.csv", ox, oy);

            return positions.ToArray();
        }


        /// <summary>
        /// Same construction as CreateToolPath_Lower, except for the approach-point rule and the
        /// ending. The list is cut before index 300 and finished with a straight drop of 5 in Y
        /// below that sample. With 151 approach points, index 300 is the 150° arc sample.
        /// </summary>
        public BendingBeamPosition[] CreateToolPath_LowerSmart(bool isSimu, bool rollOver, double userDefinedToolRadius)
        {
            double toolRadius;

            if (userDefinedToolRadius > 0)
            {
                System.Diagnostics.Debug.WriteLine("CreateToolPath_Lower: User defined ToolRadius {0}", userDefinedToolRadius);
                toolRadius = userDefinedToolRadius;
            }
            else
            {
                System.Diagnostics.Debug.WriteLine("CreateToolPath_Lower: Standard material ToolRadius {0}", Material.MaterialBendInfo.ToolRadius);
                toolRadius = Material.MaterialBendInfo.ToolRadius;
            }

            double pofThk = Material.Thickness;

            double ox = MachineConfigService.Instance.LowerToolOffsetX + _design.clampOffsetX;
            double oy = MachineConfigService.Instance.LowerToolOffsetY;

            if (isSimu)
            {
                ox = 0;
                oy = 0;
            }

            if (toolRadius < 5)
                rollOver = false; // Too small bend radius (punch nose radius), use only pinch-poses

            bool smartSampling = toolRadius >= 15;

            List<BendingBeamPosition> positions = new List<BendingBeamPosition>();


            bend_home = MachineConfigService.Instance.LowerHomeBend;
            bend_min = -35;
            double x = 0.0;
            double y = 0.0;
            AxisToCoordinates_Lower(wedge_home, bend_min, ref x, ref y);
            PointD bend_startPos = new PointD(x, y);
            AxisToCoordinates_Lower(wedge_home, bend_home, ref x, ref y);
            PointD p5_pos = new PointD(x, y); // Right Side

            // Here the threshold is 6, and the small-radius approach point uses wedge 0 rather
            // than −5.
            if (toolRadius < 6)
                AxisToCoordinates_Lower(0, bend_home, ref x, ref y);
            else
                AxisToCoordinates_Lower(-3, bend_home, ref x, ref y);

            PointD p5 = new PointD(x, y); // Punch Tip

            PointD p0 = new PointD(-toolRadius + ox, 0 + oy); // End point, Punch Tip after Bend
            Vector2D v_p4_p5pos = new Vector2D(bend_startPos, p5_pos);
            Vector2D v_p5_p5pos = new Vector2D(p5_pos, p5);  // First points
            Vector2D v_p5_p0 = new Vector2D(p5, p0); // Second points

            int pp = 151; // Num of point
            double vlength = v_p5_p5pos.Length + v_p5_p0.Length;
            double sampleRate = vlength / (pp - 1);
            Vector2D u_v2 = VectorUtil.Normalize(v_p5_p5pos) * sampleRate;
            Vector2D u_v3 = VectorUtil.Normalize(v_p5_p0) * sampleRate;

            int n1 = (int)Math.Round(v_p5_p5pos.Length / u_v2.Length, MidpointRounding.AwayFromZero);
            u_v2 = VectorUtil.Normalize(v_p5_p5pos) * (v_p5_p5pos.Length / n1);
            int n2 = (int)Math.Round(v_p5_p0.Length / u_v3.Length, MidpointRounding.AwayFromZero);
            u_v3 = VectorUtil.Normalize(v_p5_p0) * (v_p5_p0.Length / n2);


            PointD s = new PointD(p5_pos.X, p5_pos.Y);
            double t = 0;

            // Path (linear) no bend before 40 mm in slider travel, increasing speed
            for (int i = 0; i < n1; ++i)
            {
                positions.Add(new BendingBeamPosition(t, s.X, s.Y, Material, Material.MaterialBendInfo.GetBendRadius(0), false));
                s = u_v2 + s;
                t++;
            }

            for (int i = 0; i < n2; ++i)
            {
                positions.Add(new BendingBeamPosition(t, s.X, s.Y, Material, Material.MaterialBendInfo.GetBendRadius(0), false));
                s = u_v3 + s;
                t++;
            }

            if (positions.Count < pp)
            {
                positions.Add(new BendingBeamPosition(t, s.X, s.Y, Material, Material.MaterialBendInfo.GetBendRadius(0), false));
                t++;
            }

            double[] x4f = { 0, positions.Count - 2, positions.Count - 1 };
            double[] y4f = new double[x4f.Length];
            for (int k = 0; k < x4f.Length; k++)
                y4f[k] = positions[(int)x4f[k]].AxisWedge;

            IInterpolation spline1 = Interpolate.CubicSpline(x4f, y4f);

            n2 = 0; // n2 = index to the end of the S
            for (int i = 0; i < positions.Count; ++i)
            {
                positions[i].AxisWedge = spline1.Interpolate(i);
                if (positions[i].AxisWedge > -16 && n2 == 0)
                {
                    n2 = i;// -> index to the end of the S
                }
            }


            x4f = new double[] { n2, n2 + 1, positions.Count - 1 };
            y4f = new double[x4f.Length];
            for (int k = 0; k < x4f.Length; k++)
                y4f[k] = positions[(int)x4f[k]].AxisBend;

            IInterpolation spline2 = Interpolate.CubicSpline(x4f, y4f);
            for (int i = n2; i < positions.Count; ++i)
            {
                positions[i].AxisBend = spline2.Interpolate(i);
            }

            // G-code Clamping beam
            double Rc = _design.Radius_Clampingbeam; // Clampingbeam
            PointD clampcenter = new PointD(-toolRadius, 0);
            double rbr = _design.Radius_LowerBendingbeam;  // Radius slide right
            double br = Material.MaterialBendInfo.GetBendRadius(150); // Bend radius
            double upla = toolRadius;            // Upper plate-
            double btt = pofThk;                // Bendthickness
            double ax = 0.5;                    // Bendfactor

            PointD brp = new PointD(_design.Radius_LowerBendingbeam + _design.Radius_Clampingbeam,
                _design.Radius_LowerBendingbeam + pofThk + Rc);

            PointD rp = new PointD(_design.Radius_LowerBendingbeam + _design.Radius_Clampingbeam,
                brp.Y - Rc - ax * btt);


            double s1 = (br + ax * btt) * 2 * Math.PI * 150 / 360;

            double s2 = rbr * 2 * Math.PI * 150 / 360;

            double sx = upla + Rc + rbr;

            if (upla < s1 + s2 - Rc - rbr)
            {
                rollOver = false;
                System.Diagnostics.Debug.WriteLine("No rollover because too small tool radius");
            }

            if (pofThk >= 1.6 || toolRadius > 12)
            {
                rollOver = false;
                System.Diagnostics.Debug.WriteLine("No rollover because pof thickness ({0}) or tool radius ({1})", pofThk, toolRadius);
            }

            Vector2D vv = new Vector2D(brp, rp);

            var nos = 165; // Number of samples

            var angle_pace = 0.1; // Pace angle

            for (int i = 1; i <= nos; ++i)
            {
                double angle = MathUtil.Deg2Rad(i);
                brp = new PointD(_design.Radius_LowerBendingbeam + _design.Radius_Clampingbeam,
                    _design.Radius_LowerBendingbeam + pofThk + Rc);

                rp = new PointD(_design.Radius_LowerBendingbeam + _design.Radius_Clampingbeam,
                    brp.Y - Rc - ax * btt);

                vv = new Vector2D(brp, rp);

                // Rotate rotation point
                Vector2D u0 = VectorUtil.Rotate(vv, -angle);

                // Actual bendline is normal to the vector u0' has direction towards top
                Vector2D u0N = new Vector2D(u0.Y, -u0.X); // Normalized normal vector

                // Bendweader Thickness position
                br = Rc;

                // Calc tangent length
                double s11 = (br + ax * btt) * 2 * Math.PI * i / 360;

                // Include Pinch angle
                double s22 = 0;
                if (rollOver)
                    s22 = rbr * 2 * Math.PI * i / 360;

                // Smart tool path sampling
                if (smartSampling)
                {
                    s22 = (Math.Atan((i - 70) / 12.0) + Math.PI / 2) * 0.8 - 0.136; ;
                    if (s22 < 0) s22 = 0;
                }


                double rr = sx - s11 - s22;

                PointD pu0 = u0 + brp;
                PointD oo = rr * VectorUtil.Normalize(u0N) + pu0;

                PointD pr = (rbr + (1 - ax) * btt) * VectorUtil.Normalize(u0) + oo;

                double s44 = pr.X;

                BendingBeamPosition bbp = new BendingBeamPosition(t + i / 1.0, s44 + ox, pr.Y + oy, Material, br, false);
                bbp.X_Sheet = pr.X + ox;
                bbp.Y_Sheet = pr.Y + oy;
                positions.Add(bbp);
            }



            // positions[300] is the 150° arc sample when the approach holds 151 points, or the
            // 151° sample when it holds 150. The drop keeps that X and lowers Y by 5.
            var end = new PointD(positions[300].X, positions[300].Y);
            var end2 = new PointD(positions[300].X, positions[300].Y - 5);
            // Samples the drop at 0.1 or slightly finer, starting one step below end, with targets
            // counting up from 301.
            var tempPath = CreateLinearPath(end, end2, 0.1, false, 300);

          

            // Keeps indices 0..299, so the sample at index 300 is left out and the drop continues
            // straight after index 299.
            var pList = new List<BendingBeamPosition>();
            for (int i = 0; i < 300; i++)
            {
                pList.Add(positions[i]);
            }
            pList.AddRange(tempPath);

            // Same 40-step lead-in as the standard lower path. Its duplicate last point is dropped
            // before it is prepended.
            var retPath = CreateLinearPathBySteps(bend_startPos, p5_pos, 40, false, -40);
            retPath.RemoveAt(retPath.Count - 1);
            pList.InsertRange(0, retPath);

            SetSpeed(pList);


            // Uses the same Lower.csv file name as CreateToolPath_Lower, so whichever runs last
            // leaves its points there.
            WritePointsToFile(pList, @"C:\Temp\Lower.csv", ox, oy);

            return pList.ToArray();
        }


        /// <summary>
        /// Samples a straight segment at roughly sampleRate spacing, excluding from and ending
        /// exactly on to. The step count is floor(dist / rate) + 1 and the rate is shrunk to dist /
        /// steps. Example: dist 1.0 at rate 0.3 gives 4 steps of 0.25. Targets run
        /// target+1..target+steps.
        /// </summary>
        private List<BendingBeamPosition> CreateLinearPath(PointD from, PointD to, double sampleRate, bool isUpper, double target)
        {
            List<BendingBeamPosition> pos = new List<BendingBeamPosition>();

            double dist = from.DistanceTo(to);

            int steps = (int)(dist / sampleRate) + 1;
            sampleRate = dist / steps;

            Vector2D v0 = new Vector2D(from, to);
            Vector2D v1 = VectorUtil.Normalize(v0) * sampleRate;

            PointD s = from;

            for (int i = 0; i < steps; ++i)
            {
                s = v1 + s;
                target++;
                pos.Add(new BendingBeamPosition(target, s.X, s.Y, Material, Material.MaterialBendInfo.GetBendRadius(0), isUpper));
            }
            return pos;
        }

        /// <summary>
        /// Like CreateLinearPath, but with a fixed count: steps points spaced dist/steps, from one
        /// step past from up to and including to. Called with 40 steps and target −40, it yields
        /// targets −39..0.
        /// </summary>
        private List<BendingBeamPosition> CreateLinearPathBySteps(PointD from, PointD to, int steps, bool isUpper, double target)
        {
            List<BendingBeamPosition> pos = new List<BendingBeamPosition>();

            double dist = from.DistanceTo(to);

            double sampleRate = dist / steps;

            Vector2D v0 = new Vector2D(from, to);
            Vector2D v1 = VectorUtil.Normalize(v0) * sampleRate;

            PointD s = from;

            for (int i = 0; i < steps; ++i)
            {
                s = v1 + s;
                target++;
                pos.Add(new BendingBeamPosition(target, s.X, s.Y, Material, Material.MaterialBendInfo.GetBendRadius(0), isUpper));
            }
            return pos;
        }


        /// <summary>
        /// Upper counterpart of CoordinatesToAxis_Lower. It takes the upper clamp, home and beam
        /// radius, and the radius terms enter Y with the opposite signs.
        /// </summary>
        public void CoordinatesToAxis_Upper(double x, double y, ref double axisWedge, ref double axisBend)
        {
            // Use design data to intilize
            double x1 = _design.UpperClampPosition.X - _design.Radius_UpperBendingbeam - _design.Radius_Clampingbeam - x;
            double y1 = _design.UpperClampPosition.Y + y - _design.Radius_Clampingbeam + _design.Radius_UpperBendingbeam;

            double x2 = x1 - _design.UpperBendingbeam_Home.X;
            double y2 = y1 - _design.UpperBendingbeam_Home.Y;
            PointToAxis_Upper2(x2, y2, ref axisWedge, ref axisBend);
        }

        /// <summary>
        /// Upper inverse of the axis solve, using the normalized upper directions and without the
        /// four-decimal rounding the lower one applies.
        /// </summary>
        public void AxisToCoordinates_Upper(double axisWedge, double axisBendref, ref double x, ref double y)
        {
            PointD p = VectorUtil.Normalize(_design.MoveDir_UpperWedge) * axisWedge + VectorUtil.Normalize(_design.MoveDir_UpperBendingbeam) * axisBendref + new PointD(0, 0);
            x = p.X;
            y = p.Y;

        }


        /// <summary>
        /// Same two-equation solve as PointToAxis_Lower2 with the upper move directions. The upper
        /// bending-beam direction's X must be nonzero.
        /// </summary>
        public void PointToAxis_Upper2(double x, double y, ref double axisWedge, ref double axisBend)
        {
            axisWedge = (x * _design.MoveDir_UpperBendingbeam.Y - y * _design.MoveDir_UpperBendingbeam.X) / (_design.MoveDir_UpperWedge.X * _design.MoveDir_UpperBendingbeam.Y - _design.MoveDir_UpperWedge.Y * _design.MoveDir_UpperBendingbeam.X);
            axisBend = (x - axisWedge * _design.MoveDir_UpperWedge.X) / _design.MoveDir_UpperBendingbeam.X;
        }

        /// <summary>
        /// Upper-beam version of CreateToolPath_Lower, with every sample flagged isUpper. The
        /// approach point uses wedge −5 below tool radius 3 and wedge 0 otherwise. The sweep arm
        /// hangs from a pivot below the beam, points upward and rotates counterclockwise, mirroring
        /// the lower sweep.
        /// </summary>
        public BendingBeamPosition[] CreateToolPath_Upper(bool isSimu, bool rollOver, double userDefinedToolRadius)
        {
            double toolRadius;
            double annotation = 0;
            if (userDefinedToolRadius > 0)
            {
                System.Diagnostics.Debug.WriteLine("CreateToolPath_Lower: User defined ToolRadius {0}", userDefinedToolRadius);
                toolRadius = userDefinedToolRadius;
            }
            else
            {
                System.Diagnostics.Debug.WriteLine("CreateToolPath_Lower: Standard material ToolRadius {0}", Material.MaterialBendInfo.ToolRadius);
                toolRadius = Material.MaterialBendInfo.ToolRadius;
            }

            double pofThk = Material.Thickness;
            double ox = MachineConfigService.Instance.UpperToolOffsetX + _design.clampOffsetX;
            double oy = MachineConfigService.Instance.UpperToolOffsetY;

            if (isSimu)
            {
                ox = 0;
                oy = 0;
            }

            // Rollover is cleared for tool radii below 5, as in the lower paths.
            if (toolRadius < 5)
                rollOver = false; // Too small bend radius (punch nose radius), use only pinch-poses

            bool smartSampling = toolRadius >= 15;

            double _angle = ClampingMotor.DistanceToOpeningAngle(Material.Thickness);

            List<BendingBeamPosition> positions = new List<BendingBeamPosition>();


            // Resets the shared fields to the upper home bend and −35 before computing the start
            // poses.
            bend_home = MachineConfigService.Instance.UpperHomeBend;
            bend_min = -35;
            double x = 0.0;
            double y = 0.0;
            AxisToCoordinates_Upper(wedge_home, bend_min, ref x, ref y);
            PointD bend_startPos = new PointD(x, y);
            AxisToCoordinates_Upper(wedge_home, bend_home, ref x, ref y);
            PointD left = new PointD(x, y);

            // Tool radius below 3 picks wedge −5 for the punch-tip point; otherwise wedge 0.
            if (toolRadius < 3)
                AxisToCoordinates_Upper(-5, bend_home, ref x, ref y);
            else
                AxisToCoordinates_Upper(0, bend_home, ref x, ref y);

            PointD p5_1 = new PointD(x, y); // Punch tip
            PointD p0 = new PointD(-toolRadius + ox, 0 + oy); // End point, Punch Tip after Bend

            double aw2 = 0.0;
            double ab2 = 0.0;
            PointToAxis_Upper2(-toolRadius + ox, 0 + oy, ref aw2, ref ab2);

            Vector2D v_p3_p5pos = new Vector2D(left, p5_1);
            Vector2D v_p5_p0 = new Vector2D(p5_1, p0); // Second points


            int pp = 151; // Num of point
            double vlength = v_p3_p5pos.Length + v_p5_p0.Length;
            double sampleRate = vlength / (pp - 1);
            Vector2D u_v2 = VectorUtil.Normalize(v_p3_p5pos) * sampleRate;
            Vector2D u_v3 = VectorUtil.Normalize(v_p5_p0) * sampleRate;

            // Same whole-step resampling as the lower approach: each leg's step becomes leg length
            // / rounded count, so both legs end exactly on their endpoints.
            int n1 = (int)Math.Round(v_p3_p5pos.Length / u_v2.Length, MidpointRounding.AwayFromZero);
            u_v2 = VectorUtil.Normalize(v_p3_p5pos) * (v_p3_p5pos.Length / n1);
            int n2 = (int)Math.Round(v_p5_p0.Length / u_v3.Length, MidpointRounding.AwayFromZero);
            u_v3 = VectorUtil.Normalize(v_p5_p0) * (v_p5_p0.Length / n2);


            PointD s = new PointD(left.X, left.Y);
            double t = 0;

            // Path (linear) no bend before 40 mm in slider travel, increasing speed
            for (int i = 0; i < n1; ++i)
            {
                positions.Add(new BendingBeamPosition(t, s.X, s.Y, Material, Material.MaterialBendInfo.GetBendRadius(0), true));
                s = u_v2 + s;
                t++;
            }

            for (int i = 0; i < n2; ++i)
            {
                positions.Add(new BendingBeamPosition(t, s.X, s.Y, Material, Material.MaterialBendInfo.GetBendRadius(0), true));
                s = u_v3 + s;
                t++;
            }

            // n1 + n2 is 149, 150 or 151, so this adds at most one point, at p0.
            if (positions.Count < pp)
            {
                positions.Add(new BendingBeamPosition(t, s.X, s.Y, Material, Material.MaterialBendInfo.GetBendRadius(0), true));
                t++;
            }

            // Same three-knot wedge smoothing as the lower path, so the approach's first and last
            // two wedge values are kept.
            double[] x4f = { 0, positions.Count - 2, positions.Count - 1 };
            double[] y4f = new double[x4f.Length];

            for (int k = 0; k < x4f.Length; k++)
                y4f[k] = positions[(int)x4f[k]].AxisWedge;

            IInterpolation spline1 = Interpolate.CubicSpline(x4f, y4f);

            // First index whose smoothed wedge exceeds −16. Index 0 cannot be recorded, and the
            // value stays 0 when none qualifies.
            n2 = 0; // n2 = index to the end of the S
            for (int i = 0; i < positions.Count; ++i)
            {
                positions[i].AxisWedge = spline1.Interpolate(i);
                if (positions[i].AxisWedge > -16 && n2 == 0)
                {
                    n2 = i;// -> index to the end of the S
                }
            }


            // Bend spline from n2 and n2+1 to the last point. Samples before n2 keep their bend
            // values.
            x4f = new double[] { n2, n2 + 1, positions.Count - 1 };
            y4f = new double[x4f.Length];
            for (int k = 0; k < x4f.Length; k++)
                y4f[k] = positions[(int)x4f[k]].AxisBend;

            IInterpolation spline2 = Interpolate.CubicSpline(x4f, y4f);
            for (int i = n2; i < positions.Count; ++i)
            {
                positions[i].AxisBend = spline2.Interpolate(i);
            }


            // G-code Clamping beam
            double rc = _design.Radius_Clampingbeam; // Clampingbeam
            PointD clampcenter = new PointD(-toolRadius, 0);
            double ulbr = _design.Radius_UpperBendingbeam; // Radius upper beam
            double rt = rc;      // Radius tool                
            double bt = toolRadius;        // Upper plate-
            double pt = pofThk;                // Bendthickness
            double kf = 0.5;                    // Bendfactor

            // Pivot p3 sits below the origin at negative Y. p5 lies above it by the clamp radius
            // plus half the thickness, so the arm v5 points up; the lower arm points down.
            PointD p3 = new PointD(_design.Radius_UpperBendingbeam + _design.Radius_Clampingbeam,
                -_design.Radius_UpperBendingbeam - pofThk - rc);

            PointD p5 = new PointD(_design.Radius_UpperBendingbeam + _design.Radius_Clampingbeam,
                p3.Y + rc + kf * pt);


            // Unlike the lower path, the rollover length here uses the clamping-beam radius rather
            // than a material bend radius.
            double s1 = (rt + kf * pt) * 2 * Math.PI * 150 / 360;

            double s2 = ulbr * 2 * Math.PI * 150 / 360;

            // Normal offset at 0°. At i = 0 the construction would give (−toolRadius, 0), matching
            // p0 before offsets.
            double sx = bt + rc + ulbr;

            if (bt < s1 + s2 - rc - ulbr)
            {
                rollOver = false;
                System.Diagnostics.Debug.WriteLine("No rollover because too small tool radius");
            }

            // Thickness of 1.6 or more, or a tool radius above 12, clears rollover here as in the
            // standard lower path.
            if (pofThk >= 1.6 || toolRadius > 12)
            {
                rollOver = false;
                System.Diagnostics.Debug.WriteLine("No rollover because pof thickness ({0}) or tool radius ({1})", pofThk, toolRadius);
            }

            Vector2D v5 = new Vector2D(p3, p5);

            // Samples from 1° to 165°, one per degree, with no 0° sample.
            var nos = 165; // Number of samples

            for (int i = 1; i <= nos; ++i)
            {
                double angle = MathUtil.Deg2Rad(i);

                p3 = new PointD(_design.Radius_UpperBendingbeam + _design.Radius_Clampingbeam,
                    -_design.Radius_UpperBendingbeam - pofThk - rc);

                p5 = new PointD(_design.Radius_UpperBendingbeam + _design.Radius_Clampingbeam,
                    p3.Y + rc + kf * pt);

                v5 = new Vector2D(p3, p5);

                // Rotate rotation point
                Vector2D u0 = VectorUtil.Rotate(v5, angle);

                // Normal to the u0
                Vector2D u0N = new Vector2D(-u0.Y, u0.X); // Normalized normal vector
                // The clamping-beam radius is stored on each arc sample as its radius.
                rt = rc; // tool position for bend calc

                // Calc tangent length
                double s11 = (rt + kf * pt) * 2 * Math.PI * i / 360;

                // Include pinch
                double s22 = 0;
                if (rollOver)
                    s22 = ulbr * 2 * Math.PI * i / 360;

                // Smart tool path sampling
                if (smartSampling)
                {
                    // Same S-curve as the lower paths, replacing the rollover term when the tool
                    // radius is 15 or more.
                    s22 = (Math.Atan((i - 70) / 12.0) + Math.PI / 2) * 0.8 - 0.136; ;
                    if (s22 < 0) s22 = 0;
                }

                // Remaining normal offset after subtracting the bend-side and beam-side arc
                // lengths.
                double rr = sx - s11 - s22;

                PointD pu0 = u0 + p3;

                PointD oo = rr * VectorUtil.Normalize(u0N) + pu0;

                PointD pr = (ulbr + (1 - kf) * pt) * VectorUtil.Normalize(u0) + oo;

                // Arc targets are t + i for i = 1..165, so they start at t + 1.
                BendingBeamPosition bbp = new BendingBeamPosition(t + i, pr.X + ox, pr.Y + oy, Material, rt, true);
                bbp.X_Sheet = pr.X + ox;
                bbp.Y_Sheet = pr.Y + oy;
                positions.Add(bbp);
            }

            // Copies into a new list, so positions itself is not changed when the lead-in is
            // inserted.
            var bps = new List<BendingBeamPosition>();
            bps.AddRange(positions);

            // 40-step lead-in from the bend start pose to the approach start. Its last point
            // duplicates the approach's first and is removed.
            var retPath = CreateLinearPathBySteps(bend_startPos, left, 40, true, -40);
            retPath.RemoveAt(retPath.Count - 1);
            bps.InsertRange(0, retPath);

            SetSpeed(bps);


            // Written to Upper.csv on every call. Any write error is swallowed inside
            // WritePointsToFile.
            WritePointsToFile(bps, @"C:\Temp\Upper.csv", ox, oy);

            return bps.ToArray();
        }



        /// <summary>
        /// Builds the upper path from two sweeps. A 0°–60° arc is built for a 1.5 radius, then the
        /// path jumps to the 60° sample of the full tool-radius arc and follows it to its end. The
        /// approach runs from the home pose to (−1.5, 3) and straight down to (−1.5, 0), both
        /// offset. No spline reshaping is applied, so the axis values are those each position
        /// holds.
        /// </summary>
        public BendingBeamPosition[] CreateToolPath_Upper2(bool isSimu, bool rollOver, double userDefinedToolRadius)
        {
            double toolRadius;
            double annotation = 0;
            if (userDefinedToolRadius > 0)
            {
                System.Diagnostics.Debug.WriteLine("CreateToolPath_Lower: User defined ToolRadius {0}", userDefinedToolRadius);
                toolRadius = userDefinedToolRadius;
            }
            else
            {
                System.Diagnostics.Debug.WriteLine("CreateToolPath_Lower: Standard material ToolRadius {0}", Material.MaterialBendInfo.ToolRadius);
                toolRadius = Material.MaterialBendInfo.ToolRadius;
            }

            double pofThk = Material.Thickness;
            double ox = MachineConfigService.Instance.UpperToolOffsetX + _design.clampOffsetX;
            double oy = MachineConfigService.Instance.UpperToolOffsetY;
            if (isSimu)
            {
                ox = 0;
                oy = 0;
            }

            if (toolRadius < 5)
                rollOver = false; // Too small bend radius (punch nose radius), use only pinch-poses

            double _angle = ClampingMotor.DistanceToOpeningAngle(Material.Thickness);

            List<BendingBeamPosition> positions = new List<BendingBeamPosition>();
            List<BendingBeamPosition> pos150 = new List<BendingBeamPosition>();
            List<BendingBeamPosition> posB2 = new List<BendingBeamPosition>();

            bend_home = MachineConfigService.Instance.UpperHomeBend;
            bend_min = -35;
            double x = 0.0;
            double y = 0.0;
            AxisToCoordinates_Upper(wedge_home, bend_min, ref x, ref y);
            PointD bend_startPos = new PointD(x, y);
            AxisToCoordinates_Upper(wedge_home, bend_home, ref x, ref y);
            PointD p3B = new PointD(x, y);

            AxisToCoordinates_Upper(0, bend_home, ref x, ref y);
            // Approach corners are fixed at X −1.5, the same radius the first sweep uses, so the
            // small sweep's 0° sample lands on p5B.
            PointD p5 = new PointD(-1.5 + ox, 3 + oy); // Punch Tip
            PointD p5B = new PointD(-1.5 + ox, 0 + oy); // Punch Tip

            Vector2D v3B = new Vector2D(p3B, p5);
            Vector2D v4B = new Vector2D(p5, p5B);

            int pp = 151; // Num of point
            double vlength = v3B.Length + v4B.Length;
            double sampleRate = vlength / (pp - 1);
            Vector2D u_v3B = VectorUtil.Normalize(v3B) * sampleRate;
            Vector2D u_v4B = VectorUtil.Normalize(v4B) * sampleRate;

            // Each leg's step is rescaled to leg length / rounded count, so both legs end exactly
            // on their corner points.
            int n1 = (int)Math.Round(v3B.Length / u_v3B.Length, MidpointRounding.AwayFromZero);
            u_v3B = VectorUtil.Normalize(v3B) * (v3B.Length / n1);
            int n2 = (int)Math.Round(v4B.Length / u_v4B.Length, MidpointRounding.AwayFromZero);
            u_v4B = VectorUtil.Normalize(v4B) * (v4B.Length / n2);

            PointD s = new PointD(p3B.X, p3B.Y);
            double t = 0;

            // Path (linear) no bend before 40 mm in slider travel, increasing speed

            for (int i = 0; i < n1; ++i)
            {
                positions.Add(new BendingBeamPosition(t, s.X, s.Y, Material, Material.MaterialBendInfo.GetBendRadius(0), true));
                s = u_v3B + s;
                t++;
            }

            for (int i = 0; i < n2; ++i)
            {
                positions.Add(new BendingBeamPosition(t, s.X, s.Y, Material, Material.MaterialBendInfo.GetBendRadius(0), true));
                s = u_v4B + s;
                t++;
            }

            // At most one point is added here, at p5B, because the two rounded counts sum to 149,
            // 150 or 151.
            if (positions.Count < pp)
            {
                positions.Add(new BendingBeamPosition(t, s.X, s.Y, Material, Material.MaterialBendInfo.GetBendRadius(0), true));
                t++;
            }

            // G-code Clamping beam
            double rc = _design.Radius_Clampingbeam; // Clampingbeam
            PointD clampcenter = new PointD(-toolRadius, 0);
            double ulbr = _design.Radius_UpperBendingbeam; // Radius upper beam
            double rt = rc;      // Radius tool                
            double bt = toolRadius;        // Upper plate-
            double pt = pofThk;                // Bendthickness
            double kf = 0.5;                    // Bendfactor

            PointD p3 = new PointD(_design.Radius_UpperBendingbeam + _design.Radius_Clampingbeam,
                -_design.Radius_UpperBendingbeam - pofThk - rc);

            PointD p5pB = new PointD(_design.Radius_UpperBendingbeam + _design.Radius_Clampingbeam,
                p3.Y + rc + kf * pt);



            double s1 = (rt + kf * pt) * 2 * Math.PI * 150 / 360;

            double s2 = ulbr * 2 * Math.PI * 150 / 360;

            double sx = bt + rc + ulbr;

            // Same rollover length check as the upper path, using the clamping-beam radius.
            if (bt < s1 + s2 - rc - ulbr)
            {
                rollOver = false;
                System.Diagnostics.Debug.WriteLine("No rollover because too small tool radius");
            }

            // The thickness limit here is 1.5, not 1.6.
            if (pofThk >= 1.5 || toolRadius > 12)
            {
                rollOver = false;
                System.Diagnostics.Debug.WriteLine("No rollover because pof thickness ({0}) or tool radius ({1})", pofThk, toolRadius);
            }


            Vector2D vv = new Vector2D(p3, p5pB);

            // 165 samples from 0° to 164° inclusive, kept apart in posB2. Their targets t + i are
            // provisional; the samples that are kept are renumbered later.
            var nos = 164; // Number of samples

            for (int i = 0; i <= nos; ++i)
            {
                double angle = MathUtil.Deg2Rad(i);

                p3 = new PointD(_design.Radius_UpperBendingbeam + _design.Radius_Clampingbeam,
                    -_design.Radius_UpperBendingbeam - pofThk - rc);

                p5pB = new PointD(_design.Radius_UpperBendingbeam + _design.Radius_Clampingbeam,
                    p3.Y + rc + kf * pt);

                vv = new Vector2D(p3, p5pB);

                // Rotate rotation point
                Vector2D u0 = VectorUtil.Rotate(vv, angle);

                // Normal to the u0
                Vector2D u0N = new Vector2D(-u0.Y, u0.X); // Normalized normal vector
                rt = rc; // tool position for bend calc

                // Calc tangent length
                double s11 = (rt + kf * pt) * 2 * Math.PI * i / 360;

                // Include pinch
                double s22 = 0;
                if (rollOver)
                    s22 = ulbr * 2 * Math.PI * i / 360;

                double rr = sx - s11 - s22;

                PointD pu0 = u0 + p3;

                PointD oo = rr * VectorUtil.Normalize(u0N) + pu0;

                PointD pr = (ulbr + (1 - kf) * pt) * VectorUtil.Normalize(u0) + oo;

                BendingBeamPosition bbp = new BendingBeamPosition(t + i / 1.0, pr.X + ox, pr.Y + oy, Material, rt, true);
                bbp.X_Sheet = pr.X + ox;
                bbp.Y_Sheet = pr.Y + oy;
                posB2.Add(bbp);
            }

            // G-code Clamping beam 150
            rc = _design.Radius_Clampingbeam; // Clampingbeam
            // Second sweep: the same arm and rollover rules, but with 1.5 as the tool radius, so
            // sx = 1.5 + clamp radius + beam radius.
            clampcenter = new PointD(-1.5, 0);
            ulbr = _design.Radius_UpperBendingbeam; // Radius upper beam
            rt = rc;
            bt = 1.5;        // Upper plate-
            pt = pofThk;                // Bendthickness
            kf = 0.5;                    // Bendfactor

            p3 = new PointD(_design.Radius_UpperBendingbeam + _design.Radius_Clampingbeam,
                -_design.Radius_UpperBendingbeam - pofThk - rc);

            p5pB = new PointD(_design.Radius_UpperBendingbeam + _design.Radius_Clampingbeam,
                p3.Y + rc + kf * pt);

            s1 = (rt + kf * pt) * 2 * Math.PI * 150 / 360;

            s2 = ulbr * 2 * Math.PI * 150 / 360;

            sx = bt + rc + ulbr;

            // rollOver may already be false from the first sweep. These checks can only clear it,
            // never set it again.
            if (bt < s1 + s2 - rc - ulbr)
            {
                rollOver = false;
                System.Diagnostics.Debug.WriteLine("No rollover because too small tool radius");
            }

            if (pofThk >= 1.5 || toolRadius > 12)
            {
                rollOver = false;
                System.Diagnostics.Debug.WriteLine("No rollover because pof thickness ({0}) or tool radius ({1})", pofThk, toolRadius);
            }

            vv = new Vector2D(p3, p5pB);

            // 61 samples from 0° to 60°. t is incremented before each, so the targets run
            // t+1..t+61 and t ends on the last one.
            nos = 60;

            for (int i = 0; i <= nos; ++i)
            {
                double angle = MathUtil.Deg2Rad(i);

                p3 = new PointD(_design.Radius_UpperBendingbeam + _design.Radius_Clampingbeam,
                    -_design.Radius_UpperBendingbeam - pofThk - rc);

                p5pB = new PointD(_design.Radius_UpperBendingbeam + _design.Radius_Clampingbeam,
                    p3.Y + rc + kf * pt);

                vv = new Vector2D(p3, p5pB);

                // Rotate rotation point
                Vector2D u0 = VectorUtil.Rotate(vv, angle);

                // Normal to the u0
                Vector2D u0N = new Vector2D(-u0.Y, u0.X); // Normalized normal vector
                rt = rc; // tool position for bend calc

                // Calc tangent length
                double s11 = (rt + kf * pt) * 2 * Math.PI * i / 360;

                // Include pinch
                double s22 = 0;
                if (rollOver)
                    s22 = ulbr * 2 * Math.PI * i / 360;

                double rr = sx - s11 - s22;

                PointD pu0 = u0 + p3;

                PointD oo = rr * VectorUtil.Normalize(u0N) + pu0;

                PointD pr = (ulbr + (1 - kf) * pt) * VectorUtil.Normalize(u0) + oo;

                t++;
                BendingBeamPosition bbp = new BendingBeamPosition(t, pr.X + ox, pr.Y + oy, Material, rt, true);
                bbp.X_Sheet = pr.X + ox;
                bbp.Y_Sheet = pr.Y + oy;
                pos150.Add(bbp);
            }

            // The small sweep follows the approach directly.
            for (int i = 0; i < pos150.Count; ++i)
            {
                positions.Add(pos150[i]);
            }

            var p150 = new PointD(pos150[pos150.Count - 1].X, pos150[pos150.Count - 1].Y);
            // The full-radius arc at 60°, where the path rejoins the large sweep.
            var p60 = new PointD(posB2[60].X, posB2[60].Y);

            var p60v = new Vector2D(p150, p60);
            var v3_u = VectorUtil.Normalize(v3B);

            int steps2 = (int)Math.Round(p60v.Length / v3_u.Length, MidpointRounding.AwayFromZero);
            var u60v3 = VectorUtil.Normalize(p60v) * (p60v.Length / steps2);

            s = u60v3 + p150;

            // The 60° point gets a target 20 beyond the end of the small sweep.
            t += 20;

            // Add the last position arc corresponding to 150 deg
            positions.Add(new BendingBeamPosition(t, p60.X, p60.Y, Material, Material.MaterialBendInfo.GetBendRadius(0), true));
            // Targets continue one per sample after the jump point.
            t++;

            // Entries from posB2[60] onward are renumbered consecutively. Since the loop starts at
            // 60, the 60° position appears twice in a row: once as the new point and once as
            // posB2[60].
            for (int i = 60; i < posB2.Count; ++i)
            {
                // Changes the shared posB2 instance, which is the same object placed in positions.
                posB2[i].TargetPosition = t;

                positions.Add(posB2[i]);


                t++;
            }

            // Appends the final sample object again, so the list momentarily ends with the same
            // instance twice.
            positions.Add(posB2[posB2.Count - 1]);

            // Truncates to 316 entries. With 151 approach points the list holds 151 + 61 + 1 + 105
            // + 1 = 319 here, so the last three are dropped: the repeated instance and the 164°
            // and 163° samples.
            positions.RemoveRange(316, positions.Count - 316);

            // Prints the target of each kept sample to the debug output before the lead-in is
            // added.
            for (int i = 0; i < positions.Count; ++i)
            {
                Debug.WriteLine(positions[i].TargetPosition);
            }

            // Lead-in to the approach start. Its duplicate last point is removed, giving targets
            // −39..−1.
            var retPath = CreateLinearPathBySteps(bend_startPos, p3B, 40, true, -40);
            retPath.RemoveAt(retPath.Count - 1);
            positions.InsertRange(0, retPath);

            SetSpeed(positions);

            // Written to Upper_SB.csv.
            WritePointsToFile(positions, @"C:\Temp\Upper_SB.csv", ox, oy);

            return positions.ToArray();
        }

        /// <summary>
        /// Upper path without a sweep. It approaches a pinch point p7, reshapes the wedge and bend
        /// values with splines, then runs straight to the offset origin in 164 steps. No tool
        /// radius or rollover is involved.
        /// </summary>
        public BendingBeamPosition[] CreateToolPath_X_Upper(bool isSimu)
        {
            double pofThk = Material.Thickness;
            double ox = MachineConfigService.Instance.UpperToolOffsetX + _design.clampOffsetX;
            double oy = MachineConfigService.Instance.UpperToolOffsetY;
            if (isSimu)
            {
                ox = 0;
                oy = 0;
            }

            List<BendingBeamPosition> positions = new List<BendingBeamPosition>();


            bend_home = MachineConfigService.Instance.UpperHomeBend;
            bend_min = -35;
            double x = 0.0;
            double y = 0.0;
            AxisToCoordinates_Upper(wedge_home, bend_min, ref x, ref y);
            PointD bend_startPos = new PointD(x, y);
            AxisToCoordinates_Upper(wedge_home, bend_home, ref x, ref y);
            PointD p3_pos = new PointD(x, y);
            AxisToCoordinates_Upper(0, bend_home, ref x, ref y);
            PointD p5 = new PointD(x, y); // Punch Tip

            // PinchStartPos is clamped to [−16, −5]. For example, −20 becomes −16 and 0 becomes
            // −5. p7 sits 4 above the offset origin at that X.
            double xx = MachineConfigService.Instance.ConfigData.UpperBending.PinchStartPos;
            if (xx < -16)
                xx = -16;
            if (xx > -5)
                xx = -5;


            PointD p7 = new PointD(xx + ox, 4 + oy); // Punch Tip   0

            Vector2D v3_p5pos = new Vector2D(p3_pos, p5);
            Vector2D v5_p7 = new Vector2D(p5, p7);



            int pp = 151; // Num of point
            double vlength = v3_p5pos.Length + v5_p7.Length;
            double sampleRate = vlength / (pp - 1);
            Vector2D u_v2 = VectorUtil.Normalize(v3_p5pos) * sampleRate;
            Vector2D u_v3 = VectorUtil.Normalize(v5_p7) * sampleRate;

            // Whole-step resampling of the two legs, as in the other approach builders.
            int n1 = (int)Math.Round(v3_p5pos.Length / u_v2.Length, MidpointRounding.AwayFromZero);
            u_v2 = VectorUtil.Normalize(v3_p5pos) * (v3_p5pos.Length / n1);
            int n2 = (int)Math.Round(v5_p7.Length / u_v3.Length, MidpointRounding.AwayFromZero);
            u_v3 = VectorUtil.Normalize(v5_p7) * (v5_p7.Length / n2);


            PointD s = new PointD(p3_pos.X, p3_pos.Y);
            // last tracks the most recently added approach point, so the final run starts exactly
            // where the approach stops.
            PointD last = p7;
            double t = 0;

            // Path (linear) no bend before 40 mm in slider travel, increasing speed
            for (int i = 0; i < n1; ++i)
            {
                positions.Add(new BendingBeamPosition(t, s.X, s.Y, Material, Material.MaterialBendInfo.GetBendRadius(0), true));
                last = s;
                s = u_v2 + s;
                t++;
            }

            for (int i = 0; i < n2; ++i)
            {
                positions.Add(new BendingBeamPosition(t, s.X, s.Y, Material, Material.MaterialBendInfo.GetBendRadius(0), true));
                last = s;
                s = u_v3 + s;
                t++;
            }

            if (positions.Count < pp)
            {
                positions.Add(new BendingBeamPosition(t, s.X, s.Y, Material, Material.MaterialBendInfo.GetBendRadius(0), true));
                last = s;
                t++;
            }

            // The middle knot is pinned at index 140 with wedge value 18 instead of that sample's
            // own value, so the smoothed wedge passes through 18 there. With 150 or 151 approach
            // points, index 140 is interior.
            double[] x4f = { 0, 140, positions.Count - 1 };
            double[] y4f = new double[x4f.Length];

            for (int k = 0; k < x4f.Length; k++)
                y4f[k] = positions[(int)x4f[k]].AxisWedge;

            y4f[1] = 18;

            IInterpolation spline1 = Interpolate.CubicSpline(x4f, y4f);

            // First index whose smoothed wedge exceeds −16, with 0 meaning 'not found'.
            n2 = 0; // n2 = index to the end of the S
            for (int i = 0; i < positions.Count; ++i)
            {
                positions[i].AxisWedge = spline1.Interpolate(i);
                if (positions[i].AxisWedge > -16 && n2 == 0)
                {
                    n2 = i;// -> index to the end of the S
                }
            }


            // Bend spline from n2 and n2+1 to the last point. Earlier samples keep their bend
            // values.
            x4f = new double[] { n2, n2 + 1, positions.Count - 1 };
            y4f = new double[x4f.Length];
            for (int k = 0; k < x4f.Length; k++)
                y4f[k] = positions[(int)x4f[k]].AxisBend;

            IInterpolation spline2 = Interpolate.CubicSpline(x4f, y4f);
            for (int i = n2; i < positions.Count; ++i)
            {
                positions[i].AxisBend = spline2.Interpolate(i);
            }

            // t here equals the approach point count, one past its last target.
            Debug.WriteLine("Positions upper: {0}", t);

            // The run ends at the offset origin. The step is distance / 164; the first added point
            // is last plus one step, and the 164th is exactly s5f.
            var s5f = new PointD(0 + ox, 0 + oy);
            var tempPath = new Vector2D(last, s5f);

            int steps = 164;

            var len = tempPath.Length / steps;

            var v = VectorUtil.Normalize(tempPath) * len;

            s = v + last;
            for (int i = 0; i < steps; ++i)
            {
                // Targets continue from t, one past the last approach target, with no gap.
                positions.Add(new BendingBeamPosition(t, s.X, s.Y, Material, Material.MaterialBendInfo.GetBendRadius(0), true));
                s = v + s;
                t++;
            }

            // Lead-in to the approach start, with its duplicate end removed.
            var retPath = CreateLinearPathBySteps(bend_startPos, p3_pos, 40, true, -40);
            retPath.RemoveAt(retPath.Count - 1);
            positions.InsertRange(0, retPath);

            SetSpeed(positions);


            // Written to XUpper.csv.
            WritePointsToFile(positions, @"C:\Temp\XUpper.csv", ox, oy);

            return positions.ToArray();
        }

        /// <summary>
        /// Lower counterpart of CreateToolPath_Upper2. It approaches (−1.5, −3) and then moves up
        /// to (−1.5, 0), runs a 0°–60° sweep for radius 1.5, and jumps to the 60° sample of the
        /// full tool-radius sweep. It follows that sweep to its end and cuts the list to 316
        /// entries before adding the lead-in.
        /// </summary>
        public BendingBeamPosition[] CreateToolPath_Lower2(bool isSimu, bool rollOver, double userDefinedToolRadius)
        {
            double toolRadius;

            if (userDefinedToolRadius > 0)
            {
                System.Diagnostics.Debug.WriteLine("CreateToolPath_Lower: User defined ToolRadius {0}", userDefinedToolRadius);
                toolRadius = userDefinedToolRadius;
            }
            else
            {
                System.Diagnostics.Debug.WriteLine("CreateToolPath_Lower: Standard material ToolRadius {0}", Material.MaterialBendInfo.ToolRadius);
                toolRadius = Material.MaterialBendInfo.ToolRadius;
            }

            double pofThk = Material.Thickness;

            double ox = MachineConfigService.Instance.LowerToolOffsetX + _design.clampOffsetX;
            double oy = MachineConfigService.Instance.LowerToolOffsetY;

            if (isSimu)
            {
                ox = 0;
                oy = 0;
            }

            if (toolRadius < 5)
                rollOver = false; // Too small bend radius (punch nose radius), use only pinch-poses

            List<BendingBeamPosition> poss = new List<BendingBeamPosition>();
            List<BendingBeamPosition> pos150 = new List<BendingBeamPosition>();
            List<BendingBeamPosition> posP2 = new List<BendingBeamPosition>();

            bend_home = MachineConfigService.Instance.LowerHomeBend;
            bend_min = -35;
            double x = 0.0;
            double y = 0.0;
            AxisToCoordinates_Lower(wedge_home, bend_min, ref x, ref y);
            PointD bend_startPos = new PointD(x, y);
            AxisToCoordinates_Lower(wedge_home, bend_home, ref x, ref y);
            PointD p4B = new PointD(x, y);

            if (toolRadius < 6)
                AxisToCoordinates_Lower(0, bend_home, ref x, ref y);
            else
                AxisToCoordinates_Lower(-3, bend_home, ref x, ref y);
            // Approach corners are fixed at X −1.5, with the first below the origin for the lower
            // beam.
            PointD p5 = new PointD(-1.5 + ox, -3 + oy); // Punch Tip
            PointD p5BB = new PointD(-1.5 + ox, 0 + oy); // Punch Tip

            Vector2D v4B = new Vector2D(p4B, p5);
            Vector2D v5pB = new Vector2D(p5, p5BB);


            int pp = 151; // Num of point
            double vlength = v4B.Length + v5pB.Length;
            double sampleRate = vlength / (pp - 1);
            Vector2D u_v4B = VectorUtil.Normalize(v4B) * sampleRate;
            Vector2D u_v5pB = VectorUtil.Normalize(v5pB) * sampleRate;

            // Each leg's step becomes leg length / rounded count, so the approach ends on p5BB.
            int n1 = (int)Math.Round(v4B.Length / u_v4B.Length, MidpointRounding.AwayFromZero);
            u_v4B = VectorUtil.Normalize(v4B) * (v4B.Length / n1);
            int n2 = (int)Math.Round(v5pB.Length / u_v5pB.Length, MidpointRounding.AwayFromZero);
            u_v5pB = VectorUtil.Normalize(v5pB) * (v5pB.Length / n2);


            PointD ss = new PointD(p4B.X, p4B.Y);
            double tt = 0;

            // Path (linear) no bend before 40 mm in slider travel, increasing speed

            for (int i = 0; i < n1; ++i)
            {
                poss.Add(new BendingBeamPosition(tt, ss.X, ss.Y, Material, Material.MaterialBendInfo.GetBendRadius(0), false));
                ss = u_v4B + ss;
                tt++;
            }

            for (int i = 0; i < n2; ++i)
            {
                poss.Add(new BendingBeamPosition(tt, ss.X, ss.Y, Material, Material.MaterialBendInfo.GetBendRadius(0), false));
                ss = u_v5pB + ss;
                tt++;
            }

            // Adds at most one final point, at p5BB.
            if (poss.Count < pp)
            {
                poss.Add(new BendingBeamPosition(tt, ss.X, ss.Y, Material, Material.MaterialBendInfo.GetBendRadius(0), false));
                tt++;
            }



            // G-code Clamping beam
            double rc = _design.Radius_Clampingbeam; // Clampingbeam
            PointD clampcenter = new PointD(-toolRadius, 0);
            double rbr = _design.Radius_LowerBendingbeam;  // Radius slide right
            // The bend radius at 150 feeds only the rollover length s1 of the first sweep.
            double br = Material.MaterialBendInfo.GetBendRadius(150); // Bend radius
            double upla = toolRadius;            // Upper plate-
            double btt = pofThk;                // Bendthickness
            double ax = 0.5;                    // Bendfactor

            PointD brp = new PointD(_design.Radius_LowerBendingbeam + _design.Radius_Clampingbeam,
                _design.Radius_LowerBendingbeam + pofThk + rc);

            PointD rp = new PointD(_design.Radius_LowerBendingbeam + _design.Radius_Clampingbeam,
                brp.Y - rc - ax * btt);


            double s1 = (br + ax * btt) * 2 * Math.PI * 150 / 360;

            double s2 = rbr * 2 * Math.PI * 150 / 360;

            double sx = upla + rc + rbr;

            if (upla < s1 + s2 - rc - rbr)
            {
                rollOver = false;
                System.Diagnostics.Debug.WriteLine("No rollover because too small tool radius");
            }

            // The thickness limit for rollover is 1.5 here.
            if (pofThk >= 1.5 || toolRadius > 12)
            {
                rollOver = false;
                System.Diagnostics.Debug.WriteLine("No rollover because pof thickness ({0}) or tool radius ({1})", pofThk, toolRadius);
            }



            Vector2D vv = new Vector2D(brp, rp);

            // 165 samples, 0°–164°, kept in posP2 with provisional targets tt + i.
            var nos = 164; // Number of samples

            for (int i = 0; i <= nos; ++i)
            {
                double angle = MathUtil.Deg2Rad(i);
                brp = new PointD(_design.Radius_LowerBendingbeam + _design.Radius_Clampingbeam,
                    _design.Radius_LowerBendingbeam + pofThk + rc);

                rp = new PointD(_design.Radius_LowerBendingbeam + _design.Radius_Clampingbeam,
                    brp.Y - rc - ax * btt);

                vv = new Vector2D(brp, rp);

                // Rotate rotation point
                Vector2D u0 = VectorUtil.Rotate(vv, -angle);

                // Actual bendline is normal to the vector u0' has direction towards top
                Vector2D u0N = new Vector2D(u0.Y, -u0.X); // Normalized normal vector

                // Bendweader Thickness position
                br = rc;

                // Calc tangent length
                double s11 = (br + ax * btt) * 2 * Math.PI * i / 360;

                // Include Pinch angle
                double s22 = 0;
                if (rollOver)
                    s22 = rbr * 2 * Math.PI * i / 360;

                double rr = sx - s11 - s22;

                PointD pu0 = u0 + brp;
                PointD oo = rr * VectorUtil.Normalize(u0N) + pu0;

                PointD pr = (rbr + (1 - ax) * btt) * VectorUtil.Normalize(u0) + oo;

                double s44 = pr.X;

                BendingBeamPosition bbp = new BendingBeamPosition(tt + i / 1.0, s44 + ox, pr.Y + oy, Material, br, false);
                bbp.X_Sheet = pr.X + ox;
                bbp.Y_Sheet = pr.Y + oy;
                posP2.Add(bbp);
            }


            // G-code Clamping beam 150

            rc = _design.Radius_Clampingbeam; // Clampingbeam
            // Second sweep with 1.5 as the tool radius. Its sx is 1.5 + clamp radius + beam
            // radius.
            clampcenter = new PointD(-1.5, 0);
            rbr = _design.Radius_LowerBendingbeam;  // Radius slide right
            br = Material.MaterialBendInfo.GetBendRadius(150); // Bend radius
            upla = 1.5;            // Upper plate-
            btt = pofThk;                // Bendthickness
            ax = 0.5;                    // Bendfactor

            brp = new PointD(_design.Radius_LowerBendingbeam + _design.Radius_Clampingbeam,
                _design.Radius_LowerBendingbeam + pofThk + rc);

            rp = new PointD(_design.Radius_LowerBendingbeam + _design.Radius_Clampingbeam,
                brp.Y - rc - ax * btt);

            s1 = (br + ax * btt) * 2 * Math.PI * 150 / 360;

            s2 = rbr * 2 * Math.PI * 150 / 360;

            sx = upla + rc + rbr;

            // Only the length check is repeated here. The sweep below never reads rollOver.
            if (upla < s1 + s2 - rc - rbr)
            {
                rollOver = false;
                System.Diagnostics.Debug.WriteLine("No rollover because too small tool radius");
            }


            vv = new Vector2D(brp, rp);

            nos = 60;

            for (int i = 0; i <= nos; ++i)
            {
                double angle = MathUtil.Deg2Rad(i);
                // This sweep builds its arm with 1.5 in place of the clamp radius, so the arm is
                // 1.5 plus half the thickness. At 0° it still lands on (−1.5, 0): X = rbr + Rc −
                // sx = −1.5 and Y = rbr + t/2 − (rbr + t/2) = 0.
                brp = new PointD(_design.Radius_LowerBendingbeam + _design.Radius_Clampingbeam,
                    _design.Radius_LowerBendingbeam + pofThk + 1.5);

                rp = new PointD(_design.Radius_LowerBendingbeam + _design.Radius_Clampingbeam,
                    brp.Y - 1.5 - ax * btt);

                vv = new Vector2D(brp, rp);

                // Rotate rotation point
                Vector2D u0 = VectorUtil.Rotate(vv, -angle);

                // Actual bendline is normal to the vector u0' has direction towards top
                Vector2D u0N = new Vector2D(u0.Y, -u0.X); // Normalized normal vector

                // Bendweader Thickness position
                br = rc;

                // Calc tangent length
                double s11 = (br + ax * btt) * 2 * Math.PI * i / 360;

                // Include Pinch angle
                double s22 = 0;

                // s22 stays 0 in this sweep whatever rollOver is, so only the bend-side arc s11
                // shrinks rr.
                double rr = sx - s11 - s22;

                PointD pu0 = u0 + brp;
                PointD oo = rr * VectorUtil.Normalize(u0N) + pu0;

                PointD pr = (rbr + (1 - ax) * btt) * VectorUtil.Normalize(u0) + oo;


                double s44 = pr.X;

                // Incremented before each sample, so the targets run tt+1..tt+61.
                tt++;
                BendingBeamPosition bbp = new BendingBeamPosition(tt / 1.0, s44 + ox, pr.Y + oy, Material, br, false);
                bbp.X_Sheet = pr.X + ox;
                bbp.Y_Sheet = pr.Y + oy;
                pos150.Add(bbp);
            }

            for (int i = 0; i < pos150.Count; ++i)
            {
                poss.Add(pos150[i]);
            }

            var p150 = new PointD(pos150[pos150.Count - 1].X, pos150[pos150.Count - 1].Y);
            // The full-radius sweep at 60°, where the path rejoins it.
            var p151 = new PointD(posP2[60].X, posP2[60].Y);

            var pp2 = new Vector2D(p150, p151);
            var v3 = VectorUtil.Normalize(v4B);

            int steps2 = (int)Math.Round(pp2.Length / v3.Length, MidpointRounding.AwayFromZero);
            var up2v3 = VectorUtil.Normalize(pp2) * (pp2.Length / steps2);

            ss = up2v3 + p150;

            // The 60° point gets a target 20 beyond the end of the small sweep.
            tt += 20;

            // Add the last position arc corresponding to 150 deg
            poss.Add(new BendingBeamPosition(tt, p151.X, p151.Y, Material, Material.MaterialBendInfo.GetBendRadius(0), false));
            tt++;

            // Both TargetPosition and ScaledTargetPosition are renumbered here; the upper variant
            // sets only TargetPosition. The loop starts at 60, so the 60° position appears twice
            // in a row.
            for (int i = 60; i < posP2.Count; ++i)
            {
                posP2[i].TargetPosition = tt;
                posP2[i].ScaledTargetPosition = tt;
                poss.Add(posP2[i]);
                tt++;
            }

            // Appends the last sample object a second time.
            poss.Add(posP2[posP2.Count - 1]);

            // Truncates to 316 entries. With 151 approach points that is 319 − 3, dropping the
            // repeated instance and the 164° and 163° samples.
            poss.RemoveRange(316, poss.Count - 316);

            // Lead-in to the approach start. Its last point duplicates the approach's first and is
            // removed.
            var lastBend = CreateLinearPathBySteps(bend_startPos, p4B, 40, false, -40);
            lastBend.RemoveAt(lastBend.Count - 1);
            poss.InsertRange(0, lastBend);
            
            SetSpeed(poss);


            // Written to Lower_SB.csv.
            WritePointsToFile(poss, @"C:\Temp\Lower_SB.csv", ox, oy);

            return poss.ToArray();
        }

        /// <summary>
        /// Always returns an empty array.
        /// </summary>
        public BendingBeamPosition[] CreateToolPath_X_Lower(bool isSimu)
        {
            List<BendingBeamPosition> positions = new List<BendingBeamPosition>();

            return positions.ToArray();
        }

        /// <summary>
        /// Writes one CSV row per point with ten invariant-culture columns: target, bend axis,
        /// wedge axis, X, Y, X and Y minus the offsets, bend speed, wedge speed and scaled target.
        /// File.CreateText replaces any existing file. Every exception is caught and dropped, so a
        /// missing folder or locked file does not stop path generation.
        /// </summary>
        private void WritePointsToFile(List<BendingBeamPosition> points, string fileName, double ox, double oy)
        {
            try
            {
                using (StreamWriter sw = File.CreateText(fileName))
                {
                    foreach (var p in points)
                    {
                        sw.WriteLine(string.Join(",", new[]{p.TargetPosition.ToString(CultureInfo.InvariantCulture), 
                            p.AxisBend.ToString(CultureInfo.InvariantCulture), 
                            p.AxisWedge.ToString(CultureInfo.InvariantCulture),
                            p.X.ToString(CultureInfo.InvariantCulture),
                            p.Y.ToString(CultureInfo.InvariantCulture),
                            (p.X-ox).ToString(CultureInfo.InvariantCulture),
                            (p.Y-oy).ToString(CultureInfo.InvariantCulture),
                            p.SpeedBend.ToString(CultureInfo.InvariantCulture),
                            p.SpeedWedge.ToString(CultureInfo.InvariantCulture),
                            p.ScaledTargetPosition.ToString(CultureInfo.InvariantCulture)
                        }));
                    }
                }
            } catch { }
        }

        /// <summary>
        /// Stores each step's axis change, previous minus current and rounded to three decimals, on
        /// the later point. The first point keeps whatever speeds it had. Example: a wedge of −20.0
        /// followed by −19.5 gives SpeedWedge −0.5 on the second point. Values are per sample, so
        /// target gaps in the two-sweep paths do not scale them.
        /// </summary>
        private void SetSpeed(List<BendingBeamPosition> points)
        {
            for (int i = 1; i < points.Count; ++i)
            {
                points[i].SpeedWedge = Math.Round(points[i - 1].AxisWedge - points[i].AxisWedge, 3);
                points[i].SpeedBend = Math.Round(points[i - 1].AxisBend - points[i].AxisBend, 3);
            }
        }
    }
}
