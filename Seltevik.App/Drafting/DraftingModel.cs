/*
 * Hosts an Eyeshot design workspace for a drafted sheet-metal profile and switches it into a 3D
 * view of that profile. Show3DView clears the section list, rebuilds the "Mesh" layer from a
 * profile creator, then sets up the viewport for rotating perspective viewing framed on the mesh.
 * Simulation service events replace the mesh with a block reference or add debug shapes. LoadEdge
 * and Handle3D_ProfileBending move a list of Breps so a chosen bend sits at a fixed place.
 * CreateMachine extrudes outlines from embedded DXF files into machine solids, and the sheet-width
 * helpers total segment lengths from the outline lists, read at the same indices as DraftingList.
 */
using Seltevik.App.Core;
using Seltevik.App.Services;
using Seltevik.App.ViewModels;
using Seltevik.Config;
using Seltevik.Core.Data;
using Seltevik.Simulation.Entities;
using devDept.Eyeshot;
using devDept.Eyeshot.Control;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Resources;
using System.Windows.Threading;
using Color = System.Drawing.Color;
using Vector3D = devDept.Geometry.Vector3D;
using Point3D = devDept.Geometry.Point3D;
using Point2D = devDept.Geometry.Point2D;
using Line = devDept.Eyeshot.Entities.Line;
using Entity = devDept.Eyeshot.Entities.Entity;
using BlockReference = devDept.Eyeshot.Entities.BlockReference;
using Region = devDept.Eyeshot.Entities.Region;
using Plane = devDept.Geometry.Plane;
using TouchEventArgs = devDept.Eyeshot.Control.MultiTouch.TouchEventArgs;

namespace Seltevik.App.Drafting;

public partial class DraftingModel : Design
{
    Point2D lowerLeftWorldCoord;
    Point2D upperRightWorldCoord;
    Point2D originScreen;

    
    /// <summary>
    /// A quarter turn in radians, used to stand the extruded machine outlines upright.
    /// </summary>
    const double D90 = Math.PI/2;
    const double BendingRadius = 1.5;
    const double SheetThickness = 1.0;
    const double MinimalAngle = 7.0;

    private bool isArc;
    private DispatcherTimer mouseDownTimer;
    private string selectedEntityId;
    private Line _zoomPanLine;
    /// <summary>
    /// Factor for converting millimetres to inches, set once in the constructor.
    /// </summary>
    private double inchFactor;

    #region Profile3d
    /// <summary>
    /// Breps built by AddProfileSection; Show3DView creates this list if needed and empties it on
    /// every call.
    /// </summary>
    public List<Entity> ProfileSections { get; set; }
    #endregion
    
    #region Simulation

    private Design _3d = null;
    private SimulationContext _simulationContext;
    public bool isInlineEdit = false;

    public void Show3DView()
    {
        // The list is created and cleared before the early return, so callers never see sections
        // left from an earlier view.
        if (ProfileSections == null)
            ProfileSections = new List<Entity>();
        ProfileSections.Clear();

        // With no viewport or nothing drafted, the method stops here and leaves the list empty and
        // the display unchanged.
        if (!IsViewportCreated || DraftingList == null || DraftingList.Count == 0)
            return;

        OnLeaveDrawing();
        
        // Removes the previous mesh so repeated calls do not stack copies of the profile.
        Layers.Empty("Mesh");
        ActiveViewport.ViewCubeIcon.Visible = true;
        ActiveViewport.ViewCubeIcon.Enabled = true;

        UpdateLayers(false);

        // A failure while building the profile is shown through the view model's error fields
        // instead of being thrown, and the viewport setup below still runs.
        try
        {
            Create3dProfile2();
        }
        catch (Exception)
        {
            ViewModel.ErrorVisibility = Visibility.Visible;
            ViewModel.ErrorMessageHeader = "Unable to create 3D model";
            ViewModel.ErrorMessage = "Check the profile path and fix incorrect vertices";
        }

        ActionMode = actionType.None;
        Viewports[0].Rotate.Speed = 0.5;
        Viewports[0].Rotate.Enabled = true;
        Viewports[0].Pan.Enabled = true;
        Viewports[0].Zoom.Enabled = true;
        SetView(viewType.Isometric);
        ActiveViewport.Camera.ProjectionMode = projectionType.Perspective;
        ActiveViewport.DisplayMode = displayType.Rendered;
        ActiveViewport.Grid.Visible = false;
        ActiveViewport.CoordinateSystemIcon.Visible =  true;
        
        // Only entities on the "Mesh" layer are framed, so machine or debug geometry does not
        // affect the zoom.
        EntityList entityList = new EntityList();
        entityList.AddRange(Entities.Where(e => e.LayerName == "Mesh"));
        ZoomFit(entityList, false);
        // Runs after the zoom so the clipping planes match the new camera position.
        AdjustNearAndFarPlanes();
        Invalidate();
    }
    #endregion

    #region Simulation Create Mesh
    /// <summary>
    /// The creator builds its own sections; they go straight onto the "Mesh" layer and are not
    /// added to ProfileSections.
    /// </summary>
    private void Create3dProfile2()
    {
        _3DProfileCreator2 creator = new _3DProfileCreator2();
        creator.Execute();
        Entities.AddRange(creator.ProfileSections, "Mesh");
    }
    
    /// <summary>
    /// Extrudes the cross-section by length along X, colours one face red according to ColorSide
    /// (face 1 for side 0, otherwise face 3), then shifts every section by -length. Adding sections
    /// of 100 and then 50 moves the first by -150 in total and the second by -50, so each new
    /// section is added behind the earlier ones.
    /// </summary>
    private void AddProfileSection(LinearPath sheetMetal, double length)
    {
        var brep = sheetMetal.ExtrudeAsBrep(length, 0, 0, 0);
        if(ViewModel.Profile.ColorSide == 0)
            brep.Faces[1].Color = Color.Red;
        else
            brep.Faces[3].Color = Color.Red;
        // Rebuilds the display tessellation at a 0.01 tolerance after the face colour change.
        brep.Regen(0.01);
        ProfileSections.Add(brep);
        TranslateProfile(-length,0,0);
    }

    private void TranslateProfile(double dx, double dy, double dz)
    {
        foreach (var section in ProfileSections) 
            section.Translate(dx,dy,dz);
    }

    private void RotateProfile(double angle, Vector3D axis, Point3D center)
    {
        foreach (var section in ProfileSections)
            section.Rotate(angle, axis, center);
    }
    #endregion
    
    #region Machine 3D Model
    /// <summary>
    /// Reads a DXF from the Seltevik.Simulation resources and turns the first CompositeCurve or
    /// LinearPath in it into a Region. It returns null when the resource cannot be read or holds
    /// neither curve type, because any exception is swallowed.
    /// </summary>
    private Region LoadDxf(string resName)
    {
        Uri uri = new Uri("pack://application:,,,/Seltevik.Simulation;component/DXF-Files/" + resName + ".dxf");

        try
        {
            StreamResourceInfo info = System.Windows.Application.GetResourceStream(uri);
            ReadAutodesk dxfFile = new ReadAutodesk(info.Stream, null, false, true);
            dxfFile.DoWork();
            dxfFile.Layers[0].Color = Color.Red;

            // The first matching curve wins, and later entities in the file are ignored.
            for (int i = 0; i < dxfFile.Entities.Length; i++)
            {
                if (dxfFile.Entities[i] is CompositeCurve)
                {
                    Region region = new Region((ICurve) (CompositeCurve) dxfFile.Entities[i]);
                    return region;
                }
                else if (dxfFile.Entities[i] is LinearPath)
                {
                    Region region = new Region((ICurve) (LinearPath) dxfFile.Entities[i]);
                    return region;
                }
            }
        }
        catch (Exception)
        {
        }

        return null;
    }

    /// <summary>
    /// Creates the 3D machine model.
    /// </summary>
    private void CreateMachine()
    {
        // Clears earlier machine solids so repeated calls do not duplicate them.
        Layers.Empty("Machine");

        Region dxfObj = LoadDxf("KW_unten");
        // The outline is extruded 6400 along +X. The turn about X keeps that direction, and the
        // half turn about Z flips it to -X. The translation then puts machineOffsetX on X and
        // machineOffsetY on Z.
        Brep brep = dxfObj.ExtrudeAsBrep(6400, 0, 0);
        brep.Rotate(D90, Vector3D.AxisX);
        brep.Rotate(Math.PI, Vector3D.AxisZ);
        brep.Translate(machineOffsetX, 0, machineOffsetY);
        brep.LineWeight = 0.1F;
        brep.LineWeightMethod = colorMethodType.byParent;
        brep.Color = Color.FromArgb(40, 79, 182, 247);
        brep.ColorMethod = colorMethodType.byLayer;
        // Machine solids are made unselectable so picking only finds drafting or profile entities.
        brep.Selectable = false;
        Entities.Add(new MyBrep(brep, false), "Machine");

        dxfObj = LoadDxf("Tisch");
        // Extruded along -X, so after the same half turn the table runs along +X.
        brep = dxfObj.ExtrudeAsBrep(-6400, 0, 0);
        brep.Rotate(D90, Vector3D.AxisX);
        brep.Rotate(Math.PI, Vector3D.AxisZ);
        brep.Translate(machineOffsetX, 0, machineOffsetY);
        brep.LineWeight = 0.1F;
        brep.LineWeightMethod = colorMethodType.byParent;
        brep.Color = Color.FromArgb(100, 255, 255, 255);
        brep.ColorMethod = colorMethodType.byLayer;
        brep.Selectable = false;
        Entities.Add(new MyBrep(brep, false), "Machine");
    }
    
    public Seltevik.App.ViewModels.DraftingViewModel ViewModel { get; set; }
    #endregion
    
    /// <summary>
    /// Finds the Brep whose BendInfo has the given ID and moves the whole profile relative to it.
    /// It does nothing when no Brep matches.
    /// </summary>
    private void LoadEdge(string id, List<Brep> profile)
    {
        Brep edge = profile.Where(e => (e.EntityData as BendInfo).ID == id).FirstOrDefault();
        if (edge != null)
        {
            BendInfo info = edge.EntityData as BendInfo;
            if (info != null)
            {
                double dx = 0;
                double dz = 0;
                
                // Takes the planes of faces 4 and 5 at a 0.01 planarity tolerance.
                var pl1 = edge.Faces[4].Surface;
                pl1.IsPlanar(0.01, out var p1);
            
                var pl2 = edge.Faces[5].Surface;
                pl2.IsPlanar(0.01, out var p2);

                // The cross product of face 4's plane normal with the XY normal is near zero only
                // when the face is parallel to XY.
                var len1 = Vector3D.Cross((Vector3D)p1.Equation, (Vector3D)Plane.XY.Equation).Length;

                if (len1 < 0.01)
                {
                    // In the parallel case the profile is only lifted so that the lower of the two
                    // face origins reaches Z 0. For example, origins at Z 3 and Z 2 give dz = -2.
                    dz = -Math.Min(p1.Origin.Z, p2.Origin.Z);
                }
                else
                {
                    
                    var tr = new Transformation();
                    // Otherwise the rotation maps face 4's plane onto XY. Transforming a copy of
                    // its origin shows the Z that the rotation leaves behind, which tr2 then
                    // removes. The combined transform moves every Brep, and dz stays 0 in this
                    // branch.
                    tr.Rotation(p1, Plane.XY);

                    Point3D pp = (Point3D)p1.Origin.Clone();
                    pp.TransformBy(tr);

                    var tr2 = new Transformation();
                    tr2.Translation(0, p1.Origin.Y, -1 * pp.Z);
                    Transformation tr3 = tr * tr2;

                    for (int i = 0; i < profile.Count; i++)
                    {
                        profile[i].TransformBy(tr3);
                    }
                }
                
                // The edge's first curve has its start point brought to X 0. This is read after
                // any rotation, so it uses the new coordinates.
                dx = -edge.Edges[0].Curve.StartPoint.X;

                for (int i = 0; i < profile.Count; i++)
                {
                    profile[i].Translate(dx, 0, dz);
                }

            }
        }
    }

    /// <summary>
    /// Clears earlier debug shapes, then bends arc entries through SimulateProfileService to their
    /// target angle and repositions other bends with LoadEdge. It does nothing if the selected Brep
    /// has no BendInfo.
    /// </summary>
    private void Handle3D_ProfileBending(Brep selected, List<Brep> profile)
    {
        Layers.Empty("Debug");
        BendInfo info = selected.EntityData as BendInfo;
        if (info != null)
        {
            if (info.IsArc)
            {
                SimulateProfileService simulateProfileService = SimulateProfileService.Default;
                simulateProfileService.BendEdge(info.ID, info.TargetAngle, true);
            }
            else
            {
                LoadEdge(info.ID, profile);
            }
        }
    }

    private void Default_SimulateProfileUpdate(object sender, SimulateProfileUpdateEventArgs e)
    {
        // Debug shapes build up here until Handle3D_ProfileBending empties the layer again.
        Entities.AddRange(SimulateProfileService.Default.DebugEntities, "Debug");
        UpdateModel();
    }

    private void Default_SimulationCreated(object sender, EventArgs e)
    {
        // Queued on the application dispatcher so the entity and block collections are changed on
        // the UI thread.
        System.Windows.Application
            .Current.Dispatcher.InvokeAsync(() =>
            {
                Layers.Empty("Mesh");
                // The reference below looks up its block by the name "Mesh". The old block is
                // therefore removed first, and the new block is added before the reference.
                Blocks.TryRemove("Mesh");
                
                Blocks.Add(SimulateProfileService.Default.SimulationBlock);
                Entities.Add(new BlockReference("Mesh"),"Mesh");
                
                UpdateModel();
                
                ZoomFit();
            });
    }

    /// <summary>
    /// Undo and redo availability simply mirror each stack's IsEnabled flag.
    /// </summary>
    public bool IsUndoAvailable => UndoStack.IsEnabled;
    public bool IsRedoAvailable => RedoStack.IsEnabled;

    private Point3D CurrentPointerPosition { get; set; }
    private Point3D PreviousPointerPosition { get; set; }
    private Point3D LastProfilePoint { get; set; }
    private bool IsPressed { get; set; }
    private bool IsViewportCreated { get; set; }
    private bool IsPointerMoved { get; set; }

    private bool IsPreview => ViewModel.SelectedDraftingMode == DraftingMode.Preview;
    private bool IsSelecting => ViewModel.SelectedDraftingMode == DraftingMode.Select;
    private bool IsDrawing => ViewModel.SelectedDraftingMode == DraftingMode.Draw;
    private bool IsErasing => ViewModel.SelectedDraftingMode == DraftingMode.Erase;
    private bool IsBendOrder => ViewModel.SelectedDraftingMode == DraftingMode.Bendorder;

    /// <summary>
    /// True only in draw mode while a DraftingCurve is in progress. ViewModel is checked first
    /// because the mode flags read it.
    /// </summary>
    public bool IsCancelable => ViewModel != null && IsDrawing && _draftingShape is DraftingCurve;

    private Entity DragMovedEntity { get; set; }
    private bool IsCrossingLines { get; set; }
    private bool IsCoincide { get; set; }
    private bool IsPositive { get; set; }

    /// <summary>
    /// Machine placement offsets. In CreateMachine the X value goes on X and the Y value goes on Z.
    /// </summary>
    private double machineOffsetX = -2788.071;
    private double machineOffsetY = -1033.5514;

    public Plane Plane { get; } = Plane.XY;

    private int nextOrderNumber = 1;
    private Stack<SimulationContext> simulationContexts = new Stack<SimulationContext>();

    /// <summary>
    /// Drafted entities; CalculateSheetWidth2 reads it at the same index as the outline segments to
    /// get each segment's conicity.
    /// </summary>
    internal List<Entity> DraftingList { get; set; } = new List<Entity>();

    /// <summary>
    /// Two parallel outlines. The width methods read both at the same index and compare their arc
    /// radii.
    /// </summary>
    private List<Entity>[] OutlineList { get; set; } = new List<Entity>[2];
    private List<Entity>[] OutlineList2 { get; set; } = new List<Entity>[2];

    #region Simulation 3D

    

    public bool ConicityChanged { get; set; } = false;

    private bool _reversInsert = false;
    private DraftingState _draftingShape = null;
    private CompositeCurve _profileCurve = null;
    private EntityList MeasureList { get; set; } = new EntityList();
    private UndoRedoStack UndoStack { get; } = new UndoRedoStack();
    private UndoRedoStack RedoStack { get; } = new UndoRedoStack();
    private bool isMouseDownOnEntiy = false;
    private DateTime mouseDownTime = DateTime.Now;
    private ILogger logger = Log.ForContext<DraftingModel>();
    private Dictionary<double, double> usedToolRadius = new Dictionary<double, double>();

    /// <summary>
    /// Adds up the lengths of the segments in OutlineList[0]. Lines and curves count at their own
    /// length. Any other segment is read as a BendArc: its length uses the larger radius of the two
    /// outlines at that index, less half the thickness, times the angle. For radii 3 and 2,
    /// thickness 1 and a 90° arc, that gives (3 - 0.5) × 1.5708 ≈ 3.93.
    /// </summary>
    private double CalculateSheetWidth()
    {
        double width = 0;

        for (int i = 0; i < OutlineList[0].Count; i++)
        {
            if (OutlineList[0][i] is BendLine)
            {
                var currentBendLine = OutlineList[0][i] as BendLine;
                width += currentBendLine.Length();
            }
            else if (OutlineList[0][i] is BendCurve)
            {
                var currentBendCurve = OutlineList[0][i] as BendCurve;
                width += currentBendCurve.Length();
            }
            else
            {
                var currentBendArc = OutlineList[0][i] as BendArc;
                var currentBendArcIn = OutlineList[1][i] as BendArc;
                var radius = ((BendArc)OutlineList[0][i]).Radius;
                if (((BendArc)OutlineList[1][i]).Radius > ((BendArc)OutlineList[0][i]).Radius)
                    radius = ((BendArc)OutlineList[1][i]).Radius;
                radius -= ViewModel.Profile.MaterialData.Thickness / 2;
                var len = radius * currentBendArc.AngleInRadians;
                width += len;
            }
        }

        return width;
    }

    /// <summary>
    /// Works like CalculateSheetWidth, but each line or curve also adds the Conicity of the
    /// DraftingList entry at the same index; a 50-long line with conicity 0.2 adds 50.2.
    /// OutlineList2 is used when its first list has entries, otherwise OutlineList.
    /// </summary>
    private double CalculateSheetWidth2()
    {
        double width = 0.0;
        double conicity = 0.0;
        if (OutlineList2[0].Count == 0)
        {
            for (int i = 0; i < OutlineList[0].Count; i++)
            {
                if (OutlineList[0][i] is BendLine)
                {
                    if (DraftingList[i] is BendLine) conicity = (DraftingList[i] as BendLine).Conicity;
                    var currentBendLine = OutlineList[0][i] as BendLine;
                    width += currentBendLine.Length() + conicity;
                }
                else if (OutlineList[0][i] is BendCurve)
                {
                    if (DraftingList[i] is BendCurve) conicity = (DraftingList[i] as BendCurve).Conicity;
                    var currentBendCurve = OutlineList[0][i] as BendCurve;
                    width += currentBendCurve.Length() + conicity;
                }
                else
                {
                    var currentBendArc = OutlineList[0][i] as BendArc;
                    var currentBendArcIn = OutlineList[1][i] as BendArc;
                    var radius = ((BendArc)OutlineList[0][i]).Radius;
                    if (((BendArc)OutlineList[1][i]).Radius > ((BendArc)OutlineList[0][i]).Radius)
                        radius = ((BendArc)OutlineList[1][i]).Radius;
                    radius -= ViewModel.Profile.MaterialData.Thickness / 2;
                    var len = radius * currentBendArc.AngleInRadians;
                    width += len;
                }
            }
        }
        else
        {
            for (int i = 0; i < OutlineList2[0].Count; i++)
            {
                if (OutlineList2[0][i] is BendLine)
                {
                    conicity = (DraftingList[i] as BendLine).Conicity;
                    var currentBendLine = OutlineList2[0][i] as BendLine;
                    width += currentBendLine.Length() + conicity;
                }
                else if (OutlineList2[0][i] is BendCurve)
                {
                    conicity = (DraftingList[i] as BendCurve).Conicity;
                    var currentBendCurve = OutlineList2[0][i] as BendCurve;
                    width += currentBendCurve.Length() + conicity;
                }
                else
                {
                    var currentBendArc = OutlineList2[0][i] as BendArc;
                    var currentBendArcIn = OutlineList2[1][i] as BendArc;
                    var radius = ((BendArc)OutlineList2[0][i]).Radius;
                    if (((BendArc)OutlineList2[1][i]).Radius > ((BendArc)OutlineList2[0][i]).Radius)
                        radius = ((BendArc)OutlineList2[1][i]).Radius;
                    radius -= ViewModel.Profile.MaterialData.Thickness / 2;
                    var len = radius * currentBendArc.AngleInRadians;
                    width += len;
                }
            }
        }

        return width;
    }



    /// <summary>
    /// Pulls the finger to within 1150 of pos, then replaces any value above 80 with 95. For pos
    /// 1200 and finger 20, t is 1180, so the result is 51. For pos 1300 and finger 100, the first
    /// step gives 151 and the second step gives 95.
    /// </summary>
    private double CheckFingerPos(double pos, double finger)
    {
        var t = pos - finger;

        if (t > 1150)
            finger = Math.Round(pos - 1150) + 1;

        if (finger > 80)
            finger = 95;

        return finger;
    }

    /// <summary>
    /// Returns the configured clamping offset for closed, open or teardrop hems. It returns 0 for a
    /// null step or any other arc type.
    /// </summary>
    private double GetHemOffset(SequenceStep step)
    {
        double offset = 0.0;

        if (step != null)
            switch (step.GetArcType())
            {
                case ArcType.HemClosed:
                    offset = MachineConfigService.Instance.ConfigData.Clamping.HemOffsetClosed;
                    break;
                case ArcType.HemOpen:
                    offset = MachineConfigService.Instance.ConfigData.Clamping.HemOffsetOpen;
                    break;
                case ArcType.HemTearDrop:
                    offset = MachineConfigService.Instance.ConfigData.Clamping.HemOffsetTeardrop;
                    break;
            }

        return offset;
    }

    #endregion

    public DraftingModel()
    {
        // All four outline lists are created here so the width methods can index both sides
        // without null checks.
        OutlineList[0] = new List<Entity>();
        OutlineList[1] = new List<Entity>();
        OutlineList2[0] = new List<Entity>();
        OutlineList2[1] = new List<Entity>();

        // Touch input is taken from window messages with WPF tablet support turned off, and both
        // touch-down and touch-move are handled below.
        MultiTouch.UseWindowsMessages = true;
        WorkspaceBase.DisableWpfTabletSupport();
        MultiTouchDown += DraftingModel_MultiTouchDown;
        MultiTouchMove += DraftingModel_MultiTouchMove;

        linearUnitsType fromUnits = linearUnitsType.Millimeters;
        linearUnitsType toUnits = linearUnitsType.Inches;
        inchFactor = Utility.GetLinearUnitsConversionFactor(fromUnits, toUnits);
    }

    private void DraftingModel_MultiTouchMove(object sender, TouchEventArgs args)
    {
        // A non-primary contact during a press ends the press and clears the current pointer
        // position.
        if (IsPressed && !args.IsPrimaryContact)
        {
            IsPressed = false;
            CurrentPointerPosition = null;
        }
    }

    private void DraftingModel_MultiTouchDown(object sender, TouchEventArgs args)
    {
        // Same handling as on touch move, applied when the extra contact first lands.
        if (IsPressed && !args.IsPrimaryContact)
        {
            IsPressed = false;
            CurrentPointerPosition = null;
        }
    }

    public void DisposeAll()
    {
    }
}
