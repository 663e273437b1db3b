/*
 * Configures the drafting view once its window handle exists: display settings, a fixed set of
 * named layers with their colors, weights and visibility, a dash line type and, outside the
 * designer, a hidden 3D Design control that shares an aluminium material, plus handlers for
 * simulation events. Those handlers feed SetParkPosition and SetCurrentFingerPos, which write into
 * the current simulation bow and carry finger values forward to later bends until one flips or
 * rotates. DrawViewport caches the world coordinates of two screen corners every frame.
 * DrawOverlay reads them to size a scale bar, and FindClosestEntity reads them to turn a pixel
 * click tolerance into world units.
 */
using Seltevik.App.Messages;
using Seltevik.Config;
using Seltevik.Localization;
using Seltevik.Simulation;
using devDept.Eyeshot;
using devDept.Eyeshot.Control;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Labels;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using devDept.Graphics;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Point = System.Drawing.Point;
using Color = System.Drawing.Color;
using Size = System.Drawing.Size;
using ContentAlignment = System.Drawing.ContentAlignment;
using WPF = System.Windows;

namespace Seltevik.App.Drafting;

public partial class DraftingModel : devDept.Eyeshot.Control.Design
{
    /// <summary>
    /// The base call runs first; everything after it configures this control and its viewport.
    /// </summary>
    protected override void OnHandleCreated(EventArgs e)
    {
        base.OnHandleCreated(e);

        this.AskForAntiAliasing = true;
        this.AntiAliasing = true;
        this.ActiveViewport.Grid.Visible = false;
        this.ActiveViewport.DisplayMode = displayType.Shaded;
        this.Selection.Color = Color.OrangeRed;
        this.Selection.LineWeightScaleFactor = 3;
        this.AssemblySelectionMode = Workspace.assemblySelectionType.Entity;
        this.WaitCursorMode = waitCursorType.Off;
        Flat.SilhouettesDrawingMode = silhouettesDrawingType.Always;
        DefaultColor = Color.Red;

        // TryAdd leaves an existing layer of the same name in place, so running this again, for
        // example after a recreated handle, does not fail on duplicate names; the indexer lookups
        // below assume every name was added here.
        this.Layers.TryAdd(new Layer("Flat"));
        this.Layers.TryAdd(new Layer("Profile"));
        this.Layers.TryAdd(new Layer("Drafting"));
        this.Layers.TryAdd(new Layer("Function"));
        this.Layers.TryAdd(new Layer("Mesh"));
        this.Layers.TryAdd(new Layer("Measurement"));
        this.Layers.TryAdd(new Layer("MeasurementOL"));
        this.Layers.TryAdd(new Layer("Machine"));
        this.Layers.TryAdd(new Layer("Outline"));
        this.Layers.TryAdd(new Layer("Outline1"));
        this.Layers.TryAdd(new Layer("Outline2"));
        this.Layers.TryAdd(new Layer("Outline3"));
        this.Layers.TryAdd(new Layer("Outline4"));
        this.Layers.TryAdd(new Layer("BendingCircles"));
        this.Layers.TryAdd(new Layer("BendingStart"));
        this.Layers.TryAdd(new Layer("EditRegion"));
        this.Layers.TryAdd(new Layer("MeasureFunction"));

        this.Layers.TryAdd(new Layer("Debug"));
        this.Layers["Debug"].Color = Color.FromArgb(239, 65, 115);
        this.Layers["Debug"].LineWeight = 3f;
        this.Layers["Debug"].Visible = true;

        this.Layers.TryAdd(new Layer("DraftingCurve"));
        this.Layers["DraftingCurve"].Color = Color.FromArgb(239, 65, 115);
        this.Layers["DraftingCurve"].LineWeight = 1;
        this.Layers["DraftingCurve"].Visible = false;

        // Alpha 32 out of 255 makes the edit region a faint, mostly transparent red.
        this.Layers["EditRegion"].Color = Color.FromArgb(32, 255, 0, 0);
        this.Layers["EditRegion"].Visible = false;

        this.Layers["Outline"].Color = Color.FromArgb(0, 69, 115);
        this.Layers["Outline"].LineWeight = 1;
        this.Layers["Outline"].Visible = true;

        this.Layers["Outline1"].Color = Color.FromArgb(0, 69, 115);
        this.Layers["Outline1"].LineWeight = 1;
        this.Layers["Outline1"].Visible = true;

        this.Layers["Outline2"].Color = Color.FromArgb(0, 69, 115);
        this.Layers["Outline2"].LineWeight = 1;
        this.Layers["Outline2"].Visible = true;

        // Outline3 and Outline4 use a different color from Outline to Outline2 and start hidden.
        this.Layers["Outline3"].Color = Color.FromArgb(240, 48, 255);
        this.Layers["Outline3"].LineWeight = 1;
        this.Layers["Outline3"].Visible = false;

        this.Layers["Outline4"].Color = Color.FromArgb(240, 48, 255);
        this.Layers["Outline4"].LineWeight = 1;
        this.Layers["Outline4"].Visible = false;

        this.Layers["BendingCircles"].Color = Color.FromArgb(255, 153, 0);
        this.Layers["BendingCircles"].LineWeight = 1;
        this.Layers["BendingCircles"].Visible = false;

        this.Layers["BendingStart"].Color = Color.LightGreen;
        this.Layers["BendingStart"].LineWeight = 0.5f;
        this.Layers["BendingStart"].Visible = false;

        this.Layers["Drafting"].Color = Color.FromArgb(255, 153, 0);
        this.Layers["Drafting"].LineWeight = 1;
        this.Layers["Drafting"].Visible = false;

        // Alpha 32 and a 0.1 weight keep the function layer faint when it is shown.
        this.Layers["Function"].Color = Color.FromArgb(32, 0, 167, 167);
        this.Layers["Function"].LineWeight = 0.1f;
        this.Layers["Function"].Visible = false;

        this.Layers["Profile"].Color = Color.FromArgb(0, 69, 115);
        this.Layers["Profile"].LineWeight = 1;
        this.Layers["Profile"].Visible = false;

        this.Layers["Flat"].Color = Color.FromArgb(240, 242, 245);
        this.Layers["Flat"].LineWeight = 1;
        this.Layers["Flat"].Visible = false;

        // Mesh and Machine set no Visible value, so they keep the layer default.
        this.Layers["Mesh"].Color = Color.FromArgb(51, 238, 255);
        this.Layers["Mesh"].LineWeight = 1;

        this.Layers["Machine"].Color = Color.FromArgb(51, 238, 255);
        this.Layers["Machine"].LineWeight = 1;

        this.Layers["Measurement"].Color = Color.FromArgb(204, 144, 144, 144);
        this.Layers["Measurement"].LineWeight = 1;
        this.Layers["Measurement"].Visible = false;

        this.Layers["MeasurementOL"].Color = Color.FromArgb(204, 144, 144, 144);
        this.Layers["MeasurementOL"].LineWeight = 1;
        this.Layers["MeasurementOL"].Visible = true;

        this.Layers["MeasureFunction"].Color = Color.Red;
        this.Layers["MeasureFunction"].LineWeight = 1;
        this.Layers["MeasureFunction"].Visible = false;

        // The pattern alternates a drawn length of 2 with a gap of 2.
        this.LineTypes.TryAdd(new LineType("DashLine", new float[] { 2, -2 }));

        // The designer gets only the layer setup; the view model, machine config and second
        // control are used only at run time.
        if (!IsDesignMode())
        {
            // The second Design control is sized and given a handle with CreateControl without
            // being placed anywhere visible.
            _3d = new devDept.Eyeshot.Control.Design();
            _3d.InitializeViewports();
            _3d.Viewports[0].Grids.Add(new Grid());
            _3d.Size = new Size(300, 300);
            _3d.CreateControl();
            _3d.ActiveViewport.Grid.Visible = false;
            _3d.ActiveViewport.DisplayMode = displayType.Shaded;
            _3d.Flat.SilhouettesDrawingMode = silhouettesDrawingType.Always;
            _3d.AskForAntiAliasing = true;
            _3d.AntiAliasing = true;
            // The same material object is added under the name Aluminium to both this control and
            // the 3D control.
            var mat = devDept.Graphics.Material.Aluminium;
            mat.Diffuse = Color.SlateGray;
            mat.Environment = 0.01f;
            mat.Name = "Aluminium";
            Materials.TryAdd(mat);
            _3d.Materials.TryAdd(mat);
            // InitialShow runs before the simulation handlers are attached, so changes raised
            // during it are not routed here.
            InitialShow();

            ViewModel.SimulationModel.FingerPosChanged += SimulationModel_FingerPosChanged;
            // Upper and lower bend position changes both end in SetParkPosition; the handlers keep
            // the default manually=false, so values coming from the simulation are not pushed back
            // to it.
            ViewModel.SimulationModel.UpperBendPosChanged += SimulationModel_BendPosChanged;
            ViewModel.SimulationModel.LowerBendPosChanged += SimulationModel_BendPosChanged;
            ViewModel.SimulationModel.SmartBendChanged += SimulationModel_SmartBendChanged;
            // The smart reverse-bend flag is seeded from the app config.
            ViewModel.SimulationModel.IsSmartBendEnabled = MachineConfigService.Instance.ConfigData.AppConfig.IsSmartReverseBend;
        }

        // Document units stay millimeters in inch mode too; inch display is converted only when
        // text is formatted.
        this.CurrentBlock.Units = linearUnitsType.Millimeters;
    }

    /// <summary>
    /// Copies the flag onto the bow under simulation; with no current bow the change is dropped.
    /// </summary>
    private void SimulationModel_SmartBendChanged(object sender, bool e)
    {
        if (ViewModel.CurrentSimulationBow != null)
        {
            ViewModel.CurrentSimulationBow.IsSmartBend = e;
        }
    }

    private void SimulationModel_BendPosChanged(object sender, ValueChangedManualEventArgs e)
    {
        SetParkPosition(e.Value);
    }

    /// <summary>
    /// With IsAutoMovePark on, the value only becomes the bow's default park position; otherwise it
    /// is the actual park position and a ParkPosition change is raised. Nothing happens without a
    /// current bow, and manually=true also sends the value to the simulation model.
    /// </summary>
    public void SetParkPosition(double pos, bool manually = false)
    {
        if (ViewModel.CurrentSimulationBow != null)
        {
            if (ViewModel.SimulationModel.IsAutoMovePark)
                ViewModel.CurrentSimulationBow.DefaultParkPosition = pos;
            else
            {
                ViewModel.CurrentSimulationBow.ParkPosition = pos;
                ViewModel.RaisePropertyChanged("ParkPosition");
            }

            if (manually)
            {
                ViewModel.SimulationModel.SetBendPos(pos);
            }
        }
    }

    /// <summary>
    /// Writes the finger position to the current bow and carries it forward twice, once through the
    /// command steps and once through the bend positions, both ending at a flip or rotate.
    /// </summary>
    public void SetCurrentFingerPos(double value, bool manually = false)
    {
        if (ViewModel.CurrentSimulationBow != null)
        {
            ViewModel.CurrentSimulationBow.FingerPos = value;
            ViewModel.RaisePropertyChanged("FingerPos");

            // The start step is always updated, since the flip/rotate check needs i above
            // SimuOrderNumber. With SimuOrderNumber 3, step 4 plain and step 5 a flip, steps 3 and
            // 4 get the value and the loop stops at 5.
            for (int i = ViewModel.SimuOrderNumber; i < ViewModel.Profile.BendSetup.CommandSteps.Count; i++)
            {
                if (i > ViewModel.SimuOrderNumber
                    && (ViewModel.Profile.BendSetup.CommandSteps[i].Flip || ViewModel.Profile.BendSetup.CommandSteps[i].Rotate))
                {
                    break;
                }
                ViewModel.Profile.BendSetup.CommandSteps[i].FingerPos = value;
            }

            // Starts from the higher of the bow's two orders and looks up the bow whose Order1 or
            // Order2 equals the next number. With orders 2 and 4 the next lookup is 5, then 6. A
            // bow that flips or rotates ends the walk without being updated, as does a missing
            // order.
            var bow = ViewModel.CurrentSimulationBow;
            var order = Math.Max(bow.Order1, bow.Order2);
            while (bow != null)
            {
                bow.FingerPos = value;
                order++;
                bow = ViewModel.Profile.BendSetup.BendPos.FirstOrDefault(b => b.Order1 == order || b.Order2 == order);
                if (bow != null && (bow.Flip || bow.Rotate))
                {
                    break;
                }
            }
            if (manually)
            {
                ViewModel.SimulationModel.SetFingerPos(value);
            }
        }
        
    }

    /// <summary>
    /// Same forward walk as in SetCurrentFingerPos, but it writes DefaultFingerPos.
    /// CurrentSimulationBow must be set, because its orders are read before the null check in the
    /// loop.
    /// </summary>
    private void SetDefaultFingerPos(double value)
    {
        var bow = ViewModel.CurrentSimulationBow;
        var order = Math.Max(bow.Order1, bow.Order2);
        while (bow != null)
        {
            bow.DefaultFingerPos = value;
            order++;
            bow = ViewModel.Profile.BendSetup.BendPos.FirstOrDefault(b => b.Order1 == order || b.Order2 == order);
            if (bow != null && (bow.Flip || bow.Rotate))
            {
                return;
            }
        }
    }

    private void SimulationModel_FingerPosChanged(object sender, ValueChangedManualEventArgs e)
    {
        SetCurrentFingerPos(e.Value);
    }    

    /// <summary>
    /// The messenger handlers are registered on every call, while the IsViewportCreated flag lets
    /// OnEnterDraftingView run only on the first call.
    /// </summary>
    public void InitialShow()
    {
        SetGridUnits();

        Messenger.Default.Register<ShowKeyboardMessage>(this, ShowKeyboard);
        Messenger.Default.Register<ProfileChangedMeassage>(this, ProfileChanged);

        if (!IsViewportCreated)
        {
            IsViewportCreated = true;

            OnEnterDraftingView();
        }
    }

    /// <summary>
    /// Stretches the grid over the visible area. The control size is multiplied by the DPI scale
    /// unless the app runs DPI-unaware: 800 wide at 150% becomes 1200. Both corners are then
    /// converted to render-context points and projected onto the current plane.
    /// </summary>
    private void SetGridUnits()
    {
        var factor = 1.0;           // corresponds to 100% scaling

        if (!App.IsDpiUnaware)
        {
            var dpi = System.Windows.Media.VisualTreeHelper.GetDpi(this);
            factor *= dpi.DpiScaleX;
        }
        WPF.Point lowerLeft = new WPF.Point(0, 0);
        WPF.Point upperRight = new WPF.Point(ActualWidth * factor, ActualHeight * factor);

        var lowerLeftCoord = devDept.Graphics.RenderContextUtility.ConvertPoint(lowerLeft);
        var upperRightCoord = devDept.Graphics.RenderContextUtility.ConvertPoint(upperRight);

        ScreenToPlane(lowerLeftCoord, this.Plane, out Point3D blw);
        ScreenToPlane(upperRightCoord, this.Plane, out Point3D bul);

        var grid = this.Viewports[0].Grid;
        grid.Min = blw;
        grid.Max = bul;
    }

    /// <summary>
    /// The profile is rebuilt from the sequence before the refresh, and Invalidate then asks for a
    /// redraw with the new geometry.
    /// </summary>
    private void ProfileChanged(ProfileChangedMeassage message)
    {
        GetProfileFromSequence();
        FullRefresh();
        this.Invalidate();
    }

    protected override void DrawOverlay(DrawSceneParams myParams)
    {
        if (IsDesignMode()) return;

        // The active shape draws its overlay in Measure mode, or when the pointer has moved while
        // drawing.
        if (IsPointerMoved || ViewModel.SelectedDraftingMode == Seltevik.App.ViewModels.DraftingMode.Measure)
        {
            if (IsDrawing || ViewModel.SelectedDraftingMode == Seltevik.App.ViewModels.DraftingMode.Measure)
            {
                if (_draftingShape != null)
                    _draftingShape.DrawOverlay();
            }
        }

        // The scale bar appears only in the 2D view and not in Measure mode.
        if (!ViewModel.IsView3D && !(ViewModel.SelectedDraftingMode == Seltevik.App.ViewModels.DraftingMode.Measure))
        {
            var height = Size.Height;

            // The bar length is picked from the visible world width: under 50 gives 10 mm, under
            // 100 gives 20, under 200 gives 50, otherwise 100. In inch mode the lengths are 12.7,
            // 25.4, 50.8 and 101.6 mm.
            var scale = MachineConfigService.Instance.ConfigData.AppConfig.IsInch ? 101.6 : 100.0;
            if (upperRightWorldCoord.X - lowerLeftWorldCoord.X < 50)
                scale = MachineConfigService.Instance.ConfigData.AppConfig.IsInch ? 12.7 : 10.0;
            else if (upperRightWorldCoord.X - lowerLeftWorldCoord.X < 100)
                scale = MachineConfigService.Instance.ConfigData.AppConfig.IsInch ? 25.4 : 20.0;
            else if (upperRightWorldCoord.X - lowerLeftWorldCoord.X < 200)
                scale = MachineConfigService.Instance.ConfigData.AppConfig.IsInch ? 50.8 : 50.0;
            // Pixels per world unit, from the corners cached in DrawViewport. With height 600 and
            // a visible world height of 300 the ratio is 2, so a 50 mm bar spans x 20 to 120 at y
            // height-30.
            var screenToWorldRatio = height / (upperRightWorldCoord.Y - lowerLeftWorldCoord.Y);
            RenderContext.SetState(depthStencilStateType.ReadOnlyLessEqual, false);
            RenderContext.SetState(blendStateType.Subtractive, false);
            RenderContext.SetColorWireframe(Color.FromArgb(102, 255, 255, 255), false);
            RenderContext.SetState(rasterizerStateType.DepthBias, false);
            RenderContext.SetColorWireframe(Color.FromArgb(102, 44, 56, 96), false);

            RenderContext.DrawLine(new Point2D(20, height - 30),
                new Point2D(20 + scale * screenToWorldRatio, height - 30));

            // End ticks run vertically from height-20 to height-40 at both ends of the bar.
            RenderContext.DrawLine(new Point2D(20, height - 20),
                new Point2D(20, height - 40));

            RenderContext.DrawLine(new Point2D(20 + scale * screenToWorldRatio, height - 20),
                new Point2D(20 + scale * screenToWorldRatio, height - 40));

            // The label font size is the control's FontSize multiplied by BendingRadius.
            var font = UtilityEx.GetFont(FontFamily, FontStyle, FontWeights.Bold, FontSize * BendingRadius);
            string text = "";
            if (MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
                text = $"{App.ToInch(scale):0.#} inch";
            else
                text = $"{scale:0}mm";

            // The label is centered under the bar's midpoint, x=70 in the example above, 10 pixels
            // above the bottom edge.
            DrawText((int)(20 + scale * screenToWorldRatio / 2),
                (int)(height - 10),
                text,
                font, Color.FromArgb(102, 44, 56, 96), ContentAlignment.MiddleCenter);
        }

        // The base overlay is drawn after the scale bar and shape overlay.
        base.DrawOverlay(myParams);
    }

    /// <summary>
    /// Projects the top-right and bottom-left screen corners onto the XY plane and caches them,
    /// together with the screen position of the world origin. This runs before base drawing, so the
    /// overlay of the same frame sees current values.
    /// </summary>
    protected override void DrawViewport(DrawSceneParams data)
    {            
        ScreenToPlane(new Point(Size.Width, 0), Plane.XY, out Point3D upperRight);
        ScreenToPlane(new Point(0, Size.Height), Plane.XY, out Point3D lowerLeft);

        originScreen = WorldToScreen(0,0,0);

        // When a projection gives null, the previous corner is kept.
        if (upperRight != null)
            upperRightWorldCoord = new(upperRight.X, upperRight.Y);
        if (lowerLeft != null)
            lowerLeftWorldCoord = new(lowerLeft.X, lowerLeft.Y);

        base.DrawViewport(data);
    }

    /// <summary>
    /// Vertices, path and metrics are regenerated before the inline editor opens, so it reads
    /// up-to-date geometry for the selected entity.
    /// </summary>
    public void ShowInlineEdit()
    {
        RegenerateProfileVertices();
        RegenerateProfilePath();
        RegenerateMetrics();
        Invalidate();

        ShowInlineEdit(this.selectedEntityId);
    }

    public void ShowEntitySettings()
    {
        ShowEntitySettings(selectedEntityId);
    }

    /// <summary>
    /// Returns the ID of the outline entity nearest the cursor within a 30-pixel tolerance, or an
    /// empty string if none qualifies. OutlineList[0] and OutlineList[1] are read as parallel
    /// lists: index i is tested in both, and the smaller distance counts. onlyEdge skips arcs.
    /// </summary>
    public string FindClosestEntity(Point mousePos, bool onlyEdge = false)
    {
        ScreenToPlane(mousePos, Plane, out Point3D cursor);
        var clickTolerance = 30.0;

        double height = Size.Height;
        double screenToWorldRatio = height / (upperRightWorldCoord.Y - lowerLeftWorldCoord.Y);

        // Converts pixels to world units: at 2 pixels per unit the tolerance becomes 15.
        clickTolerance /= screenToWorldRatio;

        double minDist = double.MaxValue;
        string minEntityType = "";
        int minIndex = -1;
        string selectedId = "";

        for (int i = 0; i < OutlineList[0].Count; i++)
        {
            
            if (OutlineList[0][i] is BendLine)
            {
                var line = OutlineList[0][i] as BendLine;
                var lineExten = OutlineList[1][i] as BendLine;

                double param1 = double.MaxValue;
                line.ClosestPointTo(cursor, out param1);

                double param2 = double.MaxValue;
                lineExten.ClosestPointTo(cursor, out param2);

                // A line is tested only if the projection of the cursor lies more than 2 units
                // from either end of both lines.
                if (param1 > 2 && param1 < line.Length() - 2
                    && param2 > 2 && param2 < lineExten.Length() - 2)
                {
                    param1 = line.PointAt(param1).DistanceTo(cursor);
                    param2 = lineExten.PointAt(param2).DistanceTo(cursor);

                    var dist = Math.Min(param1, param2);

                    if (dist < clickTolerance)
                    {
                        // && binds tighter than ||: a line replaces the best match if it is closer
                        // and the best is not an arc, or if it is within 1 unit regardless.
                        if (dist < minDist && minEntityType != "BendArc" || dist < 1)
                        {
                            minDist = dist;
                            minEntityType = "BendLine";
                            minIndex = i;
                            selectedId = line.ID;
                        }
                    }
                }
            }
            else if (OutlineList[0][i] is BendCurve)
            {
                var curve = OutlineList[0][i] as BendCurve;
                var curveExten = OutlineList[1][i] as BendCurve;

                // Curve and arc distances are measured to their vertices only, not to the segments
                // between them. Curves are recorded under the BendLine type.
                var dist1 = curve.Vertices.Min(x => x.DistanceTo(cursor));

                var dist2 = curveExten.Vertices.Min(x => x.DistanceTo(cursor));

                var dist = Math.Min(dist1, dist2);

                if (dist < clickTolerance)
                {
                    if (dist < minDist && minEntityType != "BendArc" || dist < 1)
                    {
                        minDist = dist;
                        minEntityType = "BendLine";
                        minIndex = i;
                        selectedId = curve.ID;
                    }
                }
            }
            else if (OutlineList[0][i] is BendArc && !onlyEdge)
            {
                var arc = OutlineList[0][i] as BendArc;
                var arcExten = OutlineList[1][i] as BendArc;

                var dist1 = arc.Vertices.Min(x => x.DistanceTo(cursor));
                var dist2 = arcExten.Vertices.Min(x => x.DistanceTo(cursor));
                var dist = Math.Min(dist1, dist2);

                if (dist < clickTolerance)
                {
                    // An arc wins over a recorded line even if farther, unless the current best is
                    // within 1 unit. With a line at 4 and an arc at 8, the arc is chosen; with a
                    // line at 0.5, it is not.
                    if ((dist < minDist || minEntityType == "BendLine") && minDist > 1)
                    {
                        minDist = dist;
                        minEntityType = "BendArc";
                        minIndex = i;
                        selectedId = arc.ID;
                    }
                }
            }
        }

        // Logs the result and tolerance to the console on every call.
        Console.WriteLine($"The closest entity: {selectedId}, minDist: {minDist} ({clickTolerance})");
        return selectedId;
    }
}
