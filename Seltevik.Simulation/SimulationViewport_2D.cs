/*
 * Draws a 2D side view of a bending machine in a WPF Eyeshot Design control and moves its parts to
 * show clamping, bending, the gripper and the sheet. LoadMachineModel (XY plane) or
 * LoadMachineModel2 (XZ plane) must run first: it builds layers, nested blocks and the movement
 * entities that every later method uses. LoadSheet then creates the Sheet objects and builds
 * linear splines that map a position value to wedge and bend axis values, and Bend, Pinch and the
 * MoveUpperBend/MoveLowerBend overloads read those splines. After SetOnline, the
 * SimulationController pushes values into ValueChanged, which sets animated targets; offline
 * callers move parts directly and then regenerate and redraw. The park-position and collision
 * searches clone tool contours, push them through the same wedge and bend transformations, and
 * intersect them with convex hulls of sheet points or with the clamping contours.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Graphics;
using devDept.Geometry;
using devDept.Eyeshot.Labels;
using Seltevik.Simulation.Entities;
using Seltevik.Simulation.Util;
using Seltevik.Simulation.Sheet;
using Seltevik.Simulation.Controller;
using MathNet.Numerics.Interpolation;
using System.Diagnostics;
using System.Windows.Threading;
using Serilog;
using Seltevik.Config;

using System.IO;
using Vector3D = devDept.Geometry.Vector3D;
using Vector2D = Seltevik.Core.Util.Vector2D;
using MathUtil = Seltevik.Core.Util.MathUtil;
using Point = devDept.Eyeshot.Entities.Point;

namespace Seltevik.Simulation
{
    /// <summary>
    /// Eyeshot Design control that owns the whole machine model, the sheet entities and the
    /// mouse-drag handling; it receives controller values through IComponentConsumer.ValueChanged.
    /// </summary>
    public class SimulationViewport_2D : devDept.Eyeshot.Control.Design, IComponentConsumer
    {
        /// <summary>
        /// Backing value for FingerPos; the setter also writes it into gripper.Offset.
        /// </summary>
        private double _fingerOffset;

        /// <summary>
        /// Reading returns the value last assigned here, which can differ from gripper.Offset after
        /// a mouse drag or a SetFingerPos call. Assigning needs the gripper entity, so a
        /// LoadMachineModel variant must have run.
        /// </summary>
        public double FingerPos
        {
            get
            {
                return _fingerOffset;
            }
            set
            {
                _fingerOffset = value;
                gripper.Offset = _fingerOffset;
            }
        }

        /// <summary>
        /// Assigning calls MoveUpperBend, which evaluates splineUpperWedge and splineUpperBend, so
        /// the splines built by LoadSheet must exist. The entities are moved but not regenerated or
        /// redrawn here.
        /// </summary>
        public double UpperBendPos
        {
            get { return upperBendPos; }

            set
            {
                upperBendPos = value;
                MoveUpperBend(upperBendPos);
            }
        }

        /// <summary>
        /// Same as UpperBendPos for the lower beam: assigning evaluates the lower splines through
        /// MoveLowerBend and does not redraw.
        /// </summary>
        public double LowerBendPos
        {
            get { return lowerBendPos; }

            set
            {
                lowerBendPos = value;
                MoveLowerBend(lowerBendPos);
            }
        }

        /// <summary>
        /// Enables dragging entities on the UpperBend layer in the mouse handlers and makes
        /// SetBendPos(double) call MoveUpperBend, unless IsManualMoveLowerBend is also set.
        /// </summary>
        public bool IsManualMoveUpperBend { get; set; }

        /// <summary>
        /// Enables dragging the LowerBend layer; SetBendPos(double) checks this flag before
        /// IsManualMoveUpperBend.
        /// </summary>
        public bool IsManualMoveLowerBend { get; set; }

        /// <summary>
        /// Gate for the drag gesture in OnMouseMove that toggles between spline bending and smart
        /// bending.
        /// </summary>
        public bool IsSmartBendEnabled { get; set; }

        /// <summary>
        /// While set, dragging a beam does not move it: pressing the beam opposite to the manual
        /// one arms the smart-bend toggle instead, and OnMouseUp raises no bend-position events.
        /// </summary>
        public bool IsShowBendStart { get; set; }

        /// <summary>
        /// Smart flag of the last Bend call; OnSmartBendChanged reports it, and the toggle drag
        /// passes its negation back into Bend.
        /// </summary>
        public bool IsSmartBend { get; set; }

        /// <summary>
        /// When no park position is stored, Bend and Pinch search a collision-free park position
        /// with FindUpperParkPosition/FindLowerParkPosition instead of sending the idle beam home.
        /// </summary>
        public bool IsAutoMovePark { get; set; }

        /// <summary>
        /// Forces Bend and Pinch to use the stored upperBendPos/lowerBendPos even when it is zero,
        /// which otherwise means no park position is set.
        /// </summary>
        public bool IsManualSetParkPosition { get; set; }

        /// <summary>
        /// Copied to gripper.Visible in LoadSheet.
        /// </summary>
        public bool IsGripperEnabled { get; set; }

        /// <summary>
        /// Enables dragging the Gripper layer entity with the mouse.
        /// </summary>
        public bool IsManualMoveGripper { get; set; }

        /// <summary>
        /// Plane point where the current drag started; null when no drag is active, and OnMouseMove
        /// checks it before using it. When a drag hits a gripper limit its X is moved to the
        /// pointer so the drag continues from the limit.
        /// </summary>
        private Point3D StartPointerPosition { get; set; }

        /// <summary>
        /// Value at the start of the drag; the new value is StartOffset + (StartPointerPosition.X -
        /// pointer X), so moving the pointer toward smaller X increases it.
        /// </summary>
        private double StartOffset { get; set; }

        /// <summary>
        /// Gripper offset when the button went down; OnMouseUp raises FingerPosChanged only if the
        /// offset now differs from it.
        /// </summary>
        private double OrigOffset { get; set; } = 0;

        /// <summary>
        /// Press flags are set in OnMouseDown and all cleared in OnMouseUp.
        /// </summary>
        private bool IsPressedGripper { get; set; }

        private bool IsPressedLowerBend { get; set; }

        private bool IsPressedUpperBend { get; set; }

        /// <summary>
        /// Park positions in spline input units. Zero means "not set" unless
        /// IsManualSetParkPosition is true; the auto-park search writes found values here and
        /// raises the matching changed event.
        /// </summary>
        private double upperBendPos = 0;
        private double lowerBendPos = 0;
        
        /// <summary>
        /// When true, OnHandleCreated switches to top view and zooms to fit.
        /// </summary>
        public bool IsViewAutomatic { get; set; } = false;
        /// <summary>
        /// Current material, assigned by LoadSheet. Its thickness and bend-radius table are read by
        /// Bend, DrawSheet, ValueChanged, UpdateToolPath and the smart-bend drag, so those need a
        /// loaded sheet.
        /// </summary>
        public Seltevik.Core.Material.Material Material { get; set; }
        /// <summary>
        /// DrawSheet subtracts the neutral-fibre arc length from this length to get the straight
        /// part of the drawn sheet.
        /// </summary>
        private double outer_len = 0;
        private double inner_len = 0;

        private double bend_radius = 1.5;
        
        /// <summary>
        /// Axis values report the movement entities' RealValue, so they need a loaded machine
        /// model.
        /// </summary>
        public double UpperWedgeAxisPos
        {
            get { return upperWedge.RealValue; }
        }

        public double UpperBendAxisPos
        {
            get { return upperBend.RealValue; }
        }

        public double LowerWedgeAxisPos
        {
            get { return lowerWedge.RealValue; }
        }

        public double LowerBendAxisPos
        {
            get { return lowerBend.RealValue; }
        }

        /// <summary>
        /// Last position given to MoveStopper; the gripper drag keeps stopperPos - gripper.Offset
        /// between 15.1 and 1150.
        /// </summary>
        public double StopperPos
        {
            get { return stopperPos; }
        }

        /// <summary>
        /// Upper bound of the park-position searches and of the beam drag; also returned by the
        /// searches when the sheet has no outside part.
        /// </summary>
        private double max_park_pos = 90.0;
        
        /// <summary>
        /// Home axis values used by HomeBending and whenever a beam is not driven by a spline or
        /// auto park; the same wedge and bend values serve both beams.
        /// </summary>
        private double homeWedge = -103;
        private double homeBend = -10;

        /// <summary>
        /// Translation applied after loading to every top-level entity on the Machine, Gripper,
        /// UpperBend and LowerBend layers and to both clamping contour copies; also passed to
        /// upperCheek.GetMovement.
        /// </summary>
        private double offsetX = -2788.071;
        private double offsetY = -1033.5514;

        private double stopperPos = 20;
        /// <summary>
        /// Opening angle for the current minimum sheet thickness from
        /// ClampingMotor.DistanceToOpeningAngle. It caps the torsion-derived cheek angle, makes the
        /// closed upper finger target -0.01 instead of 0 when non-zero, and is reset to 0 by
        /// RemoveSheet.
        /// </summary>
        private double minDist = 0;

        /// <summary>
        /// Angle of the last Bend call, replayed by the smart-bend toggle drag with the mode
        /// switched.
        /// </summary>
        private double lastBendAngle = 0;

        /// <summary>
        /// Reads the clamping configuration singleton; with RadiusClampingBeam_2mm set, the
        /// alternate offset pair is used, the same flag under which the model loaders pick the _r2
        /// clamping DXF files.
        /// </summary>
        public SimulationViewport_2D(bool isViewAutomatic = false)
        {
            this.AskForAntiAliasing = true;            
            this.AskForHardwareAcceleration = true;
            IsViewAutomatic = isViewAutomatic;
            var id = SystemID.GetID();
            if (Seltevik.Config.MachineConfigService.Instance.ConfigData.Clamping.RadiusClampingBeam_2mm)
            {
                offsetX = -2789.937;
                offsetY = -1033.551;
            }
        }

        /// <summary>
        /// Toggles visibility of the Design layer, which the model loaders create.
        /// </summary>
        public void ShowMachineDesign()
        {
            if(Layers["Design"].Visible == false)
            {
                Layers["Design"].Visible = true;
            }else
            {
                Layers["Design"].Visible = false;
            }
        }

        /// <summary>
        /// Builds the machine in the XY plane. Each part is a Region from an embedded DXF, rotated
        /// by PI about the Y axis, which maps (x, y, z) to (-x, y, -z) and so mirrors the drawing
        /// along X. Small Z translations separate overlapping parts in depth. Parts are nested
        /// through blocks: upperCheek holds block Oberteil, which holds upperWedge, which holds
        /// upperBend and its tool; lowerWedge holds lowerBend; gripper holds both fingers, so each
        /// inner part follows its parent's motion.
        /// </summary>
        public void LoadMachineModel()
        {
            Layers.Add("Machine");
            Layers.Add("Design");
            Layers.Add("Sheet");
            Layers.Add("Sheet2");
            Layers.Add("Gripper");
            Layers.Add("UpperBend");
            Layers.Add("LowerBend");
            Layers.Add("Collision");
            Layers.Add("Debug");
            Layers.Add("Mesh");

            Layers["Sheet"].Color = System.Drawing.Color.FromArgb(255, 239, 65, 115);
            Layers["Sheet2"].Color = System.Drawing.Color.FromArgb(255, 239, 65, 115);
            Layers["Design"].Color = System.Drawing.Color.Red;
            Layers["Debug"].Color = System.Drawing.Color.Red;

            // Design data supplies clamp points, home points, move directions and clampOffsetX.
            var design = MechDesignData.GetDesignData();

            // A BendingBeam without material provides the initial offsets of the four beam
            // movements; LoadSheet replaces it with one built for the real material.
            bendingBeam = new BendingBeam(Core.Material.Material.NoMaterial);
            bendingBeam.CreateToolPath_Lower2(true, true, 8.0);

            // Collision contours: holder and tool curves in block coordinates. The park searches
            // and BendCollisionDetection clone each one and transform the clone through the wedge
            // and bend movements, so each entry must be both an Entity and an ICurve.
            _lowerBendList = new List<ICurve>();
            _upperBendList = new List<ICurve>();

            // Named blocks; the movement entities and block references below refer to them by
            // name. The variables block_upperCover and block_lowerCover hold the blocks named
            // Abdeckung_unten and Abdeckung_oben, so go by the name string, not the variable.
            Block block_base = new Block("Base");
            Blocks.Add(block_base);

            Block block_upperBase = new Block("Oberteil");
            Blocks.Add(block_upperBase);

            Block block_upper = new Block("Keil_oben");
            Blocks.Add(block_upper);

            Block block_upperBend = new Block("WZ_oben");
            Blocks.Add(block_upperBend);

            Block block_lower = new Block("Keil_unten");
            Blocks.Add(block_lower);

            Block block_lowerBend = new Block("WZ_unten");
            Blocks.Add(block_lowerBend);

            Block block_gripper = new Block("Greifer");
            Blocks.Add(block_gripper);

            Block block_fingerUpper = new Block("Finger_oben");
            Blocks.Add(block_fingerUpper);
            Block block_fingerLower = new Block("Finger_unten");
            Blocks.Add(block_fingerLower);

            Block block_upperCover = new Block("Abdeckung_unten");
            Blocks.Add(block_upperCover);

            Block block_lowerCover = new Block("Abdeckung_oben");
            Blocks.Add(block_lowerCover);

            Block block_table = new Block("Tisch");
            Blocks.Add(block_table);

            // Clamp points are copied in design coordinates; the park searches use them as
            // rotation centres for the sheet sweep.
            upperClampPoint = new Point2D();
            upperClampPoint.X = design.UpperClampPosition.X;
            upperClampPoint.Y = design.UpperClampPosition.Y;

            lowerClampPoint = new Point2D();
            lowerClampPoint.X = design.LowerClampPosition.X;
            lowerClampPoint.Y = design.LowerClampPosition.Y;

            // _base is reused for every loaded region; each one is added to its block before the
            // variable is reassigned.
            Region _base = LoadDxf("Staender_Unterteil");
            _base.Rotate(Math.PI, Vector3D.AxisY);
            _base.Translate(0, 0, -0.5);
            _base.Color = System.Drawing.Color.LightGray;
            _base.ColorMethod = colorMethodType.byEntity;
            block_base.Entities.Add(_base);

            _base = LoadDxf("Staender_Oberteil");

            _base.Rotate(Math.PI, Vector3D.AxisY);
            _base.Translate(0, 0, -0.4);
            _base.Color = System.Drawing.Color.Gray;
            _base.ColorMethod = colorMethodType.byEntity;
            block_upperBase.Entities.Add(_base);

            // The configuration flag picks the _r2 variant of the upper clamping beam contour.
            if (MachineConfigService.Instance.ConfigData.Clamping.RadiusClampingBeam_2mm)
            {
                _base = LoadDxf("KW_oben_r2");
            }else
            {
                _base = LoadDxf("KW_oben");
            }
            _base.Rotate(Math.PI, Vector3D.AxisY);

            _base.Color = System.Drawing.Color.FromArgb(79, 182, 247);
            _base.ColorMethod = colorMethodType.byEntity;

            block_upperBase.Entities.Add(_base);
            // Keeps a copy of the clamping beam's first contour, wrapped into a CompositeCurve
            // when it is a single curve, for CheckInsideCollision. Being outside Entities, it gets
            // the offset translation separately further down.
            _upperClamping = ((_base.ContourList[0] as CompositeCurve ?? new CompositeCurve(_base.ContourList[0])).Clone() as CompositeCurve);

            _base = LoadDxf("WZ_Halter_oben");
            _base.Rotate(Math.PI, Vector3D.AxisY);

            _base.Color = System.Drawing.Color.FromArgb(44, 56, 96);
            _base.ColorMethod = colorMethodType.byEntity;
            // The holder's first contour goes into the collision list as is; the searches clone it
            // before transforming.
            _upperBendList.Add(_base.ContourList[0]);
            block_upperBend.Entities.Add(_base);

            // The upper tool geometry comes from a configuration stream for the selected tool
            // name; all of its contours join the collision list.
            _base = LoadTool(MachineConfigService.Instance.GetUpperToolDxfStream(MachineConfigService.Instance.UpperToolName));
            _base.Rotate(Math.PI, Vector3D.AxisY);

            _base.Color = System.Drawing.Color.FromArgb(55, 71, 79);
            _base.ColorMethod = colorMethodType.byEntity;



            _upperBendList.AddRange(_base.ContourList);


            // Reference point at the upper beam's home position inside the tool block;
            // GetUpperBend pushes a clone of it through the movement chain.
            upper = new Point(design.UpperBendingbeam_Home.X, design.UpperBendingbeam_Home.Y);
            block_upperBend.Entities.Add(upper);

            block_upperBend.Entities.Add(_base);

            _base = LoadDxf("Keil_oben");
            _base.Rotate(Math.PI, Vector3D.AxisY);


            _base.Color = System.Drawing.Color.FromArgb(247, 243, 247);
            _base.ColorMethod = colorMethodType.byEntity;
            // The wedge region carries the UpperBend layer name inside its block.
            block_upper.Entities.Add(_base, "UpperBend");


            // Upper beam movement along the design direction, starting at the BendingBeam offset;
            // it sits inside the wedge block, so it moves with the wedge.
            upperBend = new BendingLinearMovement("WZ_Oben", design.MoveDir_UpperBendingbeam, bendingBeam.UpperBendOffset, false);

            block_upper.Entities.Add(upperBend);

            // Upper wedge movement inside the Oberteil block, so it follows the clamping cheek.
            upperWedge = new BendingLinearMovement("Keil_oben", design.MoveDir_UpperWedge, bendingBeam.UpperWedgeOffset, false);

            block_upperBase.Entities.Add(upperWedge);

            _base = LoadDxf("Abdeckung_oben");
            _base.Rotate(Math.PI, Vector3D.AxisY);
            _base.Translate(0, 0, 0.1);


            _base.Color = System.Drawing.Color.LightGray;
            _base.ColorMethod = colorMethodType.byEntity;
            block_lowerCover.Entities.Add(_base);

            // Cover movement along X only; MoveUpperCover feeds it the X part of a scaled
            // direction vector.
            upperCover = new BendingLinearMovement("Abdeckung_oben", Vector2D.UnitX, 0, false);
            block_upperBase.Entities.Add(upperCover);

            _base = LoadDxf("Tisch");
            _base.Rotate(Math.PI, Vector3D.AxisY);
            _base.Translate(0, 0, -0.6);


            _base.Color = System.Drawing.Color.White;
            _base.ColorMethod = colorMethodType.byEntity;
            block_table.Entities.Add(_base);

            // Table movement with two design directions, added at top level on the Machine layer.
            table = new TableMovement("Tisch", design.MoveDir_Table1, design.MoveDir_Table2, false);
            Entities.Add(table, "Machine");

            // Same configuration switch as for the upper clamping beam.
            if (MachineConfigService.Instance.ConfigData.Clamping.RadiusClampingBeam_2mm)
            {
                _base = LoadDxf("KW_unten_r2");
            }
            else
            {
                _base = LoadDxf("KW_unten");

            }

            _base.Rotate(Math.PI, Vector3D.AxisY);

            _base.Color = System.Drawing.Color.FromArgb(79, 182, 247);

            _base.ColorMethod = colorMethodType.byEntity;
            // Copy of the lower clamping contour for collision tests; the lower clamping beam has
            // no movement, so only the offset translation applies to it.
            _lowerClamping = ((_base.ContourList[0] as CompositeCurve ?? new CompositeCurve(_base.ContourList[0])).Clone() as CompositeCurve);

            // The lower clamping beam region goes straight into Entities and never moves.
            Entities.Add(_base, "Machine");

            _base = LoadDxf("Keil_unten");
            _base.Rotate(Math.PI, Vector3D.AxisY);


            _base.Color = System.Drawing.Color.FromArgb(247, 243, 247);
            _base.ColorMethod = colorMethodType.byEntity;
            block_lower.Entities.Add(_base, "LowerBend");

            // Lower beam reference point read back by GetLowerBend.
            lower = new Point(design.LowerBendingbeam_Home.X, design.LowerBendingbeam_Home.Y, 0);
            block_lowerBend.Entities.Add(lower);

            // Lower beam movement inside the lower wedge block.
            lowerBend = new BendingLinearMovement("WZ_unten", design.MoveDir_LowerBendingbeam, bendingBeam.LowerBendOffset, false);

            block_lower.Entities.Add(lowerBend);

            _base = LoadDxf("WZ_Halter_unten");
            _base.Rotate(Math.PI, Vector3D.AxisY);


            _base.Color = System.Drawing.Color.FromArgb(44, 56, 96);
            _base.ColorMethod = colorMethodType.byEntity;

            // The holder's first contour must be a LinearPath; otherwise the cast gives null and
            // Clone throws.
            _lowerBendList.Add(((_base.ContourList[0] as LinearPath).Clone() as LinearPath));
            block_lowerBend.Entities.Add(_base);

            _base = LoadTool(MachineConfigService.Instance.GetLowerToolDxfStream(MachineConfigService.Instance.LowerToolName));
            _base.Rotate(Math.PI, Vector3D.AxisY);


            _base.Color = System.Drawing.Color.FromArgb(55, 71, 79);
            _base.ColorMethod = colorMethodType.byEntity;

            // Only the lower tool's first contour is kept for collision tests, while the upper
            // side keeps every contour.
            _lowerBendList.Add((_base.ContourList[0] as CompositeCurve ?? new CompositeCurve(_base.ContourList[0])).Clone() as CompositeCurve);
            block_lowerBend.Entities.Add(_base);

            _base = LoadDxf("Abdeckung_unten");
            _base.Rotate(Math.PI, Vector3D.AxisY);
            _base.Translate(0, 0, 0.1);


            _base.Color = System.Drawing.Color.LightGray;
            _base.ColorMethod = colorMethodType.byEntity;
            block_upperCover.Entities.Add(_base);

            // Unlike upperCover, which lives in the Oberteil block and follows the cheek, the
            // lower cover sits at top level.
            lowerCover = new BendingLinearMovement("Abdeckung_unten", Vector2D.UnitX, 0, false);
            Entities.Add(lowerCover, "Machine");


            // The finger shape is pre-rotated about its pivot: -1 * (1/180) * PI is -1 degree,
            // then the RotatingMovement below turns it further about the same pivot.
            _base = LoadDxf("Greifer_oben");
            _base.Rotate(Math.PI, Vector3D.AxisY);
            _base.Translate(0.28, 1.7, -0.3);
            _base.Rotate(-1 * (1d / 180d) * Math.PI, Vector3D.AxisZ, new Point3D(2904.511, 1049.426));


            _base.Color = System.Drawing.Color.LightGray;
            _base.ColorMethod = colorMethodType.byEntity;
            block_fingerUpper.Entities.Add(_base);

            // Finger movements live in the Greifer block, so they travel with the gripper;
            // UpdateFinger sets their target angles in radians.
            this.upperFinger = new RotatingMovement("Finger_oben", new Point3D(2904.511, 1049.426), 0.01);
            block_gripper.Entities.Add(this.upperFinger);

            _base = LoadDxf("Greifer_unten");
            _base.Rotate(Math.PI, Vector3D.AxisY);
            _base.Translate(0.3, 1.75, -0.3);
            // The lower finger is pre-rotated by +0.3 degree about its own pivot.
            _base.Rotate(0.3 * (1d / 180d) * Math.PI, Vector3D.AxisZ, new Point3D(2958.511, 1002.426));


            _base.Color = System.Drawing.Color.LightGray;
            _base.ColorMethod = colorMethodType.byEntity;
            block_fingerLower.Entities.Add(_base);

            this.lowerFinger = new RotatingMovement("Finger_unten", new Point3D(2958.511, 1002.426), 0.008);
            block_gripper.Entities.Add(this.lowerFinger);


            _base = LoadDxf("Greifer_Anschlag");

            _base.Rotate(Math.PI, Vector3D.AxisY);
            _base.Translate(0, 0, -0.2);

            _base.Color = System.Drawing.Color.Gray;
            _base.ColorMethod = colorMethodType.byEntity;

            block_gripper.Entities.Add(_base);

            // Gripper movement along X with its initial offset; its Gripper layer is what
            // OnMouseDown tests for a gripper drag.
            gripper = new BendingLinearMovement("Greifer", Vector2D.UnitX, 11.545, false);
            Entities.Add(gripper, "Gripper");
            Entities.Add(new BlockReference("Base"), "Machine");

            // The cheek carries the whole upper assembly through the Oberteil block; it is on the
            // UpperBend layer, so a hit anywhere on the upper assembly reports that layer.
            upperCheek = new ClampingOpenClose("Oberteil", false);
            upperCheek.Translate(0, 0, -0.5);
            Entities.Add(upperCheek, "UpperBend");

            // Lower wedge at top level on the LowerBend layer, carrying the lower beam block.
            lowerWedge = new BendingLinearMovement("Keil_unten", design.MoveDir_LowerWedge, bendingBeam.LowerWedgeOffset, false);
            Entities.Add(lowerWedge, "LowerBend");

            // Only top-level entities on these four layers are shifted. Nested block contents move
            // with their reference, and the dimension and scale lines added afterwards stay in
            // design coordinates.
            foreach (Entity e in Entities)
            {
                if (e.LayerName == "Machine" || e.LayerName == "Gripper" || e.LayerName == "UpperBend" || e.LayerName == "LowerBend")
                {
                    e.Translate(offsetX, offsetY, 0);
                }
            }


            (_lowerClamping as Entity).Translate(offsetX, offsetY, 0);

            // The clamping copies are not in Entities, so they get the same offset explicitly to
            // match the drawn parts.
            _upperClamping.Translate(offsetX, offsetY, 0);
            // Dash pattern of 0.5 drawn, 1 gap, used by the marker and scale lines.
            this.LineTypes.Add(new LineType("l1", new float[]
            {
                0.5f,
                -1,

            }));

            Line desc;

            // Marker lines at X = 15 - clampOffsetX and X = 1150, drawn unshifted.
            desc = new Line(15 - design.clampOffsetX, -0.1, 0, 15 - design.clampOffsetX, -6, 0);
            desc.ColorMethod = colorMethodType.byEntity;
            desc.Color = System.Drawing.Color.Black;
            desc.LineTypeMethod = colorMethodType.byEntity;
            desc.LineTypeName = "l1";
            Entities.Add(desc);

            desc = new Line(15 - design.clampOffsetX, -6, 0, 21, -10, 0);
            desc.ColorMethod = colorMethodType.byEntity;
            desc.Color = System.Drawing.Color.Black;
            desc.LineTypeMethod = colorMethodType.byEntity;
            desc.LineTypeName = "l1";
            Entities.Add(desc);

            desc = new Line(1150, -5, 0, 1150, 5, 0);
            desc.ColorMethod = colorMethodType.byEntity;
            desc.Color = System.Drawing.Color.Black;
            desc.LineTypeMethod = colorMethodType.byEntity;
            desc.LineTypeName = "l1";
            Entities.Add(desc);

            // Adds the scale ticks below the sheet line.
            this.AddLineal(design);

            // Regenerates once after every entity has been added.
            this.Entities.Regen();
        }

        /// <summary>
        /// Builds the same machine in the XZ plane. Each region is rotated PI/2 about X and then PI
        /// about Z: (x, y, 0) becomes (x, 0, y) and then (-x, 0, y), so X is mirrored as in
        /// LoadMachineModel and drawing Y becomes Z. Depth offsets move to Y, movements get
        /// IsPlaneXZ, and the final offset is applied as (offsetX, 0, offsetY).
        /// </summary>
        public void LoadMachineModel2()
        {
            Layers.Add("Machine");
            Layers.Add("Design");
            Layers.Add("Sheet");
            Layers.Add("Sheet2");
            Layers.Add("Gripper");
            Layers.Add("UpperBend");
            Layers.Add("LowerBend");
            Layers.Add("Collision");
            Layers.Add("Debug");
            Layers.Add("Mesh");

            Layers["Sheet"].Color = System.Drawing.Color.FromArgb(255, 239, 65, 115);
            Layers["Sheet2"].Color = System.Drawing.Color.FromArgb(255, 239, 65, 115);
            Layers["Design"].Color = System.Drawing.Color.Red;
            Layers["Debug"].Color = System.Drawing.Color.Red;

            var design = MechDesignData.GetDesignData();

            bendingBeam = new BendingBeam(Core.Material.Material.NoMaterial);
            bendingBeam.CreateToolPath_Lower2(true, true, 8.0);

            _lowerBendList = new List<ICurve>();
            _upperBendList = new List<ICurve>();

            Block block_base = new Block("Base");
            Blocks.Add(block_base);

            Block block_upperBase = new Block("Oberteil");
            Blocks.Add(block_upperBase);

            Block block_upper = new Block("Keil_oben");
            Blocks.Add(block_upper);

            Block block_upperBend = new Block("WZ_oben");
            Blocks.Add(block_upperBend);

            Block block_lower = new Block("Keil_unten");
            Blocks.Add(block_lower);

            Block block_lowerBend = new Block("WZ_unten");
            Blocks.Add(block_lowerBend);

            Block block_gripper = new Block("Greifer");
            Blocks.Add(block_gripper);

            Block block_fingerUpper = new Block("Finger_oben");
            Blocks.Add(block_fingerUpper);
            Block block_fingerLower = new Block("Finger_unten");
            Blocks.Add(block_fingerLower);

            Block block_upperCover = new Block("Abdeckung_unten");
            Blocks.Add(block_upperCover);

            Block block_lowerCover = new Block("Abdeckung_oben");
            Blocks.Add(block_lowerCover);

            Block block_table = new Block("Tisch");
            Blocks.Add(block_table);

            upperClampPoint = new Point2D();
            upperClampPoint.X = design.UpperClampPosition.X;
            upperClampPoint.Y = design.UpperClampPosition.Y;

            lowerClampPoint = new Point2D();
            lowerClampPoint.X = design.LowerClampPosition.X;
            lowerClampPoint.Y = design.LowerClampPosition.Y;

            Region _base = LoadDxf("Staender_Unterteil");
            _base.Rotate(Math.PI / 2, Vector3D.AxisX);
            _base.Rotate(Math.PI, Vector3D.AxisZ);
            _base.Translate(0, 0.4, 0);
            _base.Color = System.Drawing.Color.LightGray;
            _base.ColorMethod = colorMethodType.byEntity;
            block_base.Entities.Add(_base);

            _base = LoadDxf("Staender_Oberteil");
            _base.Rotate(Math.PI / 2, Vector3D.AxisX);
            _base.Rotate(Math.PI, Vector3D.AxisZ);
            _base.Translate(0, 0.5, 0);
            _base.Color = System.Drawing.Color.Gray;
            _base.ColorMethod = colorMethodType.byEntity;
            block_upperBase.Entities.Add(_base);

            if (MachineConfigService.Instance.ConfigData.Clamping.RadiusClampingBeam_2mm)
            {
                _base = LoadDxf("KW_oben_r2");
            }else
            {
                _base = LoadDxf("KW_oben");
            }
            _base.Rotate(Math.PI / 2, Vector3D.AxisX);
            _base.Rotate(Math.PI, Vector3D.AxisZ);

            _base.Color = System.Drawing.Color.FromArgb(79, 182, 247);
            _base.ColorMethod = colorMethodType.byEntity;

            block_upperBase.Entities.Add(_base);
            _upperClamping = ((_base.ContourList[0] as CompositeCurve ?? new CompositeCurve(_base.ContourList[0])).Clone() as CompositeCurve);

            _base = LoadDxf("WZ_Halter_oben");
            _base.Rotate(Math.PI / 2, Vector3D.AxisX);
            _base.Rotate(Math.PI, Vector3D.AxisZ);

            _base.Color = System.Drawing.Color.FromArgb(44, 56, 96);
            _base.ColorMethod = colorMethodType.byEntity;
            _upperBendList.Add(_base.ContourList[0]);
            block_upperBend.Entities.Add(_base);

            _base = LoadTool(MachineConfigService.Instance.GetUpperToolDxfStream(MachineConfigService.Instance.UpperToolName));
            _base.Rotate(Math.PI / 2, Vector3D.AxisX);
            _base.Rotate(Math.PI, Vector3D.AxisZ);

            _base.Color = System.Drawing.Color.FromArgb(55, 71, 79);
            _base.ColorMethod = colorMethodType.byEntity;


            _upperBendList.AddRange(_base.ContourList);


            upper = new Point(design.UpperBendingbeam_Home.X, design.UpperBendingbeam_Home.Y);
            block_upperBend.Entities.Add(upper);

            block_upperBend.Entities.Add(_base);


            _base = LoadDxf("Keil_oben");
            _base.Rotate(Math.PI / 2, Vector3D.AxisX);
            _base.Rotate(Math.PI, Vector3D.AxisZ);


            _base.Color = System.Drawing.Color.FromArgb(247, 243, 247);
            _base.ColorMethod = colorMethodType.byEntity;
            block_upper.Entities.Add(_base, "UpperBend");


            upperBend = new BendingLinearMovement("WZ_Oben", design.MoveDir_UpperBendingbeam, bendingBeam.UpperBendOffset, false);
            // IsPlaneXZ is set on each linear movement in this variant so it moves in the XZ
            // plane.
            upperBend.IsPlaneXZ = true;

            block_upper.Entities.Add(upperBend);

            upperWedge = new BendingLinearMovement("Keil_oben", design.MoveDir_UpperWedge, bendingBeam.UpperWedgeOffset, false);
            upperWedge.IsPlaneXZ = true;
            block_upperBase.Entities.Add(upperWedge);
            
            _base = LoadDxf("Abdeckung_oben");
            _base.Rotate(Math.PI / 2, Vector3D.AxisX);
            _base.Rotate(Math.PI, Vector3D.AxisZ);
            // Depth separation is along Y here, with the sign flipped compared with the Z offsets
            // of LoadMachineModel.
            _base.Translate(0, -0.1, 0);
            

            _base.Color = System.Drawing.Color.LightGray;
            _base.ColorMethod = colorMethodType.byEntity;
            block_lowerCover.Entities.Add(_base);

            upperCover = new BendingLinearMovement("Abdeckung_oben", Vector2D.UnitX, 0, false);
            upperCover.IsPlaneXZ = true;
            block_upperBase.Entities.Add(upperCover);

            _base = LoadDxf("Tisch");
            _base.Rotate(Math.PI / 2, Vector3D.AxisX);
            _base.Rotate(Math.PI, Vector3D.AxisZ);
            _base.Translate(0, 0.6, 0);

            _base.Color = System.Drawing.Color.White;
            _base.ColorMethod = colorMethodType.byEntity;
            block_table.Entities.Add(_base);

            // Same table movement as in the XY model except for the final constructor flag.
            table = new TableMovement("Tisch", design.MoveDir_Table1, design.MoveDir_Table2, true);
            Entities.Add(table, "Machine");

            if (MachineConfigService.Instance.ConfigData.Clamping.RadiusClampingBeam_2mm)
            {
                _base = LoadDxf("KW_unten_r2");
            }
            else
            {

                _base = LoadDxf("KW_unten");
            }

            _base.Rotate(Math.PI / 2, Vector3D.AxisX);
            _base.Rotate(Math.PI, Vector3D.AxisZ);

            _base.Color = System.Drawing.Color.FromArgb(79, 182, 247);

            _base.ColorMethod = colorMethodType.byEntity;

            _lowerClamping = ((_base.ContourList[0] as CompositeCurve ?? new CompositeCurve(_base.ContourList[0])).Clone() as CompositeCurve);
            

            Entities.Add(_base, "Machine");

            _base = LoadDxf("Keil_unten");
            _base.Rotate(Math.PI / 2, Vector3D.AxisX);
            _base.Rotate(Math.PI, Vector3D.AxisZ);


            _base.Color = System.Drawing.Color.FromArgb(247, 243, 247);
            _base.ColorMethod = colorMethodType.byEntity;
            block_lower.Entities.Add(_base, "LowerBend");

            lower = new Point(design.LowerBendingbeam_Home.X, design.LowerBendingbeam_Home.Y, 0);
            block_lowerBend.Entities.Add(lower);

            lowerBend = new BendingLinearMovement("WZ_unten", design.MoveDir_LowerBendingbeam, bendingBeam.LowerBendOffset, false);
            lowerBend.IsPlaneXZ = true;
            block_lower.Entities.Add(lowerBend);

            _base = LoadDxf("WZ_Halter_unten");
            _base.Rotate(Math.PI / 2, Vector3D.AxisX);
            _base.Rotate(Math.PI, Vector3D.AxisZ);


            _base.Color = System.Drawing.Color.FromArgb(44, 56, 96);
            _base.ColorMethod = colorMethodType.byEntity;

            _lowerBendList.Add((_base.ContourList[0] as LinearPath).Clone() as LinearPath);
            block_lowerBend.Entities.Add(_base);

            _base = LoadTool(MachineConfigService.Instance.GetLowerToolDxfStream(MachineConfigService.Instance.LowerToolName));
            _base.Rotate(Math.PI / 2, Vector3D.AxisX);
            _base.Rotate(Math.PI, Vector3D.AxisZ);


            _base.Color = System.Drawing.Color.FromArgb(55, 71, 79);
            _base.ColorMethod = colorMethodType.byEntity;

            _lowerBendList.Add((_base.ContourList[0] as CompositeCurve ?? new CompositeCurve(_base.ContourList[0])).Clone() as CompositeCurve);
            block_lowerBend.Entities.Add(_base);

            _base = LoadDxf("Abdeckung_unten");
            _base.Rotate(Math.PI / 2, Vector3D.AxisX);
            _base.Rotate(Math.PI, Vector3D.AxisZ);
            _base.Translate(0, -0.1, 0);


            _base.Color = System.Drawing.Color.LightGray;
            _base.ColorMethod = colorMethodType.byEntity;
            block_upperCover.Entities.Add(_base);

            lowerCover = new BendingLinearMovement("Abdeckung_unten", Vector2D.UnitX, 0, false);
            lowerCover.IsPlaneXZ = true;
            Entities.Add(lowerCover, "Machine");

        
            _base = LoadDxf("Greifer_oben");
            _base.Rotate(Math.PI / 2, Vector3D.AxisX);
            _base.Rotate(Math.PI, Vector3D.AxisZ);
            _base.Translate(0.28, 0.3, 1.7);
            // Finger pre-rotation uses the minus-Y axis with a pivot whose Z carries the drawing's
            // Y coordinate.
            _base.Rotate(-1 * (1d / 180d) * Math.PI, Vector3D.AxisMinusY, new Point3D(2904.511,0, 1049.426));


            _base.Color = System.Drawing.Color.LightGray;
            _base.ColorMethod = colorMethodType.byEntity;
            block_fingerUpper.Entities.Add(_base);

            this.upperFinger = new RotatingMovement("Finger_oben", new Point3D(2904.511, 0, 1049.426), 0.01);
            // The rotation axis must match the pre-rotation axis, otherwise the finger would turn
            // out of the XZ plane.
            this.upperFinger.Axis = Vector3D.AxisMinusY;
            block_gripper.Entities.Add(this.upperFinger);

            _base = LoadDxf("Greifer_unten");
            _base.Rotate(Math.PI / 2, Vector3D.AxisX);
            _base.Rotate(Math.PI, Vector3D.AxisZ);
            _base.Translate(0.3, 0.3, 1.75);
            _base.Rotate(0.3 * (1d / 180d) * Math.PI, Vector3D.AxisMinusY, new Point3D(2958.511, 0, 1002.426));


            _base.Color = System.Drawing.Color.LightGray;
            _base.ColorMethod = colorMethodType.byEntity;
            block_fingerLower.Entities.Add(_base);

            this.lowerFinger = new RotatingMovement("Finger_unten", new Point3D(2958.511, 0, 1002.426), 0.008);
            this.lowerFinger.Axis = Vector3D.AxisMinusY;
            block_gripper.Entities.Add(this.lowerFinger);


            _base = LoadDxf("Greifer_Anschlag");
            _base.Rotate(Math.PI / 2, Vector3D.AxisX);
            _base.Rotate(Math.PI, Vector3D.AxisZ);
            _base.Translate(0, 0.2, 0);

            _base.Color = System.Drawing.Color.Gray;
            _base.ColorMethod = colorMethodType.byEntity;

            block_gripper.Entities.Add(_base);

            gripper = new BendingLinearMovement("Greifer", Vector2D.UnitX, 11.545, false);
            gripper.IsPlaneXZ= true;
            Entities.Add(gripper, "Gripper");
        

            Entities.Add(new BlockReference("Base"), "Machine");

            // The cheek gets true as its second argument here, against false in the XY model, and
            // its depth shift is along Y.
            upperCheek = new ClampingOpenClose("Oberteil", true);
            upperCheek.Translate(0, 0.5, 0);
            Entities.Add(upperCheek, "UpperBend");

            lowerWedge = new BendingLinearMovement("Keil_unten", design.MoveDir_LowerWedge, bendingBeam.LowerWedgeOffset, false);
            lowerWedge.IsPlaneXZ = true;
            Entities.Add(lowerWedge, "LowerBend");

            foreach (Entity e in Entities)
            {
                if (e.LayerName == "Machine" || e.LayerName == "Gripper" || e.LayerName == "UpperBend" || e.LayerName == "LowerBend")
                {
                    // Same offset as in the XY model, with the drawing's Y offset applied to Z.
                    e.Translate(offsetX, 0, offsetY);
                }
            }


            (_lowerClamping as Entity).Translate(offsetX, 0, offsetY);

            _upperClamping.Translate(offsetX, 0, offsetY);
            this.LineTypes.Add(new LineType("l1", new float[]
            {
                0.5f,
                -1,

            }));

            Line desc;

            desc = new Line(15 - design.clampOffsetX, -0.1, 0, 15 - design.clampOffsetX, -6, 0);
            desc.ColorMethod = colorMethodType.byEntity;
            desc.Color = System.Drawing.Color.Black;
            desc.LineTypeMethod = colorMethodType.byEntity;
            desc.LineTypeName = "l1";
            Entities.Add(desc);

            desc = new Line(15 - design.clampOffsetX, -6, 0, 21, -10, 0);
            desc.ColorMethod = colorMethodType.byEntity;
            desc.Color = System.Drawing.Color.Black;
            desc.LineTypeMethod = colorMethodType.byEntity;
            desc.LineTypeName = "l1";
            Entities.Add(desc);

            desc = new Line(1150, -5, 0, 1150, 5, 0);
            desc.ColorMethod = colorMethodType.byEntity;
            desc.Color = System.Drawing.Color.Black;
            desc.LineTypeMethod = colorMethodType.byEntity;
            desc.LineTypeName = "l1";
            Entities.Add(desc);

            // Scale ticks for the XZ plane.
            this.AddLineal2(design);

            this.Entities.Regen();
        }

        /// <summary>
        /// Draws a scale along X shifted by -clampOffsetX: black ticks every 10 from 30 to 1140
        /// (112 ticks, reaching Y = -10) and red ticks every 100 from 100 to 1100 (11 ticks,
        /// reaching Y = -20). At multiples of 100 a red and a black tick overlap.
        /// </summary>
        private void AddLineal(MechDesignData design)
        {
            
            for (int i = 30; i < 1150; i += 10)
            {

                Line desc = new Line(i- design.clampOffsetX, -0.5, 0, i - design.clampOffsetX, -10, 0);

                desc.ColorMethod = colorMethodType.byEntity;
                desc.Color = System.Drawing.Color.Black;
                desc.LineTypeMethod = colorMethodType.byEntity;
                desc.LineTypeName = "l1";

                Entities.Add(desc);
            }

            for (int i = 100; i <= 1150; i += 100)
            {

                Line desc = new Line(i - design.clampOffsetX, -0.5, 0, i - design.clampOffsetX, -20, 0);

                desc.ColorMethod = colorMethodType.byEntity;
                desc.Color = System.Drawing.Color.Red;
                desc.LineTypeMethod = colorMethodType.byEntity;
                desc.LineTypeName = "l1";


                Entities.Add(desc);
            }
        }

        /// <summary>
        /// Same scale for the XZ model, with the ticks running along Z from -1.5 down to -10 or
        /// -20.
        /// </summary>
        private void AddLineal2(MechDesignData design)
        {
           
            for (int i = 30; i < 1150; i += 10)
            {

                Line desc = new Line(i- design.clampOffsetX, 0, -1.5, i - design.clampOffsetX, 0, -10);

                desc.ColorMethod = colorMethodType.byEntity;
                desc.Color = System.Drawing.Color.Black;
                desc.LineTypeMethod = colorMethodType.byEntity;
                desc.LineTypeName = "l1";

                Entities.Add(desc);
            }

            for (int i = 100; i <= 1150; i += 100)
            {
                Line desc = new Line(i - design.clampOffsetX, 0, -1.5, i - design.clampOffsetX, 0, -20);

                desc.ColorMethod = colorMethodType.byEntity;
                desc.Color = System.Drawing.Color.Red;
                desc.LineTypeMethod = colorMethodType.byEntity;
                desc.LineTypeName = "l1";
                Entities.Add(desc);
            }
        }

        /// <summary>
        /// Flattens a composite curve into points: two endpoints per line and start, end and
        /// midpoint per arc; other segment types are ignored, and shared endpoints appear twice.
        /// </summary>
        private void AddCompositeCurve(List<Point2D> list, CompositeCurve curve)
        {
            for (int i = 0; i < curve.CurveList.Count; i++)
            {
                if (curve.CurveList[i] is Line)
                {
                    Line l = curve.CurveList[i] as Line;

                    list.Add(l.StartPoint);
                    list.Add(l.EndPoint);
                }
                if (curve.CurveList[i] is Arc)
                {
                    Arc l = curve.CurveList[i] as Arc;
                    list.Add(l.StartPoint);
                    list.Add(l.EndPoint);

                    list.Add(l.MidPoint);
                }


            }
        }

        /// <summary>
        /// Clones the home point and applies lowerWedge, then lowerBend, each with its optional
        /// CustomTransform, in the same order as the block nesting. The result keeps only X and Y,
        /// rounded to 2 decimals.
        /// </summary>
        public Point GetLowerBend()
        {
            Point p = lower.Clone() as Point;

            p.TransformBy(lowerWedge.Transformation);
            if (lowerWedge.CustomTransform != null)
                p.TransformBy(lowerWedge.CustomTransform);

            p.TransformBy(lowerBend.Transformation);
            if (lowerBend.CustomTransform != null)
                p.TransformBy(lowerBend.CustomTransform);

            return new Point(Math.Round(p.Position.X, 2), Math.Round(p.Position.Y, 2));
        }

        /// <summary>
        /// Same for the upper beam, with the chain starting at upperCheek because the wedge block
        /// sits inside the cheek.
        /// </summary>
        public Point GetUpperBend()
        {
            Point p = upper.Clone() as Point;

            p.TransformBy(upperCheek.Transformation);
            if (upperCheek.CustomTransform != null)
                p.TransformBy(upperCheek.CustomTransform);

            p.TransformBy(upperWedge.Transformation);
            if (upperWedge.CustomTransform != null)
                p.TransformBy(upperWedge.CustomTransform);

            p.TransformBy(upperBend.Transformation);
            if (upperBend.CustomTransform != null)
                p.TransformBy(upperBend.CustomTransform);

            return new Point(Math.Round(p.Position.X, 2), Math.Round(p.Position.Y, 2));
        }

        /// <summary>
        /// The base animation tick is queued onto the WPF dispatcher; if Application.Current is
        /// null the tick is skipped, and any exception from the base tick is caught and discarded.
        /// </summary>
        protected override void OnAnimationTimerTick(object stateInfo)
        {
            Application.Current?.Dispatcher.InvokeAsync(() => {
                try
                {
                    base.OnAnimationTimerTick(stateInfo);
                }
                catch
                {

                }
                
            });

        }

        /// <summary>
        /// Sets flat, orthographic rendering and sizes the control to its parent's actual size when
        /// both dimensions are positive.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);

            ActiveViewport.DisplayMode = displayType.Flat;
            AskForAntiAliasing = true;
            AntiAliasing = true;
            ActiveViewport.Camera.ProjectionMode = projectionType.Orthographic;
            WaitCursorMode = devDept.Eyeshot.Control.waitCursorType.BusyIndicator;
            ProgressBar.Visibility = Visibility.Visible;
            ProgressBar.Lighting = false;


            var parent = Parent as FrameworkElement;

            if (parent != null)
            {
                if (parent.ActualHeight > 0 && parent.ActualWidth > 0)
                {
                    this.Size = new System.Drawing.Size((int)parent.ActualWidth, (int)parent.ActualHeight);
                }
            }

            if (CoordinateSystemIcon != null)
                CoordinateSystemIcon.Visibility = Visibility.Visible;

            if (IsViewAutomatic)
            {
                SetView(viewType.Top);
                ZoomFit();
                Invalidate();
            }
        }

        /// <summary>
        /// Opening angle for distance 0, computed by SetOnline; it caps the cheek angle derived
        /// from the torsion motor.
        /// </summary>
        double zeroDist;
        /// <summary>
        /// Registers this viewport for each listed component. From then on ValueChanged receives
        /// their values, MoveStopper animates the gripper instead of jumping, and LoadSheet no
        /// longer calls MoveClamping.
        /// </summary>
        public void SetOnline()
        {

            zeroDist = ClampingMotor.DistanceToOpeningAngle(0);
            SimulationController.Instance.RegisterConsumer(ActiveComponents.TorsionMotor, this);
            SimulationController.Instance.RegisterConsumer(ActiveComponents.ClampingDistance, this);
            SimulationController.Instance.RegisterConsumer(ActiveComponents.UpperBendingbeamPosition, this);
            SimulationController.Instance.RegisterConsumer(ActiveComponents.UpperWedgePosition, this);
            SimulationController.Instance.RegisterConsumer(ActiveComponents.LowerBendingbeamPosition, this);
            SimulationController.Instance.RegisterConsumer(ActiveComponents.LowerWedgePosition, this);
            SimulationController.Instance.RegisterConsumer(ActiveComponents.GripperPosition1, this);
            SimulationController.Instance.RegisterConsumer(ActiveComponents.GripperPosition2, this);
            SimulationController.Instance.RegisterConsumer(ActiveComponents.GripperPosition3, this);
            SimulationController.Instance.RegisterConsumer(ActiveComponents.OpenGripper, this);
            SimulationController.Instance.RegisterConsumer(ActiveComponents.LowerBendAngle, this);
            SimulationController.Instance.RegisterConsumer(ActiveComponents.UpperBendAngle, this);
            SimulationController.Instance.RegisterConsumer(ActiveComponents.TablePosition, this);
            isOnline = true;
        }
        /// <summary>
        /// Unregisters from the controller and returns MoveStopper and LoadSheet to the direct-move
        /// paths.
        /// </summary>
        public void SetOffline()
        {
            SimulationController.Instance.UnregisterCosnumer(this);
            isOnline = false;
        }

       /// <summary>
       /// Regenerates all entities and redraws.
       /// </summary>
       public void UpdateProfileSimulation(Entity added)
        {
       
            this.Entities.Regen();             
            Invalidate();
        }

        /// <summary>
        /// Replaced by LoadSheet and UpdateToolPath with one for the current material; Bend uses it
        /// for the smart-bend point-to-axis conversion.
        /// </summary>
        private BendingBeam bendingBeam;

        /// <summary>
        /// Root of the upper movement chain; its transformation is applied first in GetUpperBend,
        /// TransformUpperBend and FindUpperParkPosition.
        /// </summary>
        private ClampingOpenClose upperCheek;

        private BendingLinearMovement lowerWedge;

        private BendingLinearMovement lowerBend;

        private BendingLinearMovement upperWedge;

        private BendingLinearMovement upperBend;

        private BendingLinearMovement gripper;

        private RotatingMovement upperFinger;

        private RotatingMovement lowerFinger;

        private TableMovement table;

        /// <summary>
        /// Lower holder and tool contours in block coordinates, filled by the model loaders.
        /// </summary>
        List<ICurve> _lowerBendList;


        List<ICurve> _upperBendList;

        /// <summary>
        /// Lower clamping contour in world coordinates, the obstacle for CheckInsideCollision below
        /// the sheet and for BendCollisionDetection.
        /// </summary>
        ICurve _lowerClamping;

        /// <summary>
        /// Upper clamping contour with the offset applied but no cheek movement;
        /// CheckInsideCollision adds the current cheek movement to a clone.
        /// </summary>
        CompositeCurve _upperClamping;

        BendingLinearMovement upperCover;

        BendingLinearMovement lowerCover;

        Point upper;

        Point lower;

        Point2D upperClampPoint;

        Point2D lowerClampPoint;

        /// <summary>
        /// Last GripperPosition1 value; UpdateFinger scales the finger opening with it.
        /// </summary>
        double gripperPos;

        /// <summary>
        /// Open/closed state for UpdateFinger, set by OpenGripper values and by
        /// OpenFinger/CloseFinger.
        /// </summary>
        bool fingerOpen;

        /// <summary>
        /// Linear splines from a tool-path TargetPosition to wedge and bend axis values. Bend reads
        /// them at 150 + |angle|, the park logic at 0..max_park_pos. They are null until LoadSheet
        /// runs.
        /// </summary>
        private LinearSpline splineLowerWedge;
        private LinearSpline splineLowerBend;
        private LinearSpline splineUpperWedge;
        private LinearSpline splineUpperBend;
        /// <summary>
        /// Pinch splines come from CreateToolPath_X_Upper and are built only in LoadSheet; Pinch
        /// reads them at 250.
        /// </summary>
        private LinearSpline splinePinchWedge;
        private LinearSpline splinePinchBend;

        #region  2d Sheet

        /// <summary>
        /// Anchor of the flat sheet drawn by DrawSheet. While it is null, DrawSheet returns at once
        /// and the bend-angle cases of ValueChanged draw nothing.
        /// </summary>
        private Point2D _K = null;
        private LinearPath _outer;
        private CompositeCurve _outercurve;
        private LinearPath _inner;
        private Line _tp1;
        private Line _tp2;
        private Line _tp3;


        private Point2D C_upper;
        private Point2D C_lower;
        /// <summary>
        /// Bend centre for DrawSheet, set by the bend-angle cases of ValueChanged just before
        /// drawing.
        /// </summary>
        private Point2D C;


        /// <summary>
        /// Last angle drawn; DrawSheet skips a repeat of the same angle.
        /// </summary>
        private double current_angle = 0;


        /// <summary>
        /// Redraws the bent sheet synchronously on the UI thread, so controller threads can call
        /// it. It removes the previous curve and marker lines, builds a straight strip from _K
        /// leftward, rotates it about C by the angle, and joins it to the flat part with an inner
        /// arc of the bend radius and an outer arc of radius plus thickness.
        /// </summary>
        private void DrawSheet(double angle)
        {
            if (current_angle == angle || _K == null)
                return;
            Application.Current.Dispatcher.Invoke(() =>
            {
                current_angle = angle;
                if (_outercurve != null)
                    Entities.Remove(_outercurve);

                if (_tp1 != null)
                    Entities.Remove(_tp1);
                if (_tp2 != null)
                    Entities.Remove(_tp2);

                // bendLen is the neutral-fibre arc: (r + t/2) * 2PI / (360/|a|). For r = 1, t = 1,
                // a = 90 that is 1.5 * 2PI / 4, about 2.356.
                double bendRadius = Material.MaterialBendInfo.GetBendRadius(Math.Abs(angle));
                double bendLen = (bendRadius + (Material.Thickness / 2)) * Math.PI * 2.0 / (360.0 / Math.Abs(angle));
                double cutLen = outer_len - bendLen;

                System.Diagnostics.Debug.WriteLine($"{angle};{Material.MaterialBendInfo.GetBendRadius(Math.Abs(angle))}");

                // Rectangle from _K to _K.X - cutLen, one thickness high; it becomes the rotating
                // leg of the drawn profile.
                _outer = new LinearPath(Plane.XY, new Point2D[]
                {
                    new Point2D(_K.X,_K.Y),
                    new Point2D(_K.X - cutLen, _K.Y),
                    new Point2D(_K.X -cutLen, _K.Y + Material.Thickness),
                    new Point2D(_K.X, _K.Y + Material.Thickness),



                });

                _outercurve = new CompositeCurve(_outer);
                // Two green marker lines across the thickness; the second sits 3PI/4 (about 2.356)
                // further along X than the first.
                _tp1 = new Line(_K.X + 37 - (cutLen), _K.Y, _K.X + 37 - (cutLen), _K.Y + Material.Thickness);
                _tp1.Color = System.Drawing.Color.Green;
                _tp1.ColorMethod = colorMethodType.byEntity;

                double off = 3.0 * Math.PI / 4.0;
                _tp2 = new Line(_K.X + 37 - (cutLen) + off, _K.Y, _K.X + 37 - (cutLen) + off, _K.Y + Material.Thickness);
                _tp2.Color = System.Drawing.Color.Green;
                _tp2.ColorMethod = colorMethodType.byEntity;




                _outer.Color = System.Drawing.Color.Red;
                _outer.ColorMethod = colorMethodType.byEntity;

                if (C != null)
                {
                    _outer.Rotate(MathUtil.Deg2Rad(angle), Vector3D.AxisZ, new Point3D(C.X, C.Y));
                    _tp1.Rotate(MathUtil.Deg2Rad(angle), Vector3D.AxisZ, new Point3D(C.X, C.Y));
                    _tp2.Rotate(MathUtil.Deg2Rad(angle), Vector3D.AxisZ, new Point3D(C.X, C.Y));

                    // Negative angles bend around the centre above the sheet: the arcs span from
                    // 270° + angle to 270°. The outer arc is reversed and put first so the
                    // composite runs in one direction.
                    if (angle < 0.0)
                    {

                        Arc ar;

                        ar = new Arc(new Point3D(C.X, C.Y), bendRadius, (Math.PI + (Math.PI / 2)) + MathUtil.Deg2Rad(angle), Math.PI + (Math.PI / 2));
                        _outercurve.CurveList.Add(ar);

                        ar = new Arc(new Point3D(C.X, C.Y), bendRadius + Material.Thickness, (Math.PI + (Math.PI / 2)) + MathUtil.Deg2Rad(angle), Math.PI + (Math.PI / 2));
                        ar.Reverse();
                        _outercurve.CurveList.Insert(0, ar);
                    }
                    else if (angle > 0)
                    {
                        Arc ar;

                        ar = new Arc(new Point3D(C.X, C.Y), bendRadius, Math.PI / 2, (Math.PI / 2) + MathUtil.Deg2Rad(angle));
                        _outercurve.CurveList.Insert(0, ar);

                        ar = new Arc(new Point3D(C.X, C.Y), bendRadius + Material.Thickness, (Math.PI / 2) + MathUtil.Deg2Rad(angle), Math.PI / 2);
                        _outercurve.CurveList.Add(ar);
                    }
                }

                // The composite is tessellated at 0.01 before being added to the scene.
                _outercurve.Regen(0.01);
                _outercurve.Color = System.Drawing.Color.Red;
                _outercurve.ColorMethod = colorMethodType.byEntity;
                this.Entities.Add(_outercurve);

                Entities.Add(_tp1);
                Entities.Add(_tp2);


                this.Entities.Regen();
                Invalidate();
            });

        }

        /// <summary>
        /// Rotates each point about center by deg degrees with the standard 2D rotation and returns
        /// a new list; the input list is not changed. Example: (1, 0) about (0, 0) by 90 gives (0,
        /// 1), up to rounding.
        /// </summary>
        private List<Point2D> RotatePoints(List<Point2D> p, double deg, Point2D center)
        {
            List<Point2D> l = new List<Point2D>();
            double val = MathUtil.Deg2Rad(deg);

            double sin = Math.Sin(val);
            double cos = Math.Cos(val);
            for (int i = 0; i < p.Count; i++)
            {
                double dist = p[i].DistanceTo(center);

                double xp1old = p[i].X;
                double yp1old = p[i].Y;

                double xc = center.X;
                double yc = center.Y;
                double xrot = cos * (xp1old - xc) - sin * (yp1old - yc) + xc;
                double yrot = sin * (xp1old - xc) + cos * (yp1old - yc) + yc;
                l.Add(new Point2D(xrot, yrot));
            }

            return l;
        }

        #endregion

        /// <summary>
        /// The stream must support seeking, since it is rewound first. The first CompositeCurve or
        /// LinearPath found becomes the region. If there is none, every ICurve entity is joined
        /// into one composite, tessellated at 0.1 instead of 0.01.
        /// </summary>
        private Region LoadTool(System.IO.Stream tool)
        {
            tool.Seek(0, SeekOrigin.Begin);
            ReadAutodesk reader = new ReadAutodesk(tool, null, false, true);
            reader.DoWork();
            reader.Layers[0].Color = System.Drawing.Color.Red;

            for (int i = 0; i < reader.Entities.Length; i++)
            {
                if (reader.Entities[i] is CompositeCurve)
                {
                    CompositeCurve curve = reader.Entities[i] as CompositeCurve;
                    curve.Regen(0.01);
                    Region newReg = new Region(curve);
                    return newReg;
                }
                if (reader.Entities[i] is LinearPath)
                {
                    LinearPath curve = reader.Entities[i] as LinearPath;
                    curve.Regen(0.01);
                    Region newReg = new Region(curve);
                    return newReg;
                }
            }
            var curveList = reader.Entities.Where(c => c is ICurve).Select(c => c as ICurve).ToList();
            CompositeCurve curve1 = new CompositeCurve(curveList);
            curve1.Regen(0.1);

            Region newReg1 = new Region(curve1);


            return newReg1;
        }

        /// <summary>
        /// Loads an embedded DXF resource from the assembly's DXF-Files folder and returns a region
        /// of its first CompositeCurve or LinearPath. It returns null both when reading fails
        /// (logged with the URI) and when no such entity exists; the model loaders use the result
        /// at once, so null surfaces there as an exception.
        /// </summary>
        private Region LoadDxf(string resName)
        {
            Uri res = new Uri("pack://application:,,,/Seltevik.Simulation;component/DXF-Files/" + resName + ".dxf");
            try
            {
                var info = Application.GetResourceStream(res);
                ReadAutodesk reader = new ReadAutodesk(info.Stream, null, false, true);
                reader.DoWork();
                reader.Layers[0].Color = System.Drawing.Color.Red;
                for (int i = 0; i < reader.Entities.Length; i++)
                {
                    if (reader.Entities[i] is CompositeCurve)
                    {
                        Region newReg = new Region((CompositeCurve)reader.Entities[i]);
                        return newReg;
                    }
                    if (reader.Entities[i] is LinearPath)
                    {
                        Region newReg = new Region((LinearPath)reader.Entities[i]);
                        return newReg;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(string.Format("Error loading DXF {0}", res.ToString()), e);
            }
            return null;
        }


        /// <summary>
        /// Cover position is the X part of upperBend.Direction scaled by the wedge value; with
        /// direction (0.6, 0.8) and wedge 10 the cover goes to 6. Animate sets a target for the
        /// animation timer, otherwise the cover jumps at once.
        /// </summary>
        private void MoveUpperCover(double wedge, bool animate = false)
        {
            Vector2D pos = upperBend.Direction * wedge;
            if (animate)
                upperCover.SetTarget(pos.X);
            else
                upperCover.MoveTo(pos.X);
        }

        /// <summary>
        /// Lower counterpart using lowerBend.Direction.
        /// </summary>
        private void MoveLowerCover(double wedge, bool animate = false)
        {
            Vector2D pos = lowerBend.Direction * wedge;
            if (animate)
                lowerCover.SetTarget(pos.X);
            else
                lowerCover.MoveTo(pos.X);
        }

        /// <summary>
        /// Dispatches one controller value by component. Each case casts with 'as', so a value of
        /// the wrong type for its component gives null and throws. Beam and table cases only set
        /// animated targets.
        /// </summary>
        public void ValueChanged(ValueObject value)
        {
            switch (value.Componente)
            {
                case ActiveComponents.LowerWedgePosition:
                    DoubleValue dlowerWedge = value as DoubleValue;
                    lowerWedge.SetTarget(dlowerWedge.Value);
                    // The cover follows the wedge target, not its current value, so both animate
                    // toward matching end positions.
                    MoveLowerCover(lowerWedge.TargetValue, true);
                    break;
                case ActiveComponents.LowerBendingbeamPosition:
                    DoubleValue dlowerBend = value as DoubleValue;
                    lowerBend.SetTarget(dlowerBend.Value);

                    break;
                case ActiveComponents.UpperWedgePosition:
                    DoubleValue dupperWedge = value as DoubleValue;
                    upperWedge.SetTarget(dupperWedge.Value);
                    MoveUpperCover(upperWedge.TargetValue, true);
                    break;
                case ActiveComponents.UpperBendingbeamPosition:
                    DoubleValue dupperBend = value as DoubleValue;
                    upperBend.SetTarget(dupperBend.Value);
                    break;
                case ActiveComponents.TorsionMotor:
                    DoubleValue dtorsion = value as DoubleValue;
                    double angle;

                    // The torsion value is halved, turned into a distance and then into a cheek
                    // opening angle, and capped by both minDist and zeroDist. Example: angle 5,
                    // minDist 3, zeroDist 4 gives 3. With no sheet, minDist is 0, so any positive
                    // angle becomes 0.
                    angle = ClampingMotor.DistanceToOpeningAngle(ClampingMotor.AngleToDistance(dtorsion.Value / 2, false));

                    if (angle > minDist)
                        angle = minDist;
                    if (angle > zeroDist)
                        angle = zeroDist;

                    upperCheek.SetTarget(angle);
                    
                    break;
                case ActiveComponents.LowerBendAngle:
                    DoubleValue bendDLower = value as DoubleValue;

                    if (_K != null)
                    {
                        // For the lower beam the bend centre lies above _K by thickness plus bend
                        // radius, and the sheet is drawn with the negated angle.
                        C = new Point2D(_K.X, _K.Y + Material.Thickness + Material.MaterialBendInfo.GetBendRadius(bendDLower.Value));
                        DrawSheet(-bendDLower.Value);
                    }

                    break;
                case ActiveComponents.UpperBendAngle:
                    DoubleValue bendDUpper = value as DoubleValue;

                    if (_K != null)
                    {
                        // For the upper beam the centre lies one bend radius below _K, and the
                        // angle is used as given.
                        C = new Point2D(_K.X, _K.Y - Material.MaterialBendInfo.GetBendRadius(bendDUpper.Value));
                        DrawSheet(bendDUpper.Value);
                    }

                    break;

                case ActiveComponents.TablePosition:
                    DoubleValue d = value as DoubleValue;
                    table.SetTarget(d.Value);

                    break;
                case ActiveComponents.GripperPosition1:
                    DoubleValue g1 = value as DoubleValue;
                    // The position moves the sheets and the gripper through MoveStopper and
                    // rescales the finger opening.
                    gripperPos = g1.Value;
                    MoveStopper(gripperPos);
                    UpdateFinger();


                    break;
                case ActiveComponents.OpenGripper:
                    BooleanValue open = value as BooleanValue;
                    fingerOpen = open.Value;
                    UpdateFinger();

                    break;
                case ActiveComponents.ClampingDistance:
                    DoubleValue clampD = value as DoubleValue;

                    break;
                

            }
        }

        /// <summary>
        /// When open, d is 1 from gripperPos 100 upward and (gripperPos - 15) / 85 below. The upper
        /// finger goes to -(3 + 10d) degrees and the lower to (1 + 8d) degrees, both in radians.
        /// Example: gripperPos 57.5 gives d = 0.5, so -8 and +5 degrees. Below 15, d turns
        /// negative. When closed, the lower finger returns to 0 and the upper to -0.01 rad if a
        /// minimum thickness is set, otherwise 0.
        /// </summary>
        private void UpdateFinger()
        {
            double d;
            if (fingerOpen)
            {
                d = 1.0;
                if (gripperPos < 100.0)
                {
                    d = (gripperPos - 15) / (100.0 - 15);
                }
                double upperOFF = 10;
                double lowerOFF = 8;

                upperFinger.SetTarget(-1 * (1d / 180d) * Math.PI * (3 + upperOFF * d));
                lowerFinger.SetTarget((1d / 180d) * Math.PI * (1 + lowerOFF * d));
            }
            else
            {
                if (minDist != 0)
                    upperFinger.SetTarget(-0.01);
                else
                    upperFinger.SetTarget(0);
                lowerFinger.SetTarget(0);
            }
        }

        public void CloseFinger()
        {
            fingerOpen = false;
            UpdateFinger();
        }

        public void OpenFinger()
        {
            fingerOpen = true;
            UpdateFinger();
        }

        /// <summary>
        /// Clears the Sheet layer and moves the cheek at once to the opening angle for this
        /// thickness; the sheet objects and minDist stay as they are.
        /// </summary>
        public void SetSheetThickness(double thickness)
        {
            if (Layers.Contains("Sheet"))
                Layers.Empty("Sheet");

            if (upperCheek != null)
                upperCheek.MoveTo(ClampingMotor.DistanceToOpeningAngle(thickness));

            Entities.Regen();
            Invalidate();
        }

        /// <summary>
        /// Moves the cheek at once to the opening angle for a distance and redraws both the Eyeshot
        /// scene and the WPF visual.
        /// </summary>
        public void MoveClamping(double distance)
        {
            if (upperCheek != null)
                upperCheek.MoveTo(ClampingMotor.DistanceToOpeningAngle(distance));

            Entities.Regen();
            Invalidate();
            InvalidateVisual();
        }

        /// <summary>
        /// Sends all four beam axes to the home values at once, without regenerating; the null
        /// checks allow a call before a model is loaded.
        /// </summary>
        public void HomeBending()
        {
            if (upperWedge != null)
                upperWedge.MoveTo(homeWedge);
            if (upperBend != null)
                upperBend.MoveTo(homeBend);
            if (lowerBend != null)
                lowerBend.MoveTo(homeBend);
            if (lowerWedge != null)
                lowerWedge.MoveTo(homeWedge);
        }

        public void FlipSheet()
        {
            if (_theSheet != null)
                _theSheet.FlipSheet();

            if (_theSheet2 != null)
                _theSheet2.FlipSheet();

            this.Entities.Regen();
            Invalidate();
        }
        /// <summary>
        /// Rotates both sheets and then shows Sheet2 in place of Sheet. Afterwards MoveStopper and
        /// DoZoomSheet take their Sheet2 branches.
        /// </summary>
        public void RotateSheet()
        {
            if (_theSheet != null)
                _theSheet.RotateSheet();

            if (_theSheet2 != null)
                _theSheet2.RotateSheet();

            Layers["Sheet2"].Visible = true;
            Layers["Sheet"].Visible = false;

            this.Entities.Regen();
            Invalidate();
        }

        /// <summary>
        /// X extent over the bounding boxes of the Sheet layer; with no such entities, Min throws
        /// InvalidOperationException.
        /// </summary>
        public double GetWidth()
        {
            var entities = this.Entities.Where(e => e.LayerName == "Sheet").ToList();
            var minx = entities.Select(e => e.BoxMin.X).Min();
            var maxx = entities.Select(e => e.BoxMax.X).Max();

            return maxx - minx;
        }
        /// <summary>
        /// Same for the Sheet2 layer.
        /// </summary>
        public double GetWidth2()
        {
            var entities = this.Entities.Where(e => e.LayerName == "Sheet2").ToList();
            var minx = entities.Select(e => e.BoxMin.X).Min();
            var maxx = entities.Select(e => e.BoxMax.X).Max();

            return maxx - minx;
        }
        /// <summary>
        /// These queries forward to _theSheet, so LoadSheet or SetSheet must have set it.
        /// </summary>
        public bool IsFirstSegmentLoaded()
        {
            return _theSheet.LoadIndex == 0;
        }
        public double GetOutsideY()
        {
            return _theSheet.GetOutsideY();
        }
        public double GetFingerPos()
        {
            return _theSheet.GetFingerPos();
        }
        public double GetOutsideMaxY()
        {
            return _theSheet.GetOutsideMaxY();
        }
        public double GetOutsideXPos()
        {
            return _theSheet.GetOutsideXPos();
        }
        public double GetOutsideXPos2()
        {
            return _theSheet.GetOutsideXPos2();
        }

        public double GetInsideXPos()
        {
            return _theSheet.GetInsideXPos();
        }

        public double GetOutsidePrevAngle()
        {
            return _theSheet.GetOutsidePrevAngle();
        }

        /// <summary>
        /// Empties both sheet layers and resets minDist, so the closed upper finger returns to 0
        /// and the torsion cap drops to 0; _theSheet and _theSheet2 keep their objects.
        /// </summary>
        public void RemoveSheet()
        {

            Layers.Empty("Sheet");
            Layers.Empty("Sheet2");
            Entities.Regen();
            Invalidate();
            minDist = 0;
        }

        /// <summary>
        /// The second sheet is built with width plus conicity and stays hidden until RotateSheet.
        /// </summary>
        Sheet.Sheet _theSheet;
        Sheet.Sheet _theSheet2;
        bool isOnline = false;

        /// <summary>
        /// Active radius for the lower/upper splines, and the user override that wins over the
        /// material's radius when positive.
        /// </summary>
        private double _currentToolRadius = 0;
        private double _userDefinedToolRadius = 0;

        /// <summary>
        /// Rebuilds BendingBeam and the four lower/upper splines for the user radius, and only for
        /// a positive one; Material must be set. The pinch splines are kept.
        /// </summary>
        private void UpdateToolPath()
        {
            if (_userDefinedToolRadius > 0)
            {
                bendingBeam = new BendingBeam(Material);
                var lb_tp = bendingBeam.CreateToolPath_Lower(false, true, _userDefinedToolRadius);
                var ub_tp = bendingBeam.CreateToolPath_Upper(false, true, _userDefinedToolRadius);

                splineLowerWedge = LinearSpline.Interpolate(lb_tp.Select(x => x.TargetPosition).ToArray(),
                         lb_tp.Select(y => y.AxisWedge).ToArray());

                splineLowerBend = LinearSpline.Interpolate(lb_tp.Select(x => x.TargetPosition).ToArray(),
                              lb_tp.Select(y => y.AxisBend).ToArray());

                splineUpperWedge = LinearSpline.Interpolate(ub_tp.Select(x => x.TargetPosition).ToArray(),
                         ub_tp.Select(y => y.AxisWedge).ToArray());

                splineUpperBend = LinearSpline.Interpolate(ub_tp.Select(x => x.TargetPosition).ToArray(),
                              ub_tp.Select(y => y.AxisBend).ToArray());
            }
        }
        /// <summary>
        /// Acts only when the radius changes. A value of 0 or less is stored, but UpdateToolPath
        /// then leaves the splines as they were.
        /// </summary>
        public void SetToolRadius(double toolRadius)
        {
            if (_currentToolRadius != toolRadius)
            {
                _userDefinedToolRadius = toolRadius;
                _currentToolRadius = toolRadius;
                UpdateToolPath();
            }

        }
        /// <summary>
        /// Returns a clone, so changes by the caller do not touch the displayed sheet; it throws
        /// when no sheet is set.
        /// </summary>
        public Sheet.Sheet GetSheet() => _theSheet.Clone() as Sheet.Sheet;

        /// <summary>
        /// Replaces only the first sheet, subscribes to its entity changes and adds every segment's
        /// entities to the Sheet layer; null just clears the layer.
        /// </summary>
        public void SetSheet(Sheet.Sheet sheet)
        {
            _theSheet = sheet;

            if (Layers.Contains("Sheet"))
                Layers.Empty("Sheet");

            if (_theSheet == null)
                return;

            _theSheet.SheetEntitiesChanged += _theSheet_SheetEntitiesChanged;

            for (int i = 0; i < _theSheet.Segments.Count; i++)
            {
                Entities.AddRange(_theSheet.Segments[i].Entities, "Sheet");
            }

            this.Entities.Regen();
            Invalidate();
        }
        /// <summary>
        /// Sets the cheek-angle cap and finger-closing value from a thickness without touching the
        /// sheets.
        /// </summary>
        public void SetMinThickness(double thickness)
        {
            minDist = ClampingMotor.DistanceToOpeningAngle(thickness);
        }
        /// <summary>
        /// Rebuilds material-dependent state when there is no material yet, the material ID
        /// changes, or the active radius differs from the material's ToolRadius, then always
        /// recreates both sheets, the layers, the clamping cap and the clamp position.
        /// </summary>
        public void LoadSheet(Core.Material.Material material, double width, double userDefinedToolRadius, double totalConicity)
        {

            // Trace: material ToolRadius 2 with no override sets the active radius to 2, so a
            // second call with the same material skips the rebuild. With an override of 3 the
            // active radius is 3, not 2, so every call rebuilds.
            if (Material == null || material.ID != Material.ID || _currentToolRadius != material.MaterialBendInfo.ToolRadius)
            {
                Material = material;
                _userDefinedToolRadius = userDefinedToolRadius;

                _currentToolRadius = _userDefinedToolRadius > 0 ? _userDefinedToolRadius : material.MaterialBendInfo.ToolRadius;
                bendingBeam = new BendingBeam(Material);
                var lb_tp = bendingBeam.CreateToolPath_Lower(false, true, _currentToolRadius);
                var ub_tp = bendingBeam.CreateToolPath_Upper(false, true, _currentToolRadius);

                var tp2 = bendingBeam.CreateToolPath_X_Upper(false);

                splineLowerWedge = LinearSpline.Interpolate(lb_tp.Select(x => x.TargetPosition).ToArray(),
                     lb_tp.Select(y => y.AxisWedge).ToArray());

                splineLowerBend = LinearSpline.Interpolate(lb_tp.Select(x => x.TargetPosition).ToArray(),
                              lb_tp.Select(y => y.AxisBend).ToArray());

                splineUpperWedge = LinearSpline.Interpolate(ub_tp.Select(x => x.TargetPosition).ToArray(),
                         ub_tp.Select(y => y.AxisWedge).ToArray());

                splineUpperBend = LinearSpline.Interpolate(ub_tp.Select(x => x.TargetPosition).ToArray(),
                              ub_tp.Select(y => y.AxisBend).ToArray());

                splinePinchWedge = LinearSpline.Interpolate(tp2.Select(x => x.TargetPosition).ToArray(),
                         tp2.Select(y => y.AxisWedge).ToArray());

                splinePinchBend = LinearSpline.Interpolate(tp2.Select(x => x.TargetPosition).ToArray(),
                              tp2.Select(y => y.AxisBend).ToArray());
            }

            // A changed positive override after the rebuild block reruns UpdateToolPath so the
            // lower/upper splines use it.
            if (userDefinedToolRadius > 0 && userDefinedToolRadius != _userDefinedToolRadius)
            {
                _userDefinedToolRadius = userDefinedToolRadius;
                UpdateToolPath();
            }

            //reset user defined value if set to 0
            if (_userDefinedToolRadius > 0 && userDefinedToolRadius == 0)
                _userDefinedToolRadius = userDefinedToolRadius;

            // Final active radius: the override when positive, otherwise the material's radius.
            _currentToolRadius = _userDefinedToolRadius > 0 ? _userDefinedToolRadius : material.MaterialBendInfo.ToolRadius;

            _theSheet = new Sheet.Sheet(width , Material.Thickness);
            _theSheet.SheetEntitiesChanged += _theSheet_SheetEntitiesChanged;

            _theSheet2 = new Sheet.Sheet(width  + totalConicity, Material.Thickness);
            _theSheet2.SheetEntitiesChanged += _theSheet2_SheetEntitiesChanged;

            Layers.Empty("Sheet");
            Layers.Empty("Sheet2");
            // Both sheets are walked with the same index, so _theSheet2 needs at least as many
            // segments as _theSheet. Entities are colored byLayer, so the Sheet layer colors
            // apply.
            for (int i = 0; i < _theSheet.Segments.Count; i++)
            {
                foreach(var e in _theSheet.Segments[i].Entities)
                {
                    e.Color = System.Drawing.Color.Black;
                    e.ColorMethod = colorMethodType.byLayer;
                    Entities.Add(e, "Sheet");
                }
                if (_theSheet2 != null)
                {
                    foreach (var e in _theSheet2.Segments[i].Entities)
                    {
                        e.Color = System.Drawing.Color.Black;
                        e.ColorMethod = colorMethodType.byLayer;
                        Entities.Add(e, "Sheet2");
                    }
                }
            }


            Layers["Sheet"].Visible = true;
            Layers["Sheet2"].Visible = false;


            gripper.Visible = IsGripperEnabled;//set visible from the current context setting


            // The cap for the cheek angle follows the material thickness; offline, the cheek is
            // also closed to that thickness at once.
            minDist = ClampingMotor.DistanceToOpeningAngle(Material.Thickness);
            Debug.WriteLine("minDist = {0}", minDist);
            if (!isOnline)
                MoveClamping(Material.Thickness);
            this.Entities.Regen();
            Invalidate();
        }

        /// <summary>
        /// Keeps the Sheet2 layer in step with the second sheet: added entities go onto Sheet2 and
        /// removed ones leave the scene.
        /// </summary>
        private void _theSheet2_SheetEntitiesChanged(object sender, SheetEntitiesChangedEventArgs e)
        {
            if (e.Added)
                Entities.AddRange(e.Entities, "Sheet2");
            else
            {
                for (int i = 0; i < e.Entities.Count; i++)
                    Entities.Remove(e.Entities[i]);
            }
        }

        /// <summary>
        /// Zooms to whichever sheet layer is visible with a margin of 30; any exception, such as
        /// from an empty layer, is caught and discarded.
        /// </summary>
        private void DoZoomSheet()
        {
            try
            {

                List < Entity > entities;

                if (Layers["Sheet"].Visible)
                    entities = this.Entities.Where(e=>e.LayerName == "Sheet").ToList();
                else
                    entities = this.Entities.Where(e => e.LayerName == "Sheet2").ToList();

                this.ZoomFit(entities,false,30);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Moves the table at once when it exists, then redraws.
        /// </summary>
        public void MoveTable(double position)
        {
            table?.MoveTo(position);
            Entities.Regen();
            Invalidate();
        }

        /// <summary>
        /// Stores the stopper position and moves both sheets. The conicity is added for the second
        /// sheet only while the Sheet layer is visible, before RotateSheet. Online, the gripper
        /// gets an animated target; offline it jumps and the scene redraws.
        /// </summary>
        public void MoveStopper(double position, double conicity = 0)
        {
            stopperPos = position;
            _theSheet?.MoveTo(position);

            if (Layers["Sheet"].Visible)
                _theSheet2?.MoveTo(position + conicity);
            else
                _theSheet2?.MoveTo(position);

            if (gripper != null)
            {
                if (isOnline)
                    gripper.SetTarget(position);
                else
                {
                    if (Layers["Sheet"].Visible)
                        gripper.MoveTo(position);
                    else
                        gripper.MoveTo(position);
                    Entities.Regen();
                    Invalidate();
                }
                    
            }        

        }

        /// <summary>
        /// Moves the upper beam to the pinch spline at 250. The lower beam goes to its stored park
        /// position, to an auto-park search with no sweep angle, or home.
        /// </summary>
        public void Pinch()
        {
            double wpos = splinePinchWedge.Interpolate(250);
            double bpos = splinePinchBend.Interpolate(250);

            upperWedge.MoveTo(wpos);
            upperBend.MoveTo(bpos);

            if (lowerBendPos != 0 || IsManualSetParkPosition)
            {
                var wedgeLower = splineLowerWedge.Interpolate(lowerBendPos);
                var bendLower = splineLowerBend.Interpolate(lowerBendPos);
                lowerWedge.MoveTo(wedgeLower);
                lowerBend.MoveTo(bendLower);
            }
            else
            {
                if(IsAutoMovePark)
                {
                    var park = FindLowerParkPosition(0);

                    // A found park position is stored and reported only when positive; position 0
                    // is still used for the move.
                    if(park > 0)
                    {
                        lowerBendPos = park;
                        OnLowerBendPosChanged(lowerBendPos);
                    }

                    var wedgeLower = splineLowerWedge.Interpolate(park);
                    var bendLower = splineLowerBend.Interpolate(park);
                    lowerWedge.MoveTo(wedgeLower);
                    lowerBend.MoveTo(bendLower);
                }
                else
                {
                    lowerWedge.MoveTo(homeWedge);
                    lowerBend.MoveTo(homeBend);
                }
                    

            }

        }

        public void PinchLower()
        {

        }

        /// <summary>
        /// Interpolates wedge and bend from the spline position and stores it as upperBendPos. It
        /// does not regenerate or redraw; OnMouseMove and SetBendPos do that after calling it.
        /// </summary>
        public void MoveUpperBend(double position)
        {

            double wpos = splineUpperWedge.Interpolate(position);
            double bpos = splineUpperBend.Interpolate(position);

            upperWedge.MoveTo(wpos);
            upperBend.MoveTo(bpos);
            MoveUpperCover(upperWedge.CurrentValue);

            upperBendPos = position;
        }

        /// <summary>
        /// Takes axis values directly, leaves upperBendPos unchanged and redraws.
        /// </summary>
        public void MoveUpperBend(double w, double b)
        {
            upperWedge.MoveTo(w);
            upperBend.MoveTo(b);
            MoveUpperCover(upperWedge.CurrentValue);
            this.Entities.Regen();
            Invalidate();
        }

        /// <summary>
        /// Lower counterpart of MoveUpperBend(position), also without redraw.
        /// </summary>
        public void MoveLowerBend(double position)
        {

            var wedge = splineLowerWedge.Interpolate(position);
            var bend = splineLowerBend.Interpolate(position);

            lowerWedge.MoveTo(wedge);
            lowerBend.MoveTo(bend);

            MoveLowerCover(lowerWedge.CurrentValue);
            lowerBendPos = position;
        }

        /// <summary>
        /// Lower counterpart taking direct axis values, with redraw.
        /// </summary>
        public void MoveLowerBend(double w, double b)
        {
            lowerWedge.MoveTo(w);
            lowerBend.MoveTo(b);
            MoveLowerCover(lowerWedge.CurrentValue);
            this.Entities.Regen();
            Invalidate();
        }


        public void ShowSmartBend(bool isUpper)
        {
            if (_theSheet != null)
            {

                double wedge = 0;
                double bend = 0;

                if (isUpper)
                {
                    bendingBeam.CoordinatesToAxis_Upper(-1.5, 0, ref wedge, ref bend);
                }
            }
        }

        /// <summary>
        /// Applies a bend to the sheet and positions both beams; it needs _theSheet and Material.
        /// Angle 0 or below with isUpper false bends up with the lower beam, 0 or above with
        /// isUpper true bends down with the upper beam; other pairs only run the collision check
        /// and redraw.
        /// </summary>
        public void Bend(double angle, bool isUpper, bool isSmartBend = false)
        {
            angle = Math.Round(angle, 3);
            Layers.Empty("Collision");

            if (_theSheet != null)
            {
                lastBendAngle = angle;
                IsSmartBend = isSmartBend;
                double bendRadius = Material.MaterialBendInfo.GetBendRadius(Math.Abs(angle));

                if (angle <= 0 && !isUpper)
                {

                    // Up to 150.1 degrees the lower beam follows the spline at 150 + |angle|, so
                    // -90 reads position 240. Smart bending converts a fixed point shifted by the
                    // configured lower tool offset into axis values instead. Larger angles send
                    // the beam home.
                    if (Math.Abs(angle) <= 150.1)
                    {
                        double w = 0;
                        double b = 0;


                        if (!isSmartBend)
                        {
                            w = splineLowerWedge.Interpolate(150 + Math.Abs(angle));
                            b = splineLowerBend.Interpolate(150 + Math.Abs(angle));
                        }
                        else
                        {
                            double tx = MachineConfigService.Instance.LowerToolOffsetX;
                            double ty = MachineConfigService.Instance.LowerToolOffsetY;

                            bendingBeam.PointToAxis_Lower2(-1.5 + tx, 0 + ty, ref w, ref b);
                        }

                        lowerWedge.MoveTo(w);
                        lowerBend.MoveTo(b);

                        MoveLowerCover(lowerWedge.CurrentValue);
                    }
                    else
                    {
                        lowerBend.MoveTo(homeBend);
                        lowerWedge.MoveTo(homeWedge);

                        MoveLowerCover(lowerWedge.CurrentValue);
                    }

                    _theSheet.BendUp(angle, bendRadius);

                    // The idle upper beam goes to its stored park position, to an auto-park search
                    // over the bent angle, or home.
                    if (upperBendPos != 0 || IsManualSetParkPosition)
                    {
                        double w = splineUpperWedge.Interpolate(upperBendPos);
                        double b = splineUpperBend.Interpolate(upperBendPos);

                        upperWedge.MoveTo(w);
                        upperBend.MoveTo(b);
                    }
                    else
                    {

                        if(IsAutoMovePark)
                        {
                            var park = FindUpperParkPosition(Math.Abs(angle));

                            if (park > 0)
                            {
                                upperBendPos = park;
                                OnUpperBendPosChanged(upperBendPos);
                            }
                            var wedgeUpper = splineUpperWedge.Interpolate(park);
                            var bendUpper = splineUpperBend.Interpolate(park);
                            upperWedge.MoveTo(wedgeUpper);
                            upperBend.MoveTo(bendUpper);
                        }
                        else
                        {
                            upperWedge.MoveTo(homeWedge);
                            upperBend.MoveTo(homeBend);
                        }
                    }
                    MoveUpperCover(upperWedge.CurrentValue);
                }
                else if ((angle >= 0) & isUpper)
                {

                    // Mirror of the lower case: the upper spline at 150 + angle, or the smart
                    // point with the upper tool offsets.
                    if (Math.Abs(angle) <= 150.1)
                    {
                        double w = 0;
                        double b = 0;

                        if (!isSmartBend)
                        {
                            w = splineUpperWedge.Interpolate(150 + Math.Abs(angle));
                            b = splineUpperBend.Interpolate(150 + Math.Abs(angle));
                        }
                        else
                        {
                            double tx = MachineConfigService.Instance.UpperToolOffsetX;
                            double ty = MachineConfigService.Instance.UpperToolOffsetY;

                            bendingBeam.PointToAxis_Upper2(-1.5 + tx, 0 + ty, ref w, ref b);
                        }


                        upperWedge.MoveTo(w);
                        upperBend.MoveTo(b);

                        MoveUpperCover(upperWedge.CurrentValue);
                    }
                    else
                    {
                        upperBend.MoveTo(homeBend);
                        upperWedge.MoveTo(homeWedge);
                        MoveUpperCover(upperWedge.CurrentValue);
                    }

                    _theSheet.BendDown(angle, bendRadius);

                    // The idle lower beam is parked the same way, with the search sweeping the
                    // bent angle.
                    if (lowerBendPos != 0 || IsManualSetParkPosition)
                    {
                        var w = splineLowerWedge.Interpolate(lowerBendPos);
                        var b = splineLowerBend.Interpolate(lowerBendPos);

                        lowerWedge.MoveTo(w);
                        lowerBend.MoveTo(b);

                    }
                    else
                    {
                        if (IsAutoMovePark)
                        {
                            var park = FindLowerParkPosition(Math.Abs(angle));

                            if (park > 0)
                            {
                                lowerBendPos = park;
                                OnLowerBendPosChanged(lowerBendPos);
                            }

                            var wedgeLower = splineLowerWedge.Interpolate(park);
                            var bendLower = splineLowerBend.Interpolate(park);
                            lowerWedge.MoveTo(wedgeLower);
                            lowerBend.MoveTo(bendLower);
                        }
                        else
                        {
                            lowerWedge.MoveTo(homeWedge);
                            lowerBend.MoveTo(homeBend);
                        }
                    }

                    MoveLowerCover(lowerWedge.CurrentValue);
                }

                // Runs the inside collision check after every bend before the redraw.
                CheckInsideCollision();

                this.Entities.Regen();
                Invalidate();
            }
        }

        /// <summary>
        /// Returns a clone placed as the upper beam would place it at spline position pos: cheek
        /// transformation and current cheek movement, a Z shift of +0.5 (the opposite of the -0.5 Z
        /// shift given to upperCheek in LoadMachineModel), then wedge and bend at the interpolated
        /// values rather than the current ones.
        /// </summary>
        public Entity TransformUpperBend(Entity e,double pos)
        {
            Entity added = e.Clone() as Entity;

            double wpos = splineUpperWedge.Interpolate(pos);
            double bpos = splineUpperBend.Interpolate(pos);

            added.TransformBy(upperCheek.Transformation);
            added.TransformBy(upperCheek.GetMovement(upperCheek.CurrentValue, offsetX, offsetY));
            added.Translate(0, 0, 0.5);
            added.TransformBy(upperWedge.Transformation);
            added.TransformBy(upperWedge.GetMovement(wpos));
            added.TransformBy(upperBend.Transformation);
            added.TransformBy(upperBend.GetMovement(bpos));

            return added;
        }
        /// <summary>
        /// Only the cheek part of the same chain, used to place the upper clamp point.
        /// </summary>
        public Entity TransformUpperClamp(Entity e)
        {
            Entity added = e.Clone() as Entity;

            added.TransformBy(upperCheek.Transformation);
            added.TransformBy(upperCheek.GetMovement(upperCheek.CurrentValue, offsetX, offsetY));
            added.Translate(0, 0, 0.5);

            return added;
        }

        /// <summary>
        /// When the sheet's inside Y lies outside 0..thickness, intersects a convex hull of the
        /// inside points with the lower clamping contour (below 0) or the moved upper contour
        /// (above thickness). It returns pos minus the nearest intersection Y and 0 when nothing
        /// intersects. Example: pos -2 with intersections at Y -0.5 and -1 uses -0.5 and returns
        /// -1.5.
        /// </summary>
        public double CheckInsideCollision()
        {
            var pos = _theSheet.GetInsideYPos();

            if (pos > _theSheet.Thickness || pos < 0)
            {
                var points = _theSheet.GetInsidePoints();

                if (points.Count > 0)
                {
                    var convexHull = Utility.ConvexHull2D(points);
                    convexHull.Color = System.Drawing.Color.Blue;
                    convexHull.ColorMethod = colorMethodType.byEntity;

                    Point3D[] inter;

                    if (pos < 0)
                        inter = _lowerClamping.IntersectWith(convexHull, 0.0);
                    else
                    {
                        var c = ((_upperClamping.Clone() as CompositeCurve));
                        c.TransformBy(upperCheek.GetMovement(upperCheek.CurrentValue, offsetX, offsetY));
                        inter = c.IntersectWith(convexHull, 0.0);
                    }



                    if (inter.Length > 0)
                    {
                        if (pos < 0)
                            return pos - inter.Max(c => c.Y);
                        else
                            return pos - inter.Min(c => c.Y);
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Searches how far the upper beam can park before hitting the sheet's outside part. The
        /// sweep adds the outside points once per 10 degrees, rotated about the moved clamp point:
        /// a = 25 gives copies at 0, 10 and 20 degrees. Then it tests positions 0, 10, ... up to
        /// max_park_pos.
        /// </summary>
        public double FindUpperParkPosition(double a)
        {
            Layers.Empty("Collision");
            double x = _theSheet.GetOutsideX();

            if (x <= 0)
                return max_park_pos;

            Point m = TransformUpperClamp(new Point(upperClampPoint)) as Point;

            var points = _theSheet.GetOutsidePoints();
            List<Point2D> draw = new List<Point2D>();

            for (double i = a; i > 0; i -= 10)
            {
                draw.AddRange(points);

                points = RotatePoints(points, 10, m.Position);
            }

            LinearPath convexHull = Utility.ConvexHull2D(draw);
            convexHull.Color = System.Drawing.Color.Red;
            convexHull.ColorMethod = colorMethodType.byEntity;

            double am = 0;
            bool collide = false;

            // Each step clones every upper contour through cheek, wedge and bend at the spline
            // values and stops at the first intersection with the hull.
            while (am <= max_park_pos && !collide)
            {
                double w = splineUpperWedge.Interpolate(am);
                double b = splineUpperBend.Interpolate(am);

                foreach (var en in _upperBendList)
                {
                    var e = en as Entity;

                    Entity added = e.Clone() as Entity;

                    added.TransformBy(upperCheek.Transformation);
                    added.TransformBy(upperCheek.GetMovement(upperCheek.CurrentValue, offsetX, offsetY));
                    added.Translate(0, 0, 0.5);
                    added.TransformBy(upperWedge.Transformation);
                    added.TransformBy(upperWedge.GetMovement(w));
                    added.TransformBy(upperBend.Transformation);
                    added.TransformBy(upperBend.GetMovement(b));

                    ICurve curve = added as ICurve;

                    var inter = convexHull.IntersectWith(curve, 0.0);

                    if (inter != null && inter.Length > 0)
                    {
                        collide = true;
                        break;
                    }
                }

                am += 10;
            }

            // am is already one step past the hit, so a hit at 50 leaves am = 60 and returns 30,
            // two steps short of the hit. Without a hit the loop ends at am = 100 and returns 90.
            if (collide)
            {
                return am >= 30 ? (am - 30) : 0;
            }
            else
            {
                return am >= 10 ? (am - 10) : 0;
            }
        }

        /// <summary>
        /// Lower counterpart: rotation centre is the lower clamp point moved by the lower wedge
        /// transformation, the sweep turns by -10 degrees per step, and a = 0 still adds the
        /// unrotated points once. Returns and steps match the upper search.
        /// </summary>
        public double FindLowerParkPosition(double a)
        {
            Layers.Empty("Collision");
            double x = _theSheet.GetOutsideX();

            if (x <= 0)
                return max_park_pos;

            Point m = new Point(lowerClampPoint);

            m.TransformBy(lowerWedge.Transformation);


            var points = _theSheet.GetOutsidePoints();
            List<Point2D> draw = new List<Point2D>();

            for (double i = a; i > 0; i -= 10)
            {
                draw.AddRange(points);

                points = RotatePoints(points, -10, m.Position);
            }
            if (a == 0)
                draw.AddRange(points);
            LinearPath convexHull = Utility.ConvexHull2D(draw);
            convexHull.Color = System.Drawing.Color.Red;
            convexHull.ColorMethod = colorMethodType.byEntity;

            double am = 0;
            bool collide = false;

            while (am <= max_park_pos && !collide)
            {
                double w = splineLowerWedge.Interpolate(am);
                double b = splineLowerBend.Interpolate(am);

                foreach (var en in _lowerBendList)
                {
                    var e = en as Entity;

                    Entity added = e.Clone() as Entity;
                    added.TransformBy(lowerWedge.Transformation);
                    added.TransformBy(lowerWedge.GetMovement(w));
                    added.TransformBy(lowerBend.Transformation);
                    added.TransformBy(lowerBend.GetMovement(b));

                    var inter = convexHull.IntersectWith(added as ICurve, 0.0);

                    if (inter != null && inter.Length > 0)
                    {
                        collide = true;
                        break;
                    }
                }

                am += 10;
            }

            if (collide)
            {
                return am >= 30 ? (am - 30) : 0;
            }
            else
            {
                return am >= 10 ? (am - 10) : 0;
            }
        }

        /// <summary>
        /// Finds the lower spline position where the tool first hits the lower clamping, using
        /// splines built locally for this radius and material (the fields are untouched), in steps
        /// of 2 from 0 to 316. The first colliding contour is drawn red on the Collision layer,
        /// raised by 10 in Z. Radius 0 or less returns 0.
        /// </summary>
        public double BendCollisionDetection(double toolRadius, Seltevik.Core.Material.Material m = null)
        {
            if (toolRadius <= 0)
                return 0;
            Layers.Empty("Collision");

            if (m == null)
                m = this.Material;
            var currentBend = new BendingBeam(m);
            var lb_tp = currentBend.CreateToolPath_Lower(false, true, toolRadius);

            var splineLowerWedge = LinearSpline.Interpolate(lb_tp.Select(x => x.TargetPosition).ToArray(),
                         lb_tp.Select(y => y.AxisWedge).ToArray());

            var splineLowerBend = LinearSpline.Interpolate(lb_tp.Select(x => x.TargetPosition).ToArray(),
                          lb_tp.Select(y => y.AxisBend).ToArray());

            double am = 0;
            bool collide = false;

            while (am <= 316 && !collide)
            {
                double w = splineLowerWedge.Interpolate(am);
                double b = splineLowerBend.Interpolate(am);

                foreach (var en in _lowerBendList)
                {
                    var e = en as Entity;

                    Entity added = e.Clone() as Entity;
                    added.TransformBy(lowerWedge.Transformation);
                    added.TransformBy(lowerWedge.GetMovement(w));
                    added.TransformBy(lowerBend.Transformation);
                    added.TransformBy(lowerBend.GetMovement(b));


                    var inter = _lowerClamping.IntersectWith(added as ICurve, 0.0);

                    if (inter != null && inter.Length > 0)
                    {
                        collide = true;

                        var col = added as Entity;
                        col.Color = System.Drawing.Color.Red;
                        col.ColorMethod = colorMethodType.byEntity;
                        col.Translate(0, 0, 10);
                        Entities.Add(col, "Collision");
                        Entities.Regen();
                        Invalidate();
                        break;
                    }
                }

                am += 2;
            }

            // Trace: a hit at 200 leaves am = 202 and returns 202 - 155 = 47. With no hit the loop
            // ends at 318 and returns 166.
            double ret = 0;
            if (collide)
            {
                ret = am - 150 - 5;
            }
            else
            {
                ret = (am - 150 - 2);
            }

            return ret;
        }

        public void SetBendPos(double[] bendPos)
        {
            _theSheet.SetBendPos(bendPos);
        }

        /// <summary>
        /// Writes gripper.Offset directly without updating FingerPos's backing value, then
        /// refreshes and redraws.
        /// </summary>
        public void SetFingerPos(double pos)
        {
            gripper.Offset = pos;

            gripper.Refresh();

            Entities.Regen();
            Invalidate();
        }

        /// <summary>
        /// Routes a position to the lower beam when its manual flag is set, otherwise to the upper
        /// one, then redraws.
        /// </summary>
        public void SetBendPos(double pos)
        {
            if (IsManualMoveLowerBend)
            {
                MoveLowerBend(pos);
            }
            else if (IsManualMoveUpperBend)
            {
                MoveUpperBend(pos);
            }
            Entities.Regen();
            Invalidate();
        }

        /// <summary>
        /// Keeps the Sheet layer in step with the first sheet: added entities go onto the layer and
        /// removed ones leave the scene.
        /// </summary>
        void _theSheet_SheetEntitiesChanged(object sender, SheetEntitiesChangedEventArgs e)
        {
            if (e.Added)
                Entities.AddRange(e.Entities, "Sheet");
            else
            {
                for (int i = 0; i < e.Entities.Count; i++)
                    Entities.Remove(e.Entities[i]);
            }
        }

        #region Attributes
        /// <summary>
        /// Works as a trigger: the change callback fires only when the value changes, so
        /// DoZoomSheet resets it to false to let the next true zoom again.
        /// </summary>
        public static readonly DependencyProperty ZoomSheetProperty =
          DependencyProperty.Register("ZoomSheet", typeof(bool),
          typeof(SimulationViewport_2D), new UIPropertyMetadata(false, DoZoomSheet));

        public bool ZoomSheet
        {
            get { return (bool)GetValue(ZoomSheetProperty); }
            set { SetValue(ZoomSheetProperty, value); }
        }

        protected static void DoZoomSheet(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SimulationViewport_2D t = d as SimulationViewport_2D;

            if ((bool)e.NewValue)
            {
                t.DoZoomSheet();
                t.ZoomSheet = false;
            }


        }
        public static readonly DependencyProperty BendAngleProperty =
          DependencyProperty.Register("BendAngle", typeof(double),
          typeof(SimulationViewport_2D), new UIPropertyMetadata(0.0, DoBend));

        public double BendAngle
        {
            get { return (double)GetValue(BendAngleProperty); }
            set { SetValue(BendAngleProperty, value); }
        }

        protected static void DoBend(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SimulationViewport_2D t = d as SimulationViewport_2D;

            double bend = (double)e.NewValue;
        }

        /// <summary>
        /// Raised by OnMouseUp when a gripper drag ends with a different offset.
        /// </summary>
        public event EventHandler<ValueChangedManualEventArgs> FingerPosChanged;

        protected virtual void OnFingerPosChanged(double pos)
        {
            EventHandler<ValueChangedManualEventArgs> handler = FingerPosChanged;
            if (handler != null)
            {
                handler(this, new ValueChangedManualEventArgs(pos));
            }
        }

        /// <summary>
        /// Raised after an upper beam drag, and when the auto-park search finds a positive upper
        /// park position.
        /// </summary>
        public event EventHandler<ValueChangedManualEventArgs> UpperBendPosChanged;

        protected virtual void OnUpperBendPosChanged(double pos)
        {
            EventHandler<ValueChangedManualEventArgs> handler = UpperBendPosChanged;
            if (handler != null)
            {
                handler(this, new ValueChangedManualEventArgs(pos));
            }
        }

        public event EventHandler<ValueChangedManualEventArgs> LowerBendPosChanged;

        protected virtual void OnLowerBendPosChanged(double pos)
        {
            EventHandler<ValueChangedManualEventArgs> handler = LowerBendPosChanged;
            if (handler != null)
            {
                handler(this, new ValueChangedManualEventArgs(pos));
            }
        }

        /// <summary>
        /// Raised by the toggle drag after Bend has switched between spline and smart bending.
        /// </summary>
        public event EventHandler<bool> SmartBendChanged;
        protected virtual void OnSmartBendChanged()
        {
            EventHandler<bool> handler = SmartBendChanged;
            if (handler != null)
            {
                handler(this, IsSmartBend);
            }
        }

        #endregion

        /// <summary>
        /// Starts a drag on a left click inside the viewport. The hit entity's layer is checked in
        /// this order: gripper, lower beam, upper beam, then the two smart-bend cases in which the
        /// beam opposite to the manual one is pressed. Those last cases record only the start
        /// point, not StartOffset.
        /// </summary>
        protected override void OnMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);

            if (e.LeftButton != MouseButtonState.Pressed)
                return;

            System.Drawing.Point p = RenderContextUtility.ConvertPoint(GetMousePosition(e));

            if (!ActiveViewport.Contains(p))
                return;

            int r = GetEntityUnderMouseCursor(p, true);

            SelectedItem firstTypeItem = GetItemUnderMouseCursor(p, true);

            SelectedItem[] underMouseArray = GetAllItemsUnderMouseCursor(p, true);

            if (IsManualMoveGripper && r != -1 && Entities[r].LayerName == "Gripper")
            {
                IsPressedGripper = true;

                Point3D pt;

                // The press point is projected onto the XY plane; later moves use only its X.
                ScreenToPlane(p, Plane.XY, out pt);

                StartPointerPosition = pt;

                StartOffset = gripper.Offset;
                OrigOffset = StartOffset;

                gripper.Refresh();
                Entities.Regen();
                Invalidate();
            }
            else if (IsManualMoveLowerBend && r != -1 && Entities[r].LayerName == "LowerBend")
            {
                IsPressedLowerBend = true;

                Point3D pt;

                ScreenToPlane(p, Plane.XY, out pt);

                StartPointerPosition = pt;


                StartOffset = lowerBendPos;
                OrigOffset = StartOffset;

                Entities.Regen();
                Invalidate();
            }
            else if (IsManualMoveUpperBend && r != -1 && Entities[r].LayerName == "UpperBend")
            {
                IsPressedUpperBend = true;

                Point3D pt;

                ScreenToPlane(p, Plane.XY, out pt);

                StartPointerPosition = pt;


                StartOffset = upperBendPos;
                OrigOffset = StartOffset;

                Entities.Regen();
                Invalidate();
            }
            else if (IsShowBendStart && IsManualMoveLowerBend && r != -1 && Entities[r].LayerName == "UpperBend")
            {
                IsPressedUpperBend = true;

                Point3D pt;

                ScreenToPlane(p, Plane.XY, out pt);

                StartPointerPosition = pt;

                Entities.Regen();
                Invalidate();
            }
            else if (IsShowBendStart && IsManualMoveUpperBend && r != -1 && Entities[r].LayerName == "LowerBend")
            {
                IsPressedLowerBend = true;

                Point3D pt;

                ScreenToPlane(p, Plane.XY, out pt);

                StartPointerPosition = pt;

                Entities.Regen();
                Invalidate();
            }

        }

        /// <summary>
        /// Applies the active drag on each move, then passes the event to the base class.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (IsManualMoveGripper && IsPressedGripper && StartPointerPosition != null)
            {
                System.Drawing.Point p = RenderContextUtility.ConvertPoint(GetMousePosition(e));
                Point3D pt;

                ScreenToPlane(p, Plane.XY, out pt);

                // Example: starting at 40 and moving the pointer 5 units toward smaller X gives
                // 45. Offset is kept within 0..95, then stopperPos - offset within 15.1..1150:
                // with stopperPos 50 an offset of 40 leaves 10 < 15.1 and becomes 34.9. Each clamp
                // moves the drag start to the current pointer so turning back acts at once.
                gripper.Offset = Math.Round(StartOffset + (StartPointerPosition.X - pt.X));

                if (gripper.Offset > 95)
                {
                    gripper.Offset = 95;
                    StartOffset = 95;
                    StartPointerPosition.X = pt.X;
                }

                if (gripper.Offset < 0)
                {
                    gripper.Offset = 0;
                    StartOffset = 0;
                    StartPointerPosition.X = pt.X;
                }

                double dist = 15.1;

                if (stopperPos - gripper.Offset < dist)
                {
                    gripper.Offset = Math.Round(stopperPos - dist, 2);

                    StartOffset = gripper.Offset;
                    StartPointerPosition.X = pt.X;
                }

                double dist2 = 1150;

                if (stopperPos - gripper.Offset > dist2)
                {
                    gripper.Offset = Math.Round(stopperPos - dist2, 2);

                    StartOffset = gripper.Offset; ;
                    StartPointerPosition.X = pt.X;
                }

                gripper.Refresh();
                Entities.Regen();
                Invalidate();
            }
            else if (!IsShowBendStart && IsManualMoveLowerBend && IsPressedLowerBend && StartPointerPosition != null)
            {
                System.Drawing.Point p = RenderContextUtility.ConvertPoint(GetMousePosition(e));
                Point3D pt;

                ScreenToPlane(p, Plane.XY, out pt);

                double pos = Math.Round(StartOffset + (StartPointerPosition.X - pt.X));

                // The beam position is clamped between the smaller of the axis's two software
                // limits and max_park_pos; only StartOffset is reset at the limit, not the pointer
                // start.
                double min = Math.Min(MachineConfigService.Instance.ConfigData.AxisParamLowerBendV.SWLimitNeg, MachineConfigService.Instance.ConfigData.AxisParamLowerBendV.SWLimitPos);

                if (pos < min)
                {
                    pos = min;
                    StartOffset = min;
                }
                else if (pos > max_park_pos)
                {
                    pos = max_park_pos;
                    StartOffset = max_park_pos;
                }

                MoveLowerBend(pos);

                Entities.Regen();
                Invalidate();
            }
            else if (!IsShowBendStart && IsManualMoveUpperBend && IsPressedUpperBend && StartPointerPosition != null)
            {
                System.Drawing.Point p = RenderContextUtility.ConvertPoint(GetMousePosition(e));
                Point3D pt;

                ScreenToPlane(p, Plane.XY, out pt);

                double pos = Math.Round(StartOffset + (StartPointerPosition.X - pt.X));

                double min = Math.Min(MachineConfigService.Instance.ConfigData.AxisParamUpperBendV.SWLimitNeg, MachineConfigService.Instance.ConfigData.AxisParamUpperBendV.SWLimitPos);

                if (pos < min)
                {
                    pos = min;
                    StartOffset = min;
                }
                else if (pos > max_park_pos)
                {
                    pos = max_park_pos;
                    StartOffset = max_park_pos;
                }

                MoveUpperBend(pos);

                Entities.Regen();
                Invalidate();
            }
            else if (IsSmartBendEnabled && IsShowBendStart && Material.Thickness <= 1 && ((IsPressedUpperBend && IsManualMoveLowerBend) || (IsPressedLowerBend && IsManualMoveUpperBend)))
            {
                System.Drawing.Point p = RenderContextUtility.ConvertPoint(GetMousePosition(e));
                Point3D pt;

                ScreenToPlane(p, Plane.XY, out pt);

                double pos = Math.Round(StartPointerPosition.X - pt.X);

                if (Math.Abs(pos) > 10)
                {
                    if ((pos > 0 && IsSmartBend) || (pos < 0 && !IsSmartBend))
                    {
                        if (IsPressedLowerBend && IsManualMoveUpperBend)
                        {
                            Bend(lastBendAngle, false, !IsSmartBend);
                            OnSmartBendChanged();
                        }
                        else if (IsPressedUpperBend && IsManualMoveLowerBend)
                        {
                            Bend(lastBendAngle, true, !IsSmartBend);
                            OnSmartBendChanged();
                        }
                    }
                }

            }

            base.OnMouseMove(e);
        }

        /// <summary>
        /// Ends any drag: it raises FingerPosChanged if the gripper offset changed and the
        /// bend-position event for a dragged beam (not in show-bend-start mode), clears the press
        /// state, and sets the upper finger to a small fixed angle while the gripper offset is
        /// positive, otherwise 0.
        /// </summary>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);

            if (IsPressedGripper)
            {
                if (OrigOffset != gripper.Offset)
                {
                    OnFingerPosChanged(gripper.Offset);
                }

            }


            if (!IsShowBendStart && IsPressedLowerBend)
            {
                OnLowerBendPosChanged(lowerBendPos);
            }

            if (!IsShowBendStart && IsPressedUpperBend)
                OnUpperBendPosChanged(upperBendPos);

            IsPressedGripper = false;
            IsPressedLowerBend = false;
            IsPressedUpperBend = false;
            StartPointerPosition = null;

            gripper.Refresh();
            Entities.Regen();
            Invalidate();

            if (gripper.Offset > 0)
                this.upperFinger.MoveTo(-0.008726646259971648);
            else
                this.upperFinger.MoveTo(0);
        }
    }
}
