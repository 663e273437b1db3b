using System;
using System.IO;
using Seltevik.Config;
using Newtonsoft.Json;
using Serilog;
using MathNet.Numerics;
using MathNet.Numerics.Interpolation;
using Seltevik.Core.Util;
using System.Globalization;

namespace Seltevik.Simulation.Util
{
    public class ClampingMotor
    {
        private static string ConfigFileName = "clamping_motor.config";
        private static ILogger logger = Log.ForContext<ClampingMotor>();

        private static MechDesignData _design = MechDesignData.GetDesignData();
        private static IInterpolation linearAngle2Dist;
        private static IInterpolation linearDist2Angle;
        /// <summary>
        /// Twice the clamp beam radius minus the vertical gap between the clamp positions. For
        /// example, radius 20 and gap 30 give 10. It is added in DistanceToAngle and subtracted in
        /// AngleToDistance, so both conversions share the same zero distance.
        /// </summary>
        private static double overlap = 2.0 * _design.Radius_Clampingbeam - (_design.UpperClampPosition.Y-_design.LowerClampPosition.Y);


        // Zum Anlegen der Kurve startet der Anschwenkwinkel bei 90° (siehe AngleToDistance). Ab hier ist die Drehung des H4-Punktes 
        // sehr gering, so daß viele verschiedene Winkel immer wieder die gleiche Entfernung ergeben. Deshalb die Kurve bis zu 89° anlegen
        // und die Interpolation nicht stetig bis zu einer Entfernung von 600 durchführen, sondern eine eigene Interpolation für den Bereich >=15° nehmen!
        private static double[][] angle2dist = new double[][]
        {                                           
            new double[]   { 89,   100,   110,    120,    130,    140,   150,    160,    170,    180    },
            new double[]   { 15.0, 24.8,  36.5,   50.9,   67.8,   86.9,  107.5,  128.8,  149.6,  168.8  }
        };

        public static void SaveToFile()
        {
            // Convert Array of Arrays of double to JSON with Newtonsoft
            string cfg = JsonConvert.SerializeObject(angle2dist, new JsonSerializerSettings
            {
                Formatting = Formatting.Indented,
                Culture = CultureInfo.InvariantCulture
            });
            string pathName = Path.Combine(PathSettings.MachineConfigPath, ConfigFileName);
            File.WriteAllText(pathName, cfg);
        }
        /// <summary>
        /// The table is replaced only if the file exists and parses. Errors are only logged and the
        /// previous table stays. Interpolations already built on first use keep the table they were
        /// built from.
        /// </summary>
        public static void LoadFromFile()
        {
            try
            {
                string pathName = Path.Combine(PathSettings.MachineConfigPath, ConfigFileName);
                if (File.Exists(pathName))
                {
                    logger.Information("Clamping config file detected ({0} - try loading !!!", pathName);
                    string cfg = File.ReadAllText(pathName);
                    double[][] loadAngle2dist = JsonConvert.DeserializeObject<double[][]>(cfg, new JsonSerializerSettings
                    {
                        Formatting = Formatting.Indented,
                        Culture = CultureInfo.InvariantCulture
                    });
                    angle2dist = loadAngle2dist;
                }
            }
            catch (Exception ex)
            {
                logger.Error("Cannot load clamping config file");
                logger.Error(ex.Message);
            }
        }

        /// <summary>
        /// Refresh clamp2beam : Umwandeln gemessene Entfernung in den Anschwenkwinkel
        /// </summary>
        /// <param name="distance">gemessene Entfernung in mm</param>
        /// <param name="retDegree">Rückgabe (bool) der Websocket-Message kann IMMER nur in GRAD erfolgen</param>
        public static double DistanceToAngle(double distance, bool retDegree)
        {
            try
            { 
                // Umrechnen vermessene Distanz [mm] in Anschwenkwinkel [Grad]
                if (distance < 0) return 0;
                // Above 15 mm the table is used, since its first pair maps 89° to 15 mm. At or
                // below 15 mm the linkage geometry is used.
                if (distance > 15)
                {
                    // die Entfernungs-Interpolation bis zu 600mm verursacht auf den Bereich <15 recht große Ungenauigkeiten, deshalb eigene Interpolation <=15
                    if (linearDist2Angle == null)
                        linearDist2Angle = Interpolate.Linear(angle2dist[1], angle2dist[0]);

                    // For example, 30 mm lies between 24.8 mm (100°) and 36.5 mm (110°), giving
                    // 100 + 10·5.2/11.7 ≈ 104.4°.
                    double ang = linearDist2Angle.Interpolate(distance);
                    // Table values are in degrees, so they are converted only when radians are
                    // requested.
                    if (!retDegree)
                        ang = MathUtil.Deg2Rad(ang);
                    return ang;
                }
                // H4 is raised by the measured distance plus the overlap. The angle at F3 is then
                // carried through the linkage: F3-H3, l4 onto circle F2, and l2 onto circle F1.
                PointD anschwenkCenter = new PointD(_design.H4.X, _design.H4.Y + distance + overlap);
                // Erste Linie anlegen
                LineSegment baseLine = new LineSegment(_design.F3, _design.H4);

                // Zweite Linie anlegen
                LineSegment anschwenkLine = new LineSegment(_design.F3, anschwenkCenter);

                // Berechne den Winkel zwischen der ersten und der zweiten Linie
                double anschwenkAngle = baseLine.AngleBetweenDir(anschwenkLine);

                LineSegment da_base = new LineSegment(_design.F3, _design.H3);
                da_base.RotateStartPoint(anschwenkAngle);
                Circle c4 = new Circle(da_base.End, _design.l4);
                // The index picks one of the two circle intersections, which selects the branch of
                // the linkage.
                PointD[] ss = c4.IntersectWith(_design.CircleF2);
                PointD H2 = ss[0];
                Circle cH2 = new Circle(H2, _design.l2);
                PointD[] ss2 = cH2.IntersectWith(_design.CircleF1);
                LineSegment F1H1 = new LineSegment(_design.F1, _design.H1);
                LineSegment f1h2 = new LineSegment(_design.F1, ss2[1]);
                double hband = F1H1.AngleBetweenDir(f1h2);
                if (retDegree) hband = MathUtil.Rad2Deg(hband);
                
                // The sign is flipped to match AngleToDistance, which rotates F1-H1 by the negated
                // angle.
                return -hband;
            }
            catch (Exception ex)
            {
                // Errors are logged and then rethrown, so callers still have to handle them.
                logger.Error(ex.Message);
                throw;
            }
        }
        /// <summary>
        /// Returns only the swivel angle at F3, in the same unit that DistanceToAngle converts with
        /// Rad2Deg. A negative distance gives 0.
        /// </summary>
        public static double DistanceToOpeningAngle(double distance)
        {
            if (distance < 0) return 0;
            PointD anschwenkCenter = new PointD(_design.H4.X, _design.H4.Y + distance + overlap);
            // Erste Linie anlegen
            LineSegment baseLine = new LineSegment(_design.F3, _design.H4);

            // Zweite Linie anlegen
            LineSegment anschwenkLine = new LineSegment(_design.F3, anschwenkCenter);

            // Berechne den Winkel zwischen der ersten und der zweiten Linie
            double anschwenkAngle = baseLine.AngleBetweenDir(anschwenkLine);

            return anschwenkAngle;
        }



        /// <summary>
        /// Refresh beam2clamp : Umwandeln Anschwenkwinkel in Entfernung, in welcher der Messtaster den Balken messen wird
        /// </summary>
        /// <param name="angle">Anschwenkwinkel aus der Biegesimulation</param>
        /// <returns>Entfernung in mm, ab wann der Messtaster den Balken berührt</returns>
        public static double AngleToDistance(double angle, bool isDegree = false)
        {
            try
            {
                // Umrechnen Anschwenkwinkel [rad o. Grad?] in vermessene Distanz [mm]

                double angle2 = angle;
                // The input is treated as radians unless isDegree is set. Degrees are needed here
                // only to choose between the table and the geometry.
                if (!isDegree)
                {
                    angle2 = MathUtil.Rad2Deg(angle2);
                }
                // Interpolation für angle > 89
                if (angle2 > 89)
                {
                    if (linearAngle2Dist == null)
                        linearAngle2Dist = Interpolate.Linear(angle2dist[0], angle2dist[1]);

                    double d = linearAngle2Dist.Interpolate(angle2);
                    return d;
                }
                // The geometric path works in radians, so a degree input is converted back.
                if (isDegree) angle = MathUtil.Deg2Rad(angle);


                LineSegment baselineRotated = new LineSegment(_design.F1, _design.H1);
                baselineRotated.RotateStartPoint(-angle);

                Circle cd1 = new Circle(baselineRotated.End, _design.l2);
                PointD[] ppp = _design.CircleF2.IntersectWith(cd1);
                PointD anschwenkCenter = ppp[1];
                Circle cd2 = new Circle(anschwenkCenter, _design.l4);
                PointD[] ppp2 = _design.CircleF3.IntersectWith(cd2);
                PointD anschwenkPoint = ppp2[0];

                LineSegment baseLine = new LineSegment(_design.F3, _design.H3);
                LineSegment anschwenkLine = new LineSegment(_design.F3, anschwenkPoint);
                double anschwenkAngle = baseLine.AngleBetweenDir(anschwenkLine);

                LineSegment h4_rotated = new LineSegment(_design.F3, _design.H4);
                h4_rotated.RotateStartPoint(anschwenkAngle);


                // Inverse of DistanceToAngle: the rise of H4 minus the overlap.
                return h4_rotated.End.Y - _design.H4.Y - overlap;
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message);
                throw;
            }
        }
    }
}
