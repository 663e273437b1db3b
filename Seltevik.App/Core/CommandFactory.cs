/*
 * Builds the ordered list of machine commands for one sheet-processing program: table, fence,
 * clamping, gripper, bending beams, cutter, HMI prompts and jumps. Callers call the public step
 * methods in sequence, and each appends commands to Commands. The constructor reads machine
 * configuration into fields and queues the start-up commands. Fields such as GripperPos, GripPos,
 * clampingPos and the two beam positions record what the earlier commands left behind. Later steps
 * read these fields to decide which moves they still need and to turn absolute targets into
 * gripper offsets. FinalizeCommands closes the program, and ScaleBendSteps can then rewrite bend
 * targets across the whole list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Seltevik.App;
using Seltevik.Config;
using Seltevik.Core.Material;
using Seltevik.Core.Util;
using Seltevik.PLC.CLI;
using Seltevik.PLC.Data;
using Seltevik.Simulation.Util;
using MathNet.Numerics.Interpolation;
using Serilog;
using Seltevik.Config.Config;

namespace Seltevik.App.Core
{
    public partial class CommandFactory
    {
        /// <summary>
        /// Tells which part of the gripper holds the sheet (Back, Finger or Front). MoveFinger,
        /// MoveGripper and MoveGripperToCut use it to choose the offset they subtract from a sheet
        /// position to get a gripper axis target.
        /// </summary>
        public GripPos GripPos
        {
            get;
            set;
        }

        /// <summary>
        /// Gripper axis target of the last gripper move this factory queued. Relative moves such as
        /// GripperPos - 5 or GripperPos + 120 are computed from it, so every method that queues an
        /// absolute gripper move must also update it.
        /// </summary>
        public double GripperPos
        {
            get;
            private set;
        }

        public double FirstParkPosition { get; set; }

        /// <summary>
        /// Set only by the constructor; when true, AddInitCommands queues TableIn as the first
        /// table command.
        /// </summary>
        public bool UseTable { get; private set; }

        /// <summary>
        /// Offset between sheet and gripper axis while GripPos is Back; MoveTo, MoveGripper and
        /// MoveGripperToCut subtract it from the requested position.
        /// </summary>
        public double DistGripperBack = 95; // default
        /// <summary>
        /// Reassigned by several steps (0 in MoveTo with gripper, DistGripperBack without,
        /// DistGripperBack - DistInGripper elsewhere). MoveFinger uses the difference
        /// DistGripperBack - DistGripperTake to find where the finger sits.
        /// </summary>
        public double DistGripperTake = 90;
        /// <summary>
        /// Offset subtracted while GripPos is Finger. SmartHem sets it to 95, which turns off the
        /// DistInGripper &lt; 95 branches in TakeSheet2 and later SmartHem calls, and makes
        /// DistGripperBack - DistInGripper zero.
        /// </summary>
        public double DistInGripper = 5;

        /// <summary>
        /// Recomputed in the constructor as 95 plus the configured cutter distance, so this
        /// initializer value only lasts until construction.
        /// </summary>
        public double DistCutterBack = 95.0 + 39.5; // default = 95.0 + DistCutterFront!
        public double DistCutterFront = 39.5;   // default

        /// <summary>
        /// Clamping axis values. ClampingProcEnd uses ClampFinished and FinalizeCommands compares
        /// against it; FullClamp is replaced in the constructor and ClampOpen in AddInitCommands
        /// and PressReLoad.
        /// </summary>
        public double ClampFinished = 76;       // default (distance clamping tool to top of sheet)
        public double ClampOpen = 66;           // default
        public double PreClamp = 50;            // default
        public double FullClamp = 40;           // default

        /// <summary>
        /// Replaced in the constructor by the clamping axis default speeds from configuration.
        /// </summary>
        public double ClampSpeedOpen = 80;      // default
        public double ClampSpeedClose = 80;     // default
        public double ClampTake = 76;           // default

        /// <summary>
        /// Beam speeds for sync moves, bending and moving back, one set per beam. CamIn overwrites
        /// the set of the beam it loads, based on tool radius and sheet thickness, so commands
        /// queued after a CamIn use the new values.
        /// </summary>
        public double BendSpeedMoveSyncU = 100;
        public double BendSpeedBendingU = 110;
        public double BendSpeedMoveBackU = 130;
        public double BendSpeedMoveSyncL = 100;
        public double BendSpeedBendingL = 110;
        public double BendSpeedMoveBackL = 130;

        /// <summary>
        /// Kept only when the configured gripper default speed is zero or negative; otherwise the
        /// constructor replaces them.
        /// </summary>
        public double GripperSpeedForward = 200;      // default
        public double GripperSpeedBackward = 200;     // default

        /// <summary>
        /// BeamPark is the position recorded after parking in InsidePinch and Press. BeamParkBend
        /// is the target Press actually sends to the beams.
        /// </summary>
        private double BeamPark = 22;          // default
        private double BeamParkBend = 80;      // default

        public double LowerBendStart = 150;     // default
        public double UpperBendStart = 150;    // default

        /// <summary>
        /// Last commanded positions of the beams, updated as moves are queued. ParkBendingBeams,
        /// ParkBending and FinalizeCommands compare them with park positions and queue a move only
        /// for a beam that is still above park.
        /// </summary>
        public double upperBeamPos = 0;  // PLC position of upper beam
        public double lowerBeamPos = 0;  // PLC position of lower beam
        /// <summary>
        /// Last clamping target queued. Steps compare it with ClampOpen, FullClamp or a computed
        /// minimum so that they only queue an opening or closing move when it is needed.
        /// </summary>
        private double clampingPos = 0;

        private double upperToolRadius = 0;
        private double lowerToolRadius = 0;
        /// <summary>
        /// Set by CamInTop/CamInBottom so that FinalizeCommands re-checks the tool radius only on
        /// beams that were loaded during this program.
        /// </summary>
        private bool lowerBeamUsed = false;
        private bool upperBeamUsed = false;

        public double SheetWidth
        {
            get;
            private set;
        }

        public double SheetLength { get; set; }                  // length of the steet

        public List<Command> Commands { get; private set; }
        public bool UseGripper { get; set; }
        public bool UseCutter { get; set; }
        public Seltevik.Core.Material.Material Material { get; set; }
        public SetupType SetupType { get; set; }             // Setup type of profile
        public BendDirection FirstBendDirection { get; set; } = BendDirection.Unknown;// Setup bend direction of profile
        public double ReferencePoint { get; set; }           // +1 up / -1 down
        public double ReferencePoint2 { get; set; }           // +1 up / -1 down
        public double ReferencePoint3 { get; set; }           // +1 up / -1 down
        public uint NumberOfPieces { get; set; }             // Number of pieces
        public double[] GripperDist { get; set; }
        /// <summary>
        /// Set when MoveFinger refuses a finger target beyond 1150. The next MoveGripper call reads
        /// it and performs the regrip in steps.
        /// </summary>
        public bool IsPendingMoveFinger = false;

        public bool UpperBendCorrectionEnabled { get; set; }
        public bool LowerBendCorrectionEnabled { get; set; }

        // Last bend settings
        private double lastBend = 0;
        /// <summary>
        /// Written by ManualBend. FinalizeCommands reads it: after a downward bend the clamp is
        /// also reopened when clampingPos is below 120.
        /// </summary>
        private BendDirection lastBendDirection = BendDirection.Unknown;
        /// <summary>
        /// wasPress makes UnloadWithTable back the gripper off first when the sheet was pressed and
        /// the gripper is below 200. wasPinch is only set here.
        /// </summary>
        private bool wasPinch = false;
        private bool wasPress = false;

        public double Conicity { get; set; } = 0d;

        private Serilog.ILogger logger = Log.ForContext<CommandFactory>();

        /// <summary>
        /// Construction order matters. Material, UseTable and the config-derived fields must be set
        /// before AddInitCommands runs, because it reads Material.Thickness and UseTable. The
        /// clamping speeds are assigned unconditionally, while the gripper speeds keep their
        /// defaults unless the configured value is positive.
        /// </summary>
        public CommandFactory(Seltevik.Core.Material.Material material, double width, bool useTable, bool useGripper, bool useCutter)
        {
           
            // Store variables
            DistCutterFront = MachineConfigService.Instance.ConfigData.Cutter.Distance;  // wert muss ev. noch angepasst werden
            // Beam start positions come from the lower and upper bending configuration sections;
            // DistCutterBack is then derived from the freshly loaded cutter distance.
            LowerBendStart = MachineConfigService.Instance.ConfigData.LowerBending.BendStartPosition;
            UpperBendStart = MachineConfigService.Instance.ConfigData.UpperBending.BendStartPosition;
            DistCutterBack = 95.0 + DistCutterFront;   // wert muss ev. noch angepasst werden!!

            SheetWidth = width;
            UseTable = useTable;
            UseGripper = useGripper;
            UseCutter = useCutter;
            Commands = new List<Command>();
            GripPos = GripPos.Back;
            Material = material;
            FirstParkPosition = 0;

            // Calculate clamping force
            FullClamp = Material.MaterialBendInfo.ClampForce;
            // A negative clamp force is set to 0 only for sheets thicker than 1; the next check
            // then raises any value below CLAMPING_MANUAL_MIN to that minimum. Example: force -5
            // with thickness 0.8 skips the first check and ends at CLAMPING_MANUAL_MIN.
            if (FullClamp < 0 && Material.Thickness > 1)
                FullClamp = 0;

            if (FullClamp < MachineConfigService.Instance.ConfigData.Clamping.CLAMPING_MANUAL_MIN)
                FullClamp = MachineConfigService.Instance.ConfigData.Clamping.CLAMPING_MANUAL_MIN;

            // Load gripper distances
            GripperDist = new double[10];
            // Ten slots are allocated, but only the first eight are filled from the configured
            // gripper positions; slots 8 and 9 stay 0.
            GripperDist[0] = MachineConfigService.Instance.ConfigData.Gripper.PositionGripper1;
            GripperDist[1] = MachineConfigService.Instance.ConfigData.Gripper.PositionGripper2;
            GripperDist[2] = MachineConfigService.Instance.ConfigData.Gripper.PositionGripper3;
            GripperDist[3] = MachineConfigService.Instance.ConfigData.Gripper.PositionGripper4;
            GripperDist[4] = MachineConfigService.Instance.ConfigData.Gripper.PositionGripper5;
            GripperDist[5] = MachineConfigService.Instance.ConfigData.Gripper.PositionGripper6;
            GripperDist[6] = MachineConfigService.Instance.ConfigData.Gripper.PositionGripper7;
            GripperDist[7] = MachineConfigService.Instance.ConfigData.Gripper.PositionGripper8;

            // Load bend correction data
            splineBendCorrectionUpper = new IInterpolation[5];
            splineBendCorrectionLower = new IInterpolation[5];
            for (int i = 0; i < 5; ++i)
            {
                // Reads configuration entries UpperBendCorrection1 to UpperBendCorrection5. The
                // Enabled property becomes true if any one of the five is enabled, because of the
                // |=.
                var data = MachineConfigService.Instance.ConfigData.ConfigData[$"UpperBendCorrection{i + 1}"] as BendCorrectionData;
                UpperBendCorrectionEnabled |= data.Enable;
                // Each correction is a piecewise-linear curve over bend angle, with points at 0,
                // 50, 100 and 150 and a fixed value of 0 at angle 0. Example: Correction_50 = 1
                // and Correction_100 = 2 give 1.5 at angle 75.
                double[] x = {  0.0,
                               50.0,
                              100.0,
                              150.0 };

                double[] y = { 0.0,
                               data.Correction_50,
                               data.Correction_100,
                               data.Correction_150 };

                splineBendCorrectionUpper[i] = MathNet.Numerics.Interpolate.Linear(x, y);
            }
            for (int i = 0; i < 5; ++i)
            {
                // Same five-curve setup for the lower beam, read from LowerBendCorrection1 to
                // LowerBendCorrection5.
                var data = MachineConfigService.Instance.ConfigData.ConfigData[$"LowerBendCorrection{i + 1}"] as BendCorrectionData;
                LowerBendCorrectionEnabled |= data.Enable;
                double[] x = {  0.0,
                               50.0,
                              100.0,
                              150.0 };

                double[] y = { 0.0,
                               data.Correction_50,
                               data.Correction_100,
                               data.Correction_150 };

                splineBendCorrectionLower[i] = MathNet.Numerics.Interpolate.Linear(x, y);
            }

            // Set up speeds
            if (MachineConfigService.Instance.ConfigData.AxisParamGripper.DefaultSpeedForward > 0)
                GripperSpeedForward = MachineConfigService.Instance.ConfigData.AxisParamGripper.DefaultSpeedForward;
            if (MachineConfigService.Instance.ConfigData.AxisParamGripper.DefaultSpeedBackward > 0)
                GripperSpeedBackward = MachineConfigService.Instance.ConfigData.AxisParamGripper.DefaultSpeedBackward;

            ClampSpeedOpen = MachineConfigService.Instance.ConfigData.AxisParamClamping.DefaultSpeedForward;
            ClampSpeedClose = MachineConfigService.Instance.ConfigData.AxisParamClamping.DefaultSpeedBackward;

            // Prepare commands
            AddInitCommands();
            // AddInitCommands has already queued the fence and table commands, so Commands is
            // non-empty here when either option is active.
            logger.Information("CommandFactory created ...");
        }

        /// <summary>
        /// Queues the program's opening commands and fixes ClampOpen for the sheet thickness.
        /// </summary>
        private void AddInitCommands()
        {
            // Move fence back
            if (MachineConfigService.Instance.ConfigData.AppConfig.IsAutoFence && PLC.PLC.Instance.Service.Safety.ModeAutomatic)
            {
                // The fence move to 795 is queued only with auto-fence configured and the PLC
                // safety service in automatic mode, and it is non-blocking so later commands need
                // not wait for it.
                var f = new CommandFenceMoveAbs(795);       // to 795
                f.IsBlocking = false;
                Commands.Add(f);
            }

            // Move table in initial position
            if (UseTable)
            {
                TableIn();
            }

            // Prepare clamp
            if(UseGripper)
                ClampOpen = 66;
            else
                ClampOpen = 66;
            // ClampOpen becomes the rounded clamping value that ClampingMotor.DistanceToAngle
            // returns for the thickness plus 2, so a 1.0 sheet asks for an opening of 3.0. This
            // overrides the 66 assigned just above.
            ClampOpen = Math.Round(ClampingMotor.DistanceToAngle(Material.Thickness + 2, true));
        }

        public void TableIn()
        {
            Command cmd;
            cmd = new CommandTableMove(0.0);
            Commands.Add(cmd);
        }

        /// <summary>
        /// Table target defaults to 400. UnloadWithTable passes the sheet width plus 50, capped at
        /// 400.
        /// </summary>
        public void TableOut(double pos = 400)
        {
            Command cmd;
            cmd = new CommandTableMove(pos);
            Commands.Add(cmd);
        }

        /// <summary>
        /// Moves both beams down to park without blocking later commands. With isNextCut the lower
        /// beam target is 0 instead of LowerParkPosition. If both beams are above their targets,
        /// one sync move is queued; otherwise each beam that is still above gets its own move (beam
        /// 0 lower, beam 1 upper). The stored beam positions are updated to match.
        /// </summary>
        public void ParkBendingBeams(bool isNextCut)
        {
            Command cmd = null;

            double p = isNextCut ? 0 : MachineConfigService.Instance.LowerParkPosition;
            if ( lowerBeamPos > p && upperBeamPos > MachineConfigService.Instance.UpperParkPosition)
            {
                cmd = new CommandBendingMoveSync(p, BendSpeedMoveSyncL, MachineConfigService.Instance.UpperParkPosition, BendSpeedMoveSyncU);
                lowerBeamPos = p;
                upperBeamPos = MachineConfigService.Instance.UpperParkPosition;
                cmd.IsBlocking = false;
                Commands.Add(cmd);
            }
            else
            {
                if (lowerBeamPos > p)
                {
                    cmd = new CommandBendingMoveC(0, p, BendSpeedMoveSyncL);
                    lowerBeamPos = p;
                    cmd.IsBlocking = false;
                    Commands.Add(cmd);
                }
                if(upperBeamPos > MachineConfigService.Instance.UpperParkPosition)
                {
                    cmd = new CommandBendingMoveC(1, MachineConfigService.Instance.UpperParkPosition, BendSpeedMoveSyncU);
                    upperBeamPos = MachineConfigService.Instance.UpperParkPosition;
                    cmd.IsBlocking = false;
                    Commands.Add(cmd);
                }
            }
        }

        /// <summary>
        /// Closes the program. In order it queues: reset the gripper offset, reload standard tools
        /// on the beams used, return the clamp, park the beams, switch auto mode off when no
        /// gripper is used, return the fence to 0, and show HMI action 3. CommandEOP is always the
        /// last command.
        /// </summary>
        public void FinalizeCommands(bool isCuttingSetup, bool forcePark)
        {
            Command cmd = null;

            // Reset gripper offset
            Commands.Add(new CommandGripperSetOffset(0));

            // Restores the material's standard tool radius on each beam that CamInTop/CamInBottom
            // loaded, before any parking moves are queued.
            if (upperBeamUsed)
                CheckToolRadius(BendCheekPosition.Upper, BendPathType.Standard, Material.MaterialBendInfo.ToolRadius);
            if (lowerBeamUsed)
                CheckToolRadius(BendCheekPosition.Lower, BendPathType.Standard, Material.MaterialBendInfo.ToolRadius);

            // Move clamp back
            if (clampingPos < ClampFinished ||
                (lastBendDirection == BendDirection.Down && clampingPos < 120) )
            {
                cmd = new CommandClampingProcEnd(ClampFinished, ClampSpeedOpen);
                cmd.IsBlocking = false;
                Commands.Add(cmd);
                // Records ClampOpen as the clamp state after the end-of-process clamp command.
                clampingPos = ClampOpen;
            }

            // Move both bending beams back to start
            if ((lowerBeamPos > MachineConfigService.Instance.LowerParkPosition && upperBeamPos > MachineConfigService.Instance.UpperParkPosition) | forcePark)
            {
                cmd = new CommandBendingMoveSync(MachineConfigService.Instance.LowerParkPosition, BendSpeedMoveSyncL, MachineConfigService.Instance.UpperParkPosition, BendSpeedMoveSyncU);
                Commands.Add(cmd);
            }
            else
            {
                if (lowerBeamPos > MachineConfigService.Instance.LowerParkPosition)
                {
                    cmd = new CommandBendingMoveC(0, MachineConfigService.Instance.LowerParkPosition, BendSpeedMoveSyncL);
                    Commands.Add(cmd);
                }
                if (upperBeamPos > MachineConfigService.Instance.UpperParkPosition)
                {
                    cmd = new CommandBendingMoveC(1, MachineConfigService.Instance.UpperParkPosition, BendSpeedMoveSyncU);
                    Commands.Add(cmd);
                }
            }

            if (!UseGripper)
            {
                cmd = new CommandProcessAutoOff();
                Commands.Add(cmd);
            }

            // Move fence back
            if (MachineConfigService.Instance.ConfigData.AppConfig.IsAutoFence)
            {
                cmd = new CommandFenceMoveAbs(0);
                Commands.Add(cmd);
            }

            // End
            cmd = new CommandHMIUserAction(3);
            Commands.Add(cmd);
            Commands.Add(new CommandEOP());
        }

        /// <summary>
        /// Loads the upper beam (index 1) with the given radius for the current thickness and marks
        /// it used. CamIn also resets the upper beam speeds and turning points.
        /// </summary>
        public void CamInTop(double userDefinedToolRadius)
        {
            upperToolRadius = userDefinedToolRadius;
            CamIn(1, upperToolRadius, Material.Thickness);
            upperBeamUsed = true;
        }

        /// <summary>
        /// Lower-beam (index 0) counterpart of CamInTop.
        /// </summary>
        public void CamInBottom(double userDefinedToolRadius)
        {
            lowerToolRadius = userDefinedToolRadius;
            CamIn(0, lowerToolRadius, Material.Thickness);
            lowerBeamUsed = true;
        }

        /// <summary>
        /// Takes the sheet with the gripper. The sequence is: open, take at pos, optionally
        /// preclamp and move the finger, optionally reopen and reposition, then clamp fully with
        /// blocking. Positions below 15 are replaced by 20 and force the repositioning path, while
        /// dx keeps the requested value. Example: pos 10 takes at 20, moves the finger to 20 + 90 =
        /// 110, then moves the gripper to 10 + 90 = 100.
        /// </summary>
        public void TakeSheet2(double pos, bool inPos, double lastPos)
        {
            Command cmd = new CommandGripperOpen();
            Commands.Add(cmd);

            double dx = pos;
            if (pos < 15)
            {
                inPos = false;
                pos = 20;
            }

            cmd = new CommandGripperTake(pos, 100, GetConicityFingerPos(ReferencePoint, ReferencePoint2, ReferencePoint3));
            Commands.Add(cmd);
            // With defaults, 95 - 5 gives 90, the finger offset added to the take position below.
            DistGripperTake = DistGripperBack - DistInGripper;

            // This branch is taken whenever DistInGripper is below 95, whatever lastPos is. The
            // finger move blocks only if the sheet is not already in position.
            if (lastPos < 120 && DistInGripper < 95 || DistInGripper < 95)
            {
                cmd = new CommandClampingClose(PreClamp, ClampSpeedClose);
                Commands.Add(cmd);

                DistGripperTake = DistGripperBack - DistInGripper;
                double posFinger = pos + DistGripperTake;
                cmd = new CommandGripperFinger(posFinger, GripperSpeedBackward, GetConicityFingerPos(ReferencePoint, ReferencePoint2, ReferencePoint3));
                cmd.IsBlocking = !inPos;
                Commands.Add(cmd);
                GripPos = GripPos.Finger;
                GripperPos = posFinger;
            }
            else
            {
                // With DistInGripper at 95 or more, no finger move is queued and the gripper stays
                // in the Back state at the take position.
                GripperPos = pos;
                GripPos = GripPos.Back;
            }

            if (!inPos)
            {
                // Reopens the clamp to ClampOpen before the blocking gripper move. The move uses
                // the original dx, not the substituted 20.
                cmd = new CommandClampingMove(ClampOpen, ClampSpeedOpen);
                Commands.Add(cmd);
                clampingPos = ClampOpen;

                double p = dx + DistGripperTake;
                cmd = new CommandGripperMove(p, GripperSpeedBackward, GetConicityFingerPos(ReferencePoint, ReferencePoint2, ReferencePoint3));
                cmd.IsBlocking = true;
                Commands.Add(cmd);
                GripPos = GripPos.Finger;
                GripperPos = p;
            }

            // Always ends with a blocking full clamp, and clampingPos records FullClamp.
            cmd = new CommandClampingClose(FullClamp, ClampSpeedClose);
            cmd.IsBlocking = true;
            Commands.Add(cmd);
            clampingPos = FullClamp;
        }

        /// <summary>
        /// Queues a non-blocking full clamp and records FullClamp as the clamp state.
        /// </summary>
        public void Clamp()
        {
            Command cmd = new CommandClampingClose(FullClamp, ClampSpeedClose);
            Commands.Add(cmd);
            clampingPos = FullClamp;
        }

        /// <summary>
        /// Only updates state: the gripper is treated as holding at the front at pos, and no
        /// command is queued.
        /// </summary>
        public void StartWithFingerFront(double pos)
        {
            GripPos = GripPos.Front;
            GripperPos = pos;
        }

        /// <summary>
        /// Queues a finger move and returns true, or returns false and sets IsPendingMoveFinger
        /// when the finger target would exceed 1150. The target depends on GripPos. Back ignores
        /// pos and uses GripperPos + (DistGripperBack - DistGripperTake) - DistInGripper. Finger
        /// uses pos - DistInGripper. Front first queues a gripper move to GripperPos + 2 and uses
        /// GripperPos - DistInGripper.
        /// </summary>
        public bool MoveFinger(double pos, bool blocking = false)
        {
            double dx = pos;
            Command cmd = null;
            if (GripPos == GripPos.Back)
            {
                // Example with Back 95, Take 90, In 5 and GripperPos 300: dz 5, pos 305, finger
                // target dx 300.
                double dz = DistGripperBack - DistGripperTake;
                pos = GripperPos + dz;
                dx = pos - DistInGripper;
            }
            else
            if (GripPos == GripPos.Finger)
            {
                // Subtracting dz and adding it back leaves dx = pos - DistInGripper. Example: pos
                // 400 with DistInGripper 5 gives 395.
                double dz = DistGripperBack - DistGripperTake;
                pos -= dz;
                dx = pos + (dz - DistInGripper);
            }
            else
            if (GripPos == GripPos.Front)
            {
                cmd = new CommandGripperMove(GripperPos + 2.0, GripperSpeedBackward, GetConicityFingerPos(ReferencePoint, ReferencePoint2, ReferencePoint3));
                Commands.Add(cmd);
                dx = GripperPos - DistInGripper;
            }

            // In the Front case the +2 gripper move is already queued when this early return
            // happens; no finger command follows it.
            if (dx > 1150)
            {
                IsPendingMoveFinger = true;
                return false;
            }

            // Once the finger is used, DistGripperTake is restored to DistGripperBack -
            // DistInGripper, which makes dz in the next MoveFinger equal to DistInGripper.
            DistGripperTake = DistGripperBack - DistInGripper;

            cmd = new CommandGripperFinger(dx, GripperSpeedForward, GetConicityFingerPos(ReferencePoint, ReferencePoint2, ReferencePoint3));
            cmd.IsBlocking = blocking;
            Commands.Add(cmd);
            GripPos = GripPos.Finger;
            GripperPos = dx;
            IsPendingMoveFinger = false;
            return true;
        }

        /// <summary>
        /// Same state change as StartWithFingerFront: the gripper is at pos in the Front state, and
        /// no command is queued.
        /// </summary>
        public void StartWithoutFinger(double pos)
        {
            GripperPos = pos;
            GripPos = GripPos.Front;
        }

        

        /// <summary>
        /// Releases the sheet and moves the table out. After a press with the gripper below 200,
        /// the clamp opens to 150 at speed 70 and the gripper backs off by 50 first; the outward
        /// gripper move then blocks. The table target is width + 50, capped at 400, and it is
        /// always 400 when the cutter is used on a step that is not a flip/rotate. Example: width
        /// 300 gives 350.
        /// </summary>
        public void UnloadWithTable(double pos, bool isFlipRotate = false)
        {
            Command cmd = null;

            bool isBlocking = false;
            //go back to position first
            if(wasPress && GripperPos < 200)
            {
                cmd = new CommandClampingMove(150, 70);
                Commands.Add(cmd);

                var dx = GripperPos + 50;
                cmd = new CommandGripperMove(dx, GripperSpeedBackward);
                Commands.Add(cmd);
                
                isBlocking = true;
            }

            cmd = new CommandGripperOpen();
            Commands.Add(cmd);

            //move out

            var dy = pos;

            cmd = new CommandGripperMove(dy, GripperSpeedBackward);
            cmd.IsBlocking = isBlocking;
            Commands.Add(cmd);
            // GripperPos becomes the unload position; GripPos is left unchanged.
            GripperPos = pos;

            cmd = new CommandClampingMove(150, 70);
            Commands.Add(cmd);

            var ww = SheetWidth + 50;

            if (ww > 400 || (UseCutter && !isFlipRotate))
                ww = 400;

            TableOut(ww);
        }

        /// <summary>
        /// Closes the clamp to FullClamp only if it is recorded as more open than that, then queues
        /// the cut. Either way, the clamp state afterwards is FullClamp.
        /// </summary>
        public void Cut()
        {
            Command cmd = null;
            if (clampingPos > FullClamp)
            {
                cmd = new CommandClampingClose(FullClamp, ClampSpeedClose);
                Commands.Add(cmd);
            }

            cmd = new CommandCutterCut();
            Commands.Add(cmd);
            clampingPos = FullClamp;
        }

        /// <summary>
        /// Moves the sheet so that pos lands at the cutter, then preclamps, disables the gripper
        /// and clamps fully. The gripper target is pos minus the cutter distance minus the offset
        /// for GripPos. Example: pos 500 with cutter distance 39.5 in the Back state gives 500 -
        /// 39.5 - 95 = 365.5. In the Front state no holding offset is subtracted.
        /// </summary>
        public void MoveGripperToCut(double pos)
        {
            Command cmd = null;
            if (clampingPos < ClampOpen)
            {
                cmd = new CommandClampingMove(ClampOpen, ClampSpeedOpen);
                Commands.Add(cmd);
            }

            cmd = new CommandGripperEnable(true);
            Commands.Add(cmd);

            double dx = pos - DistCutterFront;

            if (GripPos == GripPos.Back)
                dx -= DistGripperBack;
            else
            if (GripPos == GripPos.Finger)
                dx -= DistInGripper;

            cmd = new CommandGripperMove(dx, GripperSpeedForward, GetConicityFingerPos(ReferencePoint, ReferencePoint2, ReferencePoint3));
            Commands.Add(cmd);

            // prepare for cut
            cmd = new CommandClampingClose(PreClamp, ClampSpeedClose);
            Commands.Add(cmd);

            cmd = new CommandGripperEnable(false);
            Commands.Add(cmd);

            cmd = new CommandClampingMove(FullClamp, ClampSpeedClose);
            Commands.Add(cmd);
            clampingPos = FullClamp;
 
            GripperPos = dx;
        }

        /// <summary>
        /// Positions the gripper for pos and resets the holding state. With a gripper the target is
        /// pos - DistGripperBack in the Back state; without one it is pos itself in the Front
        /// state. The gripper is opened first only when the new target is larger than the current
        /// GripperPos.
        /// </summary>
        public void MoveTo(double pos)
        {
            Command cmd = null;

            // Open gripper
            if (clampingPos < ClampOpen)
            {
                cmd = new CommandClampingMove(ClampOpen, ClampSpeedOpen);
                Commands.Add(cmd);
            }

            double d = pos;
            if (UseGripper)
            {
                DistGripperTake = 0;
                d-= DistGripperBack;
                GripPos = GripPos.Back;
            }
            else
            {
                DistGripperTake = DistGripperBack;
                GripPos = GripPos.Front;
            }

            if (d > GripperPos)
            {
                cmd = new CommandGripperOpen();
                Commands.Add(cmd);
            }
            GripperPos = d;


            cmd = new CommandGripperMove(d, GripperSpeedForward, GetConicityFingerPos(ReferencePoint, ReferencePoint2, ReferencePoint3));
            Commands.Add(cmd);
        }

        /// <summary>
        /// Non-blocking variant of MoveTo that uses GripperMoveOpen. The clamp opens to the angle
        /// for dist, but never less than ClampOpen, and only if it is currently below that value.
        /// Unlike MoveTo, DistGripperTake is not changed.
        /// </summary>
        public void MoveToWhenOpen(double pos, double dist)
        {
            Command cmd = null;

            // Open gripper
            double clampMin = ClampingMotor.DistanceToAngle(dist, true);
            if(clampMin < ClampOpen)
                clampMin = ClampOpen;

            if (clampingPos < clampMin)
            {
                cmd = new CommandClampingMove(clampMin, ClampSpeedOpen);
                cmd.IsBlocking = false;
                Commands.Add(cmd);
            }

            double d = pos;
            if (UseGripper)
            {
                d -= DistGripperBack;
                GripPos = GripPos.Back;
            }
            else
                GripPos = GripPos.Front;

            GripperPos = d;
            cmd = new CommandGripperMoveOpen(d, GripperSpeedForward, GetConicityFingerPos(ReferencePoint, ReferencePoint2, ReferencePoint3));
            cmd.IsBlocking = false;
            Commands.Add(cmd);
        }

        /// <summary>
        /// Searches from the end for the most recent HMI user action and sets its second integer
        /// parameter to message. Nothing changes if the list contains no such command.
        /// </summary>
        public void SetLastHMIActionMessage(short message)
        {
            for (int i = Commands.Count - 1; i >= 0; i--)
            {
                if (Commands[i].PlcCommand.ID == CommandID.hmi_user_action)
                {
                    Commands[i].PlcCommand.iParam[1] = message;
                    break;
                }
            }
        }

        /// <summary>
        /// Queues an HMI prompt for flipping and/or rotating the held sheet. When both flags are
        /// false it still shows the flip prompt, the same as flip alone.
        /// </summary>
        public void UserAction(bool flip, bool rotate, short message = 0) 
        {
            DisplayStep action;

            if (flip && !rotate)
                action = DisplayStep.FlipHeldSheetFront;
            else
                if (!flip && rotate)
                action = DisplayStep.RotateHeldSheet;
            else
                    if (flip && rotate)
                action = DisplayStep.FlipAndRotateHeldSheet;
            else
                action = DisplayStep.FlipHeldSheetFront;

            var cmd = new CommandHMIUserAction((int)action, message);
            Commands.Add(cmd);
        }

        /// <summary>
        /// Moves the gripper so that the sheet is at pos, then clamps fully with blocking. The
        /// clamp is first opened to ClampOpen, or to the angle for openDistance + 1 when that
        /// distance exceeds the sheet thickness. The target subtracts DistGripperBack in the Back
        /// state and DistInGripper in the Finger state. nextDir is not read.
        /// </summary>
        public void MoveGripper(double pos, BendDirection nextDir, double openDistance)
        {
            Command cmd = null;

            double clampMin = ClampOpen;
            if (openDistance > Material.Thickness)
                clampMin = ClampingMotor.DistanceToAngle(openDistance + 1, true);

            if (clampingPos < clampMin)
            {
                cmd = new CommandClampingMove(clampMin, ClampSpeedOpen);
                Commands.Add(cmd);
            }
            
            // move finger after last step
            if (IsPendingMoveFinger)
            {
                // Finishes a finger move that MoveFinger deferred, but only when the gripper must
                // travel more than DistGripperBack - DistInGripper (90 by default). It moves that
                // far, clamps, calls MoveFinger(0, true) to regrip, and reopens. Example:
                // GripperPos 1200 and pos 300 step to 1110 first.
                double dx = DistGripperBack - DistInGripper;
                if (GripperPos - pos > dx)
                {
                    double gri = GripperPos - dx;
                    cmd = new CommandGripperMove(gri, GripperSpeedForward, GetConicityFingerPos(ReferencePoint, ReferencePoint2, ReferencePoint3));
                    Commands.Add(cmd);
                    GripperPos = gri;

                    cmd = new CommandClampingClose(FullClamp, ClampSpeedClose);
                    Commands.Add(cmd);

                    // MoveFinger uses the current GripPos and GripperPos, which were just updated,
                    // and clears IsPendingMoveFinger when it succeeds.
                    MoveFinger(0, true);

                    cmd = new CommandClampingMove(clampMin, ClampSpeedOpen);
                    Commands.Add(cmd);
                }
            }

            double d = pos;
            if(GripPos == GripPos.Back)
                d -= DistGripperBack;
            else
                if(GripPos == GripPos.Finger)
                d -= DistInGripper;

            cmd = new CommandGripperMove(d, GripperSpeedForward, GetConicityFingerPos(ReferencePoint, ReferencePoint2, ReferencePoint3));
            Commands.Add(cmd);
            cmd = new CommandClampingClose(FullClamp, ClampSpeedClose);
            cmd.IsBlocking = true;
            Commands.Add(cmd);
            clampingPos = FullClamp;
            GripperPos = d;
        }

        /// <summary>
        /// Queues auto-off followed by pedal command 2. This does not set isAutoOff, so a later
        /// MoveGripperBackgauge still queues its own pedal sequence.
        /// </summary>
        public void AutoOff()
        {
            Command cmd = null;
            cmd = new CommandProcessAutoOff();
            Commands.Add(cmd);

            cmd = new CommandProcessPedal(2);
            Commands.Add(cmd);
        }

        /// <summary>
        /// Makes the auto-off, pedal and gripper open/close sequence in MoveGripperBackgauge happen
        /// only on the first call for this factory.
        /// </summary>
        private bool isAutoOff = false;

        /// <summary>
        /// Moves the gripper directly to pos as a backgauge and sets GripPos to Front. The first
        /// call also switches auto mode off and queues pedal prompts around opening and closing the
        /// gripper. The clamp opening follows the same rule as MoveGripper, but uses
        /// ClampingMoveMin.
        /// </summary>
        public void MoveGripperBackgauge(double pos, double openDistance)
        {
            Command cmd = null;
            if (! isAutoOff)
            {
                cmd = new CommandProcessAutoOff();
                Commands.Add(cmd);

                cmd = new CommandProcessPedal(2);
                Commands.Add(cmd);
            }

            double clampMin = ClampOpen;
            if (openDistance > Material.Thickness)
                clampMin = ClampingMotor.DistanceToAngle(openDistance + 1, true);

            if (clampingPos < clampMin)
            {
                cmd = new CommandClampingMoveMin(clampMin, ClampSpeedOpen);
                Commands.Add(cmd);
                clampingPos = ClampOpen;
            }

            if (! isAutoOff)
            {
                cmd = new CommandGripperOpen();
                Commands.Add(cmd);

                cmd = new CommandProcessPedal(2);
                Commands.Add(cmd);

                cmd = new CommandGripperClose();
                Commands.Add(cmd);
            }

            cmd = new CommandGripperMove(pos, GripperSpeedForward, GetConicityFingerPos(ReferencePoint, ReferencePoint2, ReferencePoint3));
            Commands.Add(cmd);
            isAutoOff = true;
            GripPos = GripPos.Front;
        }

        #region Bending

        /// <summary>
        /// Queues an upward bend by the lower beam to a while the upper beam goes to park. If the
        /// last real command is a clamp close, that close is made non-blocking. A non-blocking sync
        /// to startBend/park is then overlapped with it, all axes are awaited, and a separate
        /// lower-beam bend follows. Otherwise one sync command does both. Only upperBeamPos is
        /// recorded.
        /// </summary>
        private void AddSyncUpBend(double a, double park, double bendSpeed, double startBend = 150)
        {
            Command cmd = null;
            int idx = LastCommandIdx();

            // LastCommandIdx skips trailing NOPs, so a clamp close followed by AddNop still
            // selects the overlapped path.
            if (Commands[idx].ID == CommandID.clamping_close)
            {
                Commands[idx].IsBlocking = false;
                cmd = new CommandBendingMoveSync(startBend, BendSpeedMoveSyncL, park, BendSpeedMoveSyncU);
                cmd.IsBlocking = false;
                Commands.Add(cmd);
                Commands.Add(new CommandWaitAllReady());

                cmd = new CommandBendingMoveC(0, a, bendSpeed);
                cmd.IsBendStep = true;
                Commands.Add(cmd);
            }
            else
            {
                cmd = new CommandBendingMoveSync(a, bendSpeed, park, BendSpeedMoveSyncU);
                cmd.IsBendStep = true;
                Commands.Add(cmd);
            }
            upperBeamPos = park;

        }

        /// <summary>
        /// Moves beams that are above pos back to pos at their move-back speeds. Both beams use one
        /// sync move; otherwise only the lower beam is moved if it is above pos, or else only the
        /// upper one. The stored positions follow.
        /// </summary>
        public void ParkBending(double pos = 100)
        {
            if (lowerBeamPos > pos && upperBeamPos > pos)
            {
                Command cmd = new CommandBendingMoveSync(pos, BendSpeedMoveBackL, pos, BendSpeedMoveBackU);
                Commands.Add(cmd);
                lowerBeamPos = pos;
                upperBeamPos = pos;
            }
            else
            if (lowerBeamPos > pos)
            {
                Command cmd = new CommandBendingMoveC(0, pos, BendSpeedMoveBackL, true);
                Commands.Add(cmd);
                lowerBeamPos = pos;
            }
            else
            if (upperBeamPos > pos)
            {
                Command cmd = new CommandBendingMoveC(1, pos, BendSpeedMoveBackU, true);
                Commands.Add(cmd);
                upperBeamPos = pos;
            }
        }

        /// <summary>
        /// Mirror of AddSyncUpBend for a downward bend by the upper beam (index 1) to a, with the
        /// lower beam going to park. In the overlapped path the upper beam first goes to 150. Only
        /// lowerBeamPos is recorded.
        /// </summary>
        private void AddSyncDownBend(double a, double park, double bendSpeed)
        {
            Command cmd = null;
            int idx = LastCommandIdx();

            if (Commands[idx].ID == CommandID.clamping_close)
            {
                Commands[idx].IsBlocking = false;
                cmd = new CommandBendingMoveSync(park, BendSpeedMoveSyncL, 150, BendSpeedMoveSyncU);
                cmd.IsBlocking = false;
                Commands.Add(cmd);
                Commands.Add(new CommandWaitAllReady());

                cmd = new CommandBendingMoveC(1, a, bendSpeed);
                cmd.IsBendStep = true;
                Commands.Add(cmd);
            }
            else
            {
                cmd = new CommandBendingMoveSync(park, BendSpeedMoveSyncL, a, bendSpeed);
                cmd.IsBendStep = true;
                Commands.Add(cmd);
            }

            lowerBeamPos = park;
        }

        /// <summary>
        /// Queues an inside pinch. The lower beam gets the pinch tool path, then the gripper pulls
        /// back and the clamp opens to clear the outside leg. The lower beam rises to 150, the
        /// clamp presses, and the upper beam strokes to 232 and then to a target derived from
        /// thickness and pinchDistance. The sheet is released, the upper beam parks, and the tool
        /// for the next step is loaded. The step leaves lastBend at 0 and wasPinch set.
        /// </summary>
        public void InsidePinch(double length, double angle, double insideWidth, double park, double outsideHeight, double hemOffset, double pinchDistance, ProfileExecutingStep data)
        {
            Command cmd = null;

            CheckToolRadius(BendCheekPosition.Upper, BendPathType.Standard, data.ToolRadius);
            CheckToolRadius(BendCheekPosition.Lower, BendPathType.Pinch, -10);

            // Components of normal dist and deviation
            double dx = 0;
            // For angles under 90, length is split into a sideways part dx and an upright part.
            // Example: length 20 at 60 degrees gives dx 10 and length about 17.32. dx is only
            // written to the debug output.
            if (angle < 90.0)
            {
                double th1 = MathUtil.Deg2Rad(90.0 - angle);
                dx = Math.Sin(th1) * length;
                length = Math.Cos(th1) * length;
            }

            System.Diagnostics.Debug.WriteLine($"Dx = {dx:0.0}, Dy = {length:0.0}");


            cmd = new CommandGripperEnable(true);
            Commands.Add(cmd);

            // open gripper more
            cmd = new CommandClampingMove(ClampOpen, ClampSpeedOpen);
            Commands.Add(cmd);

            // The gripper pulls back by 10 plus the inside width before the clamp opens wide.
            double compStep = 10 + insideWidth;
            cmd = new CommandGripperMove(GripperPos - compStep, GripperSpeedForward, GetConicityFingerPos(ReferencePoint, ReferencePoint2, ReferencePoint3));
            Commands.Add(cmd);

            // calc outside
            if (outsideHeight < length) outsideHeight = length;
            double outClamp = ClampingMotor.DistanceToAngle(outsideHeight + 10, true);
            if (outClamp > MachineConfigService.Instance.ConfigData.Clamping.CLAMPING_MAX)
                outClamp = MachineConfigService.Instance.ConfigData.Clamping.CLAMPING_MAX;

            cmd = new CommandClampingMove(outClamp, 60);
            Commands.Add(cmd);

            // park upper beam with speed 80
            cmd = new CommandBendingMoveC(1, 150, 80);
            cmd.IsBlocking = false;
            Commands.Add(cmd);
            // lowerBeamPos is set to park at this point, although the command just queued moves
            // the upper beam.
            lowerBeamPos = park;

            // move gripper to final pinch position
            double sf = 2;
            if(insideWidth > 0)
                sf = 3 +  2 * Material.Thickness + 5;
            cmd = new CommandGripperMove(GripperPos - sf + hemOffset, GripperSpeedForward, GetConicityFingerPos(ReferencePoint, ReferencePoint2, ReferencePoint3));
            Commands.Add(cmd);


            if (insideWidth > 0)
            {
                cmd = new CommandGripperEnable(false);
                Commands.Add(cmd);
            }

            // bend up to 146 with low speed
            Commands.Add(new CommandWaitAllReady());
            // Waits for all axes, then raises the lower beam to 146 and 150 at speed 50, both
            // non-blocking.
            cmd = new CommandBendingMoveC(0, 146, 50);
            cmd.IsBlocking = false;
            Commands.Add(cmd);
            // further up to 150
            cmd = new CommandBendingMoveC(0, 150, 50);
            cmd.IsBlocking = false;
            Commands.Add(cmd);

            //  press on the material with distance outside
            double outClup = ClampingMotor.DistanceToAngle(length - 11, true);

            cmd = new CommandClampingMove(outClup, 60);
            Commands.Add(cmd);

            // up to peaking position
            pinchDistance /= 3;
            double pd = 0.5 + 2 * Material.Thickness - 1 + pinchDistance;
            if (pd < 0) pd = 0;
            double p = 164 - (int)(pd / 0.0427) + 150;
            if (p > 310) p = 310;
            if (p < 150) p = 150;

            // Upper stroke to 232 and back to 150, before the gripper's second approach and the
            // stroke to p.
            cmd = new CommandBendingMoveC(1, 232, BendSpeedBendingU);   // min 232 for peaking
            Commands.Add(cmd);

            cmd = new CommandBendingMoveC(1, 150, BendSpeedBendingU);
            Commands.Add(cmd);


            // move gripper to final pinch position
            cmd = new CommandGripperMove(GripperPos- sf, GripperSpeedForward, GetConicityFingerPos(ReferencePoint, ReferencePoint2, ReferencePoint3));
            Commands.Add(cmd);
            GripperPos -= sf;

            cmd = new CommandBendingMoveC(1, p, BendSpeedBendingU);
            Commands.Add(cmd);

            cmd = new CommandBendingMoveC(1, 150, BendSpeedBendingU);
            Commands.Add(cmd);

            // park lower beam to approx 150
            cmd = new CommandBendingMoveC(0, 146, 50);
            cmd.IsBlocking = false;
            Commands.Add(cmd);

            // release sheet
            outClup = ClampingMotor.DistanceToAngle(length + 5, true);
            cmd = new CommandClampingMove(outClup, ClampSpeedOpen);
            Commands.Add(cmd);
            clampingPos = outClup;


            // park upper beam
            cmd = new CommandBendingMoveC(1, BeamPark, 60);
            cmd.IsBlocking = true;
            Commands.Add(cmd);
            upperBeamPos = BeamPark;

            // move next upper beam
            if(data.IsLast || data.NextStepDirection == null)
                CheckToolRadius(BendCheekPosition.Upper, BendPathType.Standard, Material.MaterialBendInfo.ToolRadius);
            else
                CheckToolRadius(BendCheekPosition.Upper, BendPathType.Standard, data.NextStepDirection.ToolRadius);

            Commands.Add(new CommandWaitAllReady());



            wasPinch = true;

            // settings for next step
            lastBend = 0;
        }

        /// <summary>
        /// Bends by angle with one beam while the other stays at 0: a positive angle uses the lower
        /// beam (Up), a negative one the upper beam (Down). Target = 150 + |angle|, plus overbend
        /// and configured correction when |angle| &gt; 1, capped at 305. Example: 45 gives 195 plus
        /// corrections. The clamp is closed first if it is more open than PreClamp. Afterwards the
        /// bending beam parks, and both stored beam positions are set to park.
        /// </summary>
        public void ManualBend(double angle, CommandStepType lastStepType)
        {
            Command cmd;

            bool isUp = angle > 0;
            
            double p1 = 10.0;
            double p2 = 0;
            double p3 = 0;
            double speed = isUp ? BendSpeedBendingL : BendSpeedBendingU;

            double bendAngle = 150.0 + Math.Abs(angle);
            if (Math.Abs(angle) > 1)
            {
                if(isUp)
                    bendAngle += Material.GetOverbend(angle) + MachineConfigService.Instance.ConfigData.LowerBending.GetCorrection(angle);
                else
                    bendAngle += Material.GetOverbend(angle) + MachineConfigService.Instance.ConfigData.UpperBending.GetCorrection(angle);
            }

            if (isUp)
                CheckToolRadius(BendCheekPosition.Lower, BendPathType.Standard, p1);
            else
                CheckToolRadius(BendCheekPosition.Upper, BendPathType.Standard, p1);

            if (bendAngle > 305)
                bendAngle = 305;

            if (isUp)
                p2 = bendAngle;
            else
                p3 = bendAngle;

            if(clampingPos > PreClamp)
            {
                cmd = new CommandClampingClose(FullClamp, ClampSpeedClose);
                cmd.IsBlocking = true;
                Commands.Add(cmd);
                clampingPos = FullClamp;
            }

            cmd = new CommandBendingMoveSync(p2, BendSpeedMoveSyncL, p3, BendSpeedMoveSyncU);
            cmd.IsBlocking = true;
            Commands.Add(cmd);

            // move back to park position
            if (isUp)
                cmd = new CommandBendingMoveC(0, MachineConfigService.Instance.LowerParkPosition, BendSpeedMoveBackL, true);
            else
                cmd = new CommandBendingMoveC(1, MachineConfigService.Instance.UpperParkPosition, BendSpeedMoveBackU, true);
            Commands.Add(cmd);
            lowerBeamPos = MachineConfigService.Instance.LowerParkPosition;
            upperBeamPos = MachineConfigService.Instance.UpperParkPosition;

            // Records the bend for FinalizeCommands, which treats a Down direction specially, and
            // clears wasPress.
            lastBend = Math.Abs(angle);
            lastBendDirection = isUp ? BendDirection.Up : BendDirection.Down;
            wasPress = false;
        }

        /// <summary>
        /// Queues a hem by the lower beam with the SmartHem tool path. The gripper retracts past
        /// the flap, the clamp opens to maximum, and the gripper returns, optionally regripping.
        /// The lower beam then rises in stages to 240, 300, the configured pre-hem position and
        /// back to 300. After a 2 mm gripper feed, the beam opens to a flap-dependent position and
        /// returns to 150.
        /// </summary>
        public void SmartHem(double length, double flapSize, int hemType, double hemOffset, bool pressRelease, ProfileExecutingStep data)
        {
            Command cmd = null;

            logger.Information("SmartHem opening {0:0.00} - gripperOffset {1:0.00}", flapSize, hemOffset);

            // disable ref gripper
            bool disRefGripper = MachineConfigService.Instance.ConfigData.UpperBending.SmartHemDisableGripper;
            double finalGripperOffset = hemOffset;
            double smartHemPreHemPosition = MachineConfigService.Instance.ConfigData.UpperBending.SmartHemPrePosition;
            double speed = MachineConfigService.Instance.ConfigData.SpeedSettings.PinchSpeed;

            CheckToolRadius(BendCheekPosition.Lower, BendPathType.SmartHem, -1, true, 150);

            cmd = new CommandGripperEnable(true);
            Commands.Add(cmd);

            cmd = new CommandClampingMove(ClampOpen + 10, ClampSpeedOpen);
            Commands.Add(cmd);

            // With a back rest, the gripper returns 120 further and performs a take 90
            // (DistGripperBack - DistInGripper) back. It then sets DistInGripper to 95, and that
            // value stays for every later step.
            bool hasBackRest = DistInGripper < 95 && pressRelease;

            // This retract target is not stored in GripperPos, so the next move goes to GripperPos
            // (+120) relative to the position before the retract.
            double val = GripperPos - length - 20;
            cmd = new CommandGripperMove(val, 200, GetConicityFingerPos(ReferencePoint, ReferencePoint2, ReferencePoint3));
            Commands.Add(cmd);

            double clampMax = MachineConfigService.Instance.ConfigData.Clamping.CLAMPING_MAX;

            // Move clamping to max
            cmd = new CommandClampingMove(clampMax, ClampSpeedOpen);
            Commands.Add(cmd);
            clampingPos = clampMax;

            // Finalize gripper finger position
            val = GripperPos + (hasBackRest ? 120 : 0);
            cmd = new CommandGripperMove(val, 200, GetConicityFingerPos(ReferencePoint, ReferencePoint2, ReferencePoint3));
            Commands.Add(cmd);

            // Fake taking
            if (hasBackRest)
            {
                cmd = new CommandGripperOpen();
                Commands.Add(cmd);

                val = GripperPos - (DistGripperBack - DistInGripper);
                cmd = new CommandGripperTake(val, 100, GetConicityFingerPos(ReferencePoint, ReferencePoint2, ReferencePoint3));
                Commands.Add(cmd);

                DistInGripper = 95;
                GripperPos = val;
            }

            cmd = new CommandGripperEnable(true);
            Commands.Add(cmd);
            // Move lower bender up (into start position)
            cmd = new CommandBendingMoveC(0, 240, BendSpeedBendingL);
            Commands.Add(cmd);

            val = GripperPos + finalGripperOffset;
            cmd = new CommandGripperMove(val, 200, GetConicityFingerPos(ReferencePoint, ReferencePoint2, ReferencePoint3));
            Commands.Add(cmd);
            cmd = new CommandGripperEnable(true);
            Commands.Add(cmd);

            // Start bending
            cmd = new CommandBendingMoveC(0, 300, BendSpeedBendingL);
            Commands.Add(cmd);

            cmd = new CommandBendingMoveC(0, smartHemPreHemPosition, 70);
            Commands.Add(cmd);

            cmd = new CommandBendingMoveC(0, 300, 70);
            Commands.Add(cmd);

            
            // Gripper reference is disabled here when the SmartHem configuration asks for it;
            // GripperPos keeps the 2 mm feed.
            val = GripperPos - 2;
            cmd = new CommandGripperMove(val, 200, GetConicityFingerPos(ReferencePoint, ReferencePoint2, ReferencePoint3));
            Commands.Add(cmd);
            cmd = new CommandGripperEnable(!disRefGripper);
            Commands.Add(cmd);

            GripperPos = val;

            // opening depends on flap size, limited by the axis limits
            double posOpen = 300 + (5 - flapSize) * 10;
            double maxOpen = Math.Max(MachineConfigService.Instance.ConfigData.AxisParamLowerBendV.SWLimitNeg, MachineConfigService.Instance.ConfigData.AxisParamLowerBendV.SWLimitPos);
            if (posOpen > maxOpen)
            {
                logger.Information("Max position of lower bending beam reached.");
                posOpen = maxOpen;
            }

            if (posOpen > smartHemPreHemPosition)
            {
                cmd = new CommandBendingMoveC(0, posOpen, 70);
                Commands.Add(cmd);
            }
            else
            {
                logger.Information("SmartHem opening greater than hem pre-position (check settings).");
            }

            cmd = new CommandBendingMoveC(0, 300, BendSpeedBendingL);
            Commands.Add(cmd);

            cmd = new CommandBendingMoveC(0, 150, BendSpeedMoveBackL);
            Commands.Add(cmd);

            lowerBeamPos = 150;
        }



        /// <summary>
        /// Presses a hem flat with the clamp. With a gripper, the gripper pulls the sheet back by
        /// length plus 7 or 17 under the opened clamp, then feeds back by 1 plus hemOffset. The
        /// press target is a distance for two-layer type 2 hems, otherwise the material press
        /// force. The clamp then opens to at least 90 with blocking, and wasPress is set. For
        /// isDown, the upper beam parks beforehand and the lower beam lifts to 220 during the move.
        /// </summary>
        public void Press(bool isDown, double length, double flapSize, int hemType, double hemOffset, double speedFact)
        {
            Command cmd = null;


            if(isDown)
            {
                cmd = new CommandBendingMoveC(1, BeamParkBend, BendSpeedMoveSyncU);
                cmd.IsBlocking = false;
                Commands.Add(cmd);
                // The command sends BeamParkBend (80), while the stored upper position is set to
                // BeamPark (22).
                upperBeamPos = BeamPark;
            }

            // Clamp opening for the press: the angle for (length + 20) × 1.2. Example: length 20
            // asks for 48.
            double optClamp = ClampingMotor.DistanceToAngle((length + 20) * 1.2, true);
            double openTime = optClamp / ClampSpeedOpen;

            double closeTime = CalcMoveTime(optClamp, ClampSpeedOpen, 3009);

            double p3 = 0;
            if (UseGripper && DistInGripper > 0)
            {
                // Open gripper
                cmd = new CommandClampingMove(ClampOpen, ClampSpeedOpen * 0.9);
                Commands.Add(cmd);

                if(isDown)
                {
                    cmd = new CommandClampingMove(optClamp, ClampSpeedOpen);
                    cmd.IsBlocking = false;
                    Commands.Add(cmd);
                }

                cmd = new CommandGripperEnable(true);
                Commands.Add(cmd);

                // The extra pull-back is 17 when the press opening exceeds 130, else 7, plus 2
                // more when not pressing down. Example: length 20, opening 120, up: p3 =
                // GripperPos - 29.
                int dx = optClamp> 130 ? 17 : 7;
                p3 = GripperPos - length - dx - (!isDown ? 2 : 0);
                double gripDist = Math.Abs(p3 - GripperPos);

                // fahrzeit
                double ta = gripDist / openTime;

                if (isDown && UseGripper && DistInGripper > 0)
                {
                    // Move gripper in position forward
                    cmd = new CommandGripperMove(GripperPos - 5, GripperSpeedBackward, GetConicityFingerPos(ReferencePoint, ReferencePoint2, ReferencePoint3));
                    Commands.Add(cmd);

                    // Move lower benber up (so sheet stays under beam during clamping)
                    cmd = new CommandBendingMoveC(0, 220, BendSpeedMoveSyncL);
                    cmd.IsBlocking = false;
                    Commands.Add(cmd);
                }

                // Estimated beam time: lower beam from its stored position to 150, plus a 70 move,
                // each at the sync speed with acceleration 1000, plus 0.5.
                double distHeight = CalcMoveTime(150 - lowerBeamPos, BendSpeedMoveSyncL, 1000) + CalcMoveTime(70, BendSpeedMoveSyncL, 1000) + 0.5;

                double gripSpeedPress = CalcMoveTime(gripDist, 200, 5000);

                // Going down, the gripper speed of 200 is scaled by its own move time at 200
                // (acceleration 5000) divided by the beam time. Going up, the factor stays 1. The
                // gripper move blocks only when the opening is above 100.
                double gripFactor = 1;
                if (isDown)
                    gripFactor = gripSpeedPress / distHeight;

                cmd = new CommandGripperMove(p3, 200 * gripFactor, GetConicityFingerPos(ReferencePoint, ReferencePoint2, ReferencePoint3));
                cmd.IsBlocking = optClamp > 100;
                Commands.Add(cmd);
            }
            // close clamping

            if (! isDown)
            {
                cmd = new CommandClampingMove(optClamp, ClampSpeedOpen);
                Commands.Add(cmd);
            }

            if(isDown && UseGripper && DistInGripper > 0)
            {
                // Move lower benber up (so sheet stays under beam during clamping)
                cmd = new CommandBendingMoveC(0, 220, BendSpeedMoveBackL);
                Commands.Add(cmd);
            }

            // Move gripper to final peak position
            p3 = GripperPos - 1 + hemOffset;
            cmd = new CommandGripperMove(p3, GripperSpeedBackward, GetConicityFingerPos(ReferencePoint, ReferencePoint2, ReferencePoint3));
            Commands.Add(cmd);

            GripperPos = p3;
            cmd = new CommandGripperEnable(false);
            Commands.Add(cmd);

            if (isDown && UseGripper && DistInGripper > 0)
            {
                cmd = new CommandBendingMoveC(0, 150, BendSpeedMoveSyncL);
                cmd.IsBlocking = true;
                Commands.Add(cmd);
            }

            // For hem type 2 with a flap at least twice the thickness, the clamp presses to a
            // distance of flapSize - 1, floored at 0. Otherwise it uses the material press force,
            // raised to the manual minimum.
            if (flapSize >= Material.Thickness * 2 && hemType == 2)
            {
                double flapDist =flapSize - 1;
                if (flapDist < 0)
                    flapDist = 0;
                optClamp = ClampingMotor.DistanceToAngle(flapDist, true);
            }
            else
            {
                optClamp = Material.MaterialBendInfo.PressForce;

                if (optClamp < MachineConfigService.Instance.ConfigData.Clamping.CLAMPING_MANUAL_MIN)
                    optClamp = MachineConfigService.Instance.ConfigData.Clamping.CLAMPING_MANUAL_MIN;
            }

            // Press sheet
            cmd = new CommandClampingPress(optClamp, ClampSpeedClose * speedFact);
            cmd.IsBlocking = !isDown;
            Commands.Add(cmd);

            // Park lower bending beam
            if (isDown && UseGripper && DistInGripper > 0)
            {
                cmd = new CommandBendingMoveC(0, BeamParkBend, BendSpeedMoveSyncL);
                cmd.IsBlocking = false;
                Commands.Add(cmd);
                lowerBeamPos = BeamPark;

                // due to new Cherry position
                CamIn(0, lowerToolRadius, Material.Thickness, false);
            }

            // open clamp
            cmd = new CommandClampingMoveMin(90, ClampSpeedOpen);
            cmd.IsBlocking = true;
            Commands.Add(cmd);
            clampingPos = 90;

            lastBend = 0;
            wasPress = true;
        }

        /// <summary>
        /// Flattens a hem that needs the sheet regripped. dls is the horizontal reach of height at
        /// 40 degrees: height 20 gives about 23.8. The opening is the angle for (height + 30) ×
        /// 1.2, capped at 170. With a gripper, the sheet is pulled back, fed in, clamped, and the
        /// gripper releases and backs off. The sheet is pressed, the clamp reopens, and the gripper
        /// returns in steps to regrip. Without a gripper, only open, feed and press are queued.
        /// </summary>
        public void PressReLoad(double height, double flapSize, int hemType, double hemOffset)
        {
            Command cmd = null;

            double dls = height / Math.Tan(MathUtil.Deg2Rad(40));
            double optClamp = ClampingMotor.DistanceToAngle(((height) + 30) * 1.2, true);
            optClamp = Math.Min(optClamp, 170);

            double p3 = 0;
            if (UseGripper && DistInGripper > 0)
            {
                // Open gripper
                cmd = new CommandClampingMove(ClampOpen, ClampSpeedOpen * 0.9 );
                Commands.Add(cmd);

                cmd = new CommandGripperEnable(true);
                Commands.Add(cmd);

                // This pull-back target is not stored, so the following feed is relative to the
                // GripperPos before the pull-back.
                p3 = GripperPos - dls - 2;
                cmd = new CommandGripperMove(p3, 200, GetConicityFingerPos(ReferencePoint, ReferencePoint2, ReferencePoint3));
                Commands.Add(cmd);

                cmd = new CommandClampingMove(optClamp, ClampSpeedOpen);
                Commands.Add(cmd);

                p3 = GripperPos - 1 + hemOffset;
                cmd = new CommandGripperMove(p3, GripperSpeedBackward, GetConicityFingerPos(ReferencePoint, ReferencePoint2, ReferencePoint3));
                Commands.Add(cmd);
                GripperPos = p3;

                // clamp to middle (for enough power)
                optClamp = ClampingMotor.DistanceToAngle(20, true);
                cmd = new CommandClampingMove(optClamp, ClampSpeedClose);
                Commands.Add(cmd);



                // Open gripper
                cmd = new CommandGripperOpen();
                Commands.Add(cmd);

                p3 = GripperPos + DistInGripper + 20;         // Add some offset here !
                cmd = new CommandGripperMove(p3, 200, GetConicityFingerPos(ReferencePoint, ReferencePoint2, ReferencePoint3));
                Commands.Add(cmd);


                // press with 1kN to flatten
                optClamp = Material.MaterialBendInfo.PressForce;
                cmd = new CommandClampingPress(optClamp, ClampSpeedClose);
                Commands.Add(cmd);

                // release with 2mm above hemming surface
                ClampOpen = ClampingMotor.DistanceToAngle(Material.Thickness * 2 + 4, true);    // Add some offset here !
                cmd = new CommandClampingMove(ClampOpen, ClampSpeedOpen * 0.9);
                Commands.Add(cmd);



                // move gripper back in 30mm and 80mm step

                p3 = p3 - 30 - DistGripperBack;
                if (p3 < 15)
                {
                    // move far back to catch finger
                    var dx = 15 - p3;
                    p3 += DistGripperBack;
                    cmd = new CommandGripperMove(p3, 200, GetConicityFingerPos(ReferencePoint, ReferencePoint2, ReferencePoint3));
                    Commands.Add(cmd);
                    cmd = new CommandGripperClose();
                    Commands.Add(cmd);


                    // move last move back
                    p3 = p3 + dx + 20;
                    cmd = new CommandGripperMove(p3, 200, GetConicityFingerPos(ReferencePoint, ReferencePoint2, ReferencePoint3));
                    Commands.Add(cmd);

                    // open gripper
                    cmd = new CommandGripperOpen();
                    Commands.Add(cmd);
                    p3 = p3 - DistGripperBack - 10;
                }


                cmd = new CommandGripperMove(p3, 80, GetConicityFingerPos(ReferencePoint, ReferencePoint2, ReferencePoint3));
                Commands.Add(cmd);

                // Adding DistGripperBack - DistInGripper puts the gripper back at the holding
                // offset before it closes, and GripperPos records that position.
                p3 = p3 + DistGripperBack - DistInGripper;
                cmd = new CommandGripperMove(p3, 200, GetConicityFingerPos(ReferencePoint, ReferencePoint2, ReferencePoint3));
                Commands.Add(cmd);

                cmd = new CommandGripperClose();
                Commands.Add(cmd);

                GripperPos = p3;
            }
            else
            {
                // No gripper - only 1 step necessary !
                cmd = new CommandClampingMove(optClamp, ClampSpeedOpen);
                Commands.Add(cmd);

                p3 = GripperPos - 1 + hemOffset;
                cmd = new CommandGripperMove(p3, GripperSpeedBackward, GetConicityFingerPos(ReferencePoint, ReferencePoint2, ReferencePoint3));
                Commands.Add(cmd);
                GripperPos = p3;

                // press with 1kN to flatten
                optClamp = Material.MaterialBendInfo.PressForce;
                cmd = new CommandClampingPress(optClamp, ClampSpeedClose);
                Commands.Add(cmd);
            }
            
            
            // Sets wasPress only. Unlike Press, clampingPos and lastBend are left unchanged.
            wasPress = true;
        }

        /// <summary>
        /// Presses to the given distance and opens to at least 90, both blocking. clampingPos ends
        /// at 90 and lastBend at 0.
        /// </summary>
        public void ManualPress(double distance)
        {
            Command cmd = null;
            double optClamp = ClampingMotor.DistanceToAngle(distance, true);
            cmd = new CommandClampingPress(optClamp, ClampSpeedClose);
            cmd.IsBlocking = true;
            Commands.Add(cmd);
            clampingPos = optClamp;

            // open clamp
            cmd = new CommandClampingMoveMin(90, ClampSpeedOpen);
            cmd.IsBlocking = true;
            Commands.Add(cmd);
            clampingPos = 90;

            lastBend = 0;
        }

        #endregion
        #region Tools

        /// <summary>
        /// Loads a tool on beam pos (0 lower, otherwise upper). It queues the HMI table command,
        /// which always blocks, then the table select and cam-in commands, whose blocking follows
        /// isBlocking. It then sets that beam's speeds and turning points from the radius. Defaults
        /// are sync 100, bend 100, back 120. Bend drops to 60 for radius over 10 or thickness over
        /// 1.5, sync to 90 from radius 12, and all three to 30 from radius 14. Example: radius 12,
        /// thickness 1 gives 90/60/120.
        /// </summary>
        private void CamIn(int pos, double toolRadius, double thickness, bool isBlocking = true)
        {
            Command cmd = new CommandHMITable(pos, toolRadius, thickness, 1.5, BendPathType.Standard);
            cmd.IsBlocking = true;
            Commands.Add(cmd);

            cmd = new CommandBendingSelectTable();
            cmd.SetCommandParam(new object[] { pos });
            cmd.IsBlocking = isBlocking;
            Commands.Add(cmd);

            cmd = new CommandBendingCamin();
            cmd.SetCommandParam(new object[] { pos });
            cmd.IsBlocking = isBlocking;
            Commands.Add(cmd);

            double sync = 100, mid = 100, park=120;
            if (toolRadius > 10 || Material.Thickness > 1.5)
                mid = 60;
            if(toolRadius >= 10)
            {
                sync = 100;
            }
            if(toolRadius >= 12)
            {
                sync = 90;
            }

            if (toolRadius >= 14)
            {
                mid = 30;
                park = 30;
                sync = 30;
            }
            

            if (pos == 0)
            {
                BendSpeedMoveSyncL = sync;
                BendSpeedBendingL = mid;
                BendSpeedMoveBackL = park;
                turningPointsLower = GetTurningPoints(BendBeamPos.Down, toolRadius);
            }
            else
            {
                BendSpeedMoveSyncU = sync;
                BendSpeedBendingU = mid;
                BendSpeedMoveBackU = park;
                turningPointsUpper = GetTurningPoints(BendBeamPos.Up, toolRadius);
            }
        }

        private void CheckBendingBeam(ProfileExecutingStep data)
        {
            // An upward bend uses the lower cheek and a downward bend the upper one.
            BendCheekPosition pos = data.IsUp ? BendCheekPosition.Lower : BendCheekPosition.Upper;
            CheckToolRadius(pos, BendPathType.Standard, data.ToolRadius);
        }

        /// <summary>
        /// Disables every command whose ID lies in the inclusive range between from and to in the
        /// enum's numeric order. Commands stay in the list.
        /// </summary>
        public void DisableCommands(CommandID from, CommandID to)
        {
            for (int i = 0; i < Commands.Count; ++i)
            {
                if(Commands[i].ID >= from && Commands[i].ID <= to)
                {
                    Commands[i].Enabled = false;
                }
            }
        }

        private IInterpolation[] splineBendCorrectionUpper;
        private IInterpolation[] splineBendCorrectionLower;
        private List<double> turningPointsUpper;
        private List<double> turningPointsLower;

        /// <summary>
        /// Returns the five correction curves of one beam evaluated at angle, each rounded to 2
        /// decimals: pos 0 reads the lower curves, any other value the upper ones.
        /// </summary>
        public double[] GetBendCorrection(int pos, double angle)
        {
            double[] corr = new double[5];

            for (int i = 0; i < 5; ++i)
            {
                if (pos == 0)
                    corr[i] = Math.Round(splineBendCorrectionLower[i].Interpolate(angle), 2);
                else
                    corr[i] = Math.Round(splineBendCorrectionUpper[i].Interpolate(angle), 2);
            }

            return  corr;
        }

        #endregion

        #region Misc

        /// <summary>
        /// Time for a move with linear acceleration and braking. The two ramps cover v²/(2a) each
        /// and the rest is travelled at v, so the result equals dist/v + v/a. Example: 100 at v
        /// 200, a 5000 gives 0.5 + 0.04 = 0.54.
        /// </summary>
        private double CalcMoveTime(double dist, double v, double a)
        {
            double sk = 0;
            double tb = v / a;
            double sa = 0.5 * a * Math.Pow(tb, 2.0);
            double sb = dist - 2 * sa;
            double tve = sb / v;
            double tg = tve + (2 * tb);
            return tg;
        }

        /// <summary>
        /// Index of the last command that is not a NOP. Returns 0 when the list is empty or holds
        /// only NOPs.
        /// </summary>
        private int LastCommandIdx()
        {
            int t = Commands.Count - 1;
            while (t >= 0 && Commands[t].ID == CommandID.nop) t--;

            if (t < 0) t = 0;
            return (t);
        }

        /// <summary>
        /// Single pass over the finished list that replaces bend targets with scaled positions from
        /// tool paths. Each HMI table command sets the lower or upper path by its first integer
        /// parameter, using its first real parameter. Later single-beam bend commands are scaled
        /// with the path of their beam. Sync moves are scaled only once both paths exist. Commands
        /// before the first matching table command are left as they are.
        /// </summary>
        public void ScaleBendSteps()
        {
            BendingBeam bendingBeam = new BendingBeam(Material);
            BendingBeamPosition[] lowerPoints = null;
            BendingBeamPosition[] upperPoints = null;

            for (int i = 0; i < Commands.Count; ++i)
            {
                // read turning points
                if (Commands[i].ID == CommandID.hmi_table)
                {
                    if (Commands[i].PlcCommand.iParam[0] == 0)
                        lowerPoints = bendingBeam.CreateToolPath_Lower(false, true, Commands[i].PlcCommand.rParam[0]);
                    else
                        upperPoints = bendingBeam.CreateToolPath_Lower(false, true, Commands[i].PlcCommand.rParam[0]);
                }

                if (Commands[i].ID == CommandID.bending_move_bend)
                {
                    int up = Commands[i].PlcCommand.iParam[0];
                    double p = Commands[i].PlcCommand.rParam[0];
                    if (up == 0 && lowerPoints != null)
                        Commands[i].PlcCommand.rParam[0] = GetScaledBendTarget(lowerPoints, p);
                    else
                        if (up == 1 && upperPoints != null)
                        Commands[i].PlcCommand.rParam[0] = GetScaledBendTarget(upperPoints, p);
                }
                else
                if (Commands[i].ID == CommandID.bending_move_sync)
                {
                    double pa = Commands[i].PlcCommand.rParam[0];
                    double pb = Commands[i].PlcCommand.rParam[2];
                    if(lowerPoints != null && upperPoints != null)
                    {
                        Commands[i].PlcCommand.rParam[0] = GetScaledBendTarget(lowerPoints, pa);
                        Commands[i].PlcCommand.rParam[2] = GetScaledBendTarget(upperPoints, pb);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the rounded ScaledTargetPosition of the first entry whose TargetPosition is not
        /// below angle. With ascending entries, that is the nearest point at or above angle. When
        /// every entry is below angle, angle is returned unchanged.
        /// </summary>
        private double GetScaledBendTarget(BendingBeamPosition[] points, double angle)
        {
            int idx = 0;
            while (idx < points.Length && points[idx].TargetPosition < angle)
            {
                idx++;
            }

            if (idx < points.Length)
                return Math.Round(points[idx].ScaledTargetPosition, 3);
            return angle;
        }

        public void AddNop()
        {
            Commands.Add(new CommandNOP());
        }

        /// <summary>
        /// Sets the gripper offset and loads counter 1 with ct; LoopTo decrements both on each
        /// pass.
        /// </summary>
        public void SetGripperOffset(double offset, int ct)
        {
            Commands.Add(new CommandGripperSetOffset(offset));
            Commands.Add(new CommandSetCounter(1, (short)ct));
        }

        /// <summary>
        /// Queues a cut after the bend: park the beams, with the lower one at 0, then move the
        /// sheet to the cutter with an opening of twice the thickness, then cut. The conditional
        /// jump goes before the cut when restInside is false and after it when true. The jump
        /// object is returned in either case.
        /// </summary>
        public Command CutAfterBend(double width, bool restInside)
        {
            Command cmd = null;

            Commands.Add(new CommandComment("CUT AFTER BEND"));
            cmd = new CommandJumpEq(1, 1, 0);

            if (!restInside)
                Commands.Add(cmd);

            ParkBendingBeams(true);
            // Passing -DistCutterFront makes MoveGripper's target the negative cutter distance
            // minus the holding offset for the current GripPos.
            MoveGripper(-DistCutterFront, BendDirection.Unknown, Material.Thickness * 2);
            Cut();

            if (restInside)
                Commands.Add(cmd);

            return cmd;
        }

        /// <summary>
        /// Closes a repeat loop. It decrements the gripper offset by width and counter 1 by one,
        /// then jumps to step + 1 while the counter is not 0. SetGripperOffset must have loaded
        /// counter 1 beforehand.
        /// </summary>
        public void LoopTo(double width, int step)
        {
            Commands.Add(new CommandComment("LOOP"));
            Commands.Add(new CommandGripperDecOffset(width));
            Commands.Add(new CommandDecCounter(1));

            Commands.Add(new CommandJumpNeq(1, 0, (short)(step+1)));
        }

        #endregion
    }
}
