using System;
using System.Collections.Generic;
using Seltevik.Config;
using Seltevik.PLC.CLI;
using Seltevik.PLC.Data;
using Seltevik.Simulation.Util;

namespace Seltevik.App.Core
{
    public partial class CommandFactory
    {
        // path and tool radius selected on the lower [0] and upper [1] beam
        private readonly BendPathType?[] selectedPath = new BendPathType?[2];
        private readonly double[] selectedToolRadius = new double[2];

        /// <summary>
        /// Bends one edge: the lower beam bends up, the upper beam bends down while the other beam waits in park position
        /// </summary>
        public void Bend(double angle, double overbend, ProfileExecutingStep data)
        {
            // The path change for the bending beam is queued before the bend, so the beam is on
            // the right path when the bend command runs.
            CheckBendingBeam(data);

            // Beam position is 150 plus the bend angle. Overbend is added only above 1°, and the
            // result is capped at 305. For example, 90° with overbend 3 gives 243, and 0.5° gives
            // 150.5.
            double a = 150.0 + Math.Abs(angle);
            if (Math.Abs(angle) > 1)
                a += overbend;
            if (a > 305)
                a = 305;

            // An up bend moves the lower beam to a while the upper beam goes to its park position.
            // A down bend is the mirror case.
            if (data.IsUp)
            {
                AddSyncUpBend(a, MachineConfigService.Instance.UpperParkPosition, BendSpeedBendingL, LowerBendStart);
                lowerBeamPos = a;
                lowerBeamUsed = true;
            }
            else
            {
                AddSyncDownBend(a, MachineConfigService.Instance.LowerParkPosition, BendSpeedBendingU);
                upperBeamPos = a;
                upperBeamUsed = true;
            }

            // Only the magnitude is kept; the direction is stored separately.
            lastBend = Math.Abs(angle);
            lastBendDirection = data.IsUp ? BendDirection.Up : BendDirection.Down;
            wasPress = false;
            wasPinch = false;
        }

        /// <summary>
        /// Selects the bend path of a beam when it differs from the one selected before (or when forced);
        /// with a start position the beam moves there after the change
        /// </summary>
        private void CheckToolRadius(BendCheekPosition pos, BendPathType pathType, double toolRadius, bool force = false, double startPosition = 0)
        {
            // The enum value is used as an index into the two-slot arrays, so it must be 0 (lower)
            // or 1 (upper).
            int beam = (int)pos;
            // A beam that was cammed in but has no recorded path counts as being on the standard
            // path with its cam-in radius. A matching request then adds no command.
            if (selectedPath[beam] == null && (pos == BendCheekPosition.Lower ? lowerBeamUsed : upperBeamUsed))
            {
                // the beam bends on the standard path of the tool it was cammed in with
                selectedPath[beam] = BendPathType.Standard;
                selectedToolRadius[beam] = pos == BendCheekPosition.Lower ? lowerToolRadius : upperToolRadius;
            }
            // Radii are compared for exact equality. With force set, the change is always queued.
            if (!force && selectedPath[beam] == pathType && selectedToolRadius[beam] == toolRadius)
                return;

            Command cmd = new CommandBendingChangePath(pos, pathType, toolRadius, Material.Thickness, 1.5);
            Commands.Add(cmd);
            selectedPath[beam] = pathType;
            selectedToolRadius[beam] = toolRadius;

            // A start position of 0 or below adds no move, and the tracked beam position stays as
            // it was.
            if (startPosition > 0)
            {
                cmd = new CommandBendingMoveC(beam, startPosition, pos == BendCheekPosition.Lower ? BendSpeedMoveSyncL : BendSpeedMoveSyncU);
                Commands.Add(cmd);
                if (pos == BendCheekPosition.Lower)
                    lowerBeamPos = startPosition;
                else
                    upperBeamPos = startPosition;
            }
        }

        /// <summary>
        /// Finger corrections of the grippers: the reference point of the piece a gripper holds
        /// (pieces of SheetLength side by side) plus the conicity along the piece
        /// </summary>
        public double[] GetConicityFingerPos(double referencePoint, double referencePoint2, double referencePoint3)
        {
            // Ten corrections, one per GripperDist entry. The constructor fills only eight, so the
            // last two sit at 0 and use the first reference point.
            double[] corr = new double[10];
            for (int i = 0; i < corr.Length; ++i)
            {
                double x = GripperDist[i];
                // Index of the piece under this gripper. With SheetLength 1000, a gripper at 2350
                // is on piece 2 at offset 350. A zero or negative SheetLength puts every gripper
                // on piece 0 with no conicity.
                int piece = SheetLength > 0 ? (int)(x / SheetLength) : 0;
                double r = referencePoint;
                // The second and third reference points apply only when that many pieces exist.
                // Otherwise the first one is used.
                if (piece == 1 && NumberOfPieces > 1)
                    r = referencePoint2;
                else if (piece >= 2 && NumberOfPieces > 2)
                    r = referencePoint3;

                double c = 0;
                if (SheetLength > 0)
                    c = Conicity * Math.Min(x - piece * SheetLength, SheetLength) / SheetLength;

                corr[i] = Math.Round(r + c, 3);
            }
            return corr;
        }

        /// <summary>
        /// Bend positions at which the wedge of the beam turns on the tool path of the given radius
        /// </summary>
        private List<double> GetTurningPoints(BendBeamPos pos, double toolRadius)
        {
            BendingBeam bendingBeam = new BendingBeam(Material);
            BendingBeamPosition[] points = pos == BendBeamPos.Down
                ? bendingBeam.CreateToolPath_Lower(false, true, toolRadius)
                : bendingBeam.CreateToolPath_Upper(false, true, toolRadius);

            var result = new List<double>();
            // The first and last points are skipped, so at least three points are needed to find
            // anything.
            for (int i = 1; i < points.Length - 1; ++i)
            {
                // A turning point is where the wedge axis reverses direction (the product of the
                // signs is negative). Flat steps have sign 0 and never count.
                if (Math.Sign(points[i].AxisWedge - points[i - 1].AxisWedge) * Math.Sign(points[i + 1].AxisWedge - points[i].AxisWedge) < 0)
                    result.Add(points[i].TargetPosition);
            }
            return result;
        }
    }
}
