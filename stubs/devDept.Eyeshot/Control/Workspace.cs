// Stand-in for Eyeshot's Workspace/Design controls: WPF controls that keep the document (entities, layers, blocks, materials) and the viewports with their cameras; nothing is drawn.
using System.Windows.Input;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;
using TouchArgs = devDept.Eyeshot.Control.MultiTouch.TouchEventArgs;

namespace devDept.Eyeshot.Control
{
    public abstract class WorkspaceBase : System.Windows.Controls.Control
    {
        public static void DisableWpfTabletSupport() { }
    }

    public class Workspace : WorkspaceBase
    {
        public enum assemblySelectionType { Leaf, Entity }

        public class SelectionChangedEventArgs : EventArgs
        {
            public List<SelectedItem> AddedItems { get; }
            public List<SelectedItem> RemovedItems { get; }
        }

        public class ErrorOccurredEventArgs : EventArgs
        {
        }

        public class SelectionSettings
        {
            public System.Drawing.Color Color { get; set; } = System.Drawing.Color.Yellow;
            public float LineWeightScaleFactor { get; set; } = 1;
        }

        public class ShadingSettings
        {
            public shadowType ShadowMode { get; set; }
            public silhouettesDrawingType SilhouettesDrawingMode { get; set; }
        }

        public class ViewportBorderSettings
        {
            public System.Windows.Visibility Visibility { get; set; }
            public System.Windows.Media.Brush Color { get; set; }
        }

        private int _animationFrame;
        private System.Threading.Timer _animationTimer;

        public Workspace()
        {
            Viewports = new List<Viewport> { new Viewport(this) };
            Loaded += (s, e) => CreateControl();
            SizeChanged += (s, e) => Size = new System.Drawing.Size((int)e.NewSize.Width, (int)e.NewSize.Height);
        }

        public DesignDocument Document { get; } = new DesignDocument();
        public EntityList Entities => Document.Entities;
        public LayerKeyedCollection Layers => Document.Layers;
        public BlockKeyedCollection Blocks => Document.Blocks;
        public MaterialKeyedCollection Materials => Document.Materials;
        public LineTypeKeyedCollection LineTypes => Document.LineTypes;
        public TextStyleKeyedCollection TextStyles => Document.TextStyles;
        public Block CurrentBlock { get; } = new Block("RootBlock");

        public List<Viewport> Viewports { get; private set; }
        public int ActiveViewportIndex { get; set; }
        public Viewport ActiveViewport => Viewports[ActiveViewportIndex];

        public bool AskForAntiAliasing { get; set; }
        public bool AskForHardwareAcceleration { get; set; }
        public bool AntiAliasing { get; set; }
        public waitCursorType WaitCursorMode { get; set; }
        public rendererType Renderer { get; set; }
        public new BackgroundSettings Background { get; } = new BackgroundSettings();
        public MultiTouch.MultiTouchSettings MultiTouch { get; } = new MultiTouch.MultiTouchSettings();
        public ViewportBorderSettings ViewportBorder { get; } = new ViewportBorderSettings();
        public SelectionSettings Selection { get; } = new SelectionSettings();
        public Grid Grid => ActiveViewport.Grid;
        public bool MultipleSelection { get; set; }
        public ShadingSettings Rendered { get; } = new ShadingSettings();
        public ShadingSettings Flat { get; } = new ShadingSettings();
        public ProgressBar ProgressBar { get; } = new ProgressBar();
        public CoordinateSystemIcon CoordinateSystemIcon { get; set; } = new CoordinateSystemIcon();
        public assemblySelectionType AssemblySelectionMode { get; set; }
        public selectionFilterType SelectionFilterMode { get; set; }
        public actionType ActionMode { get; set; }
        public System.Drawing.Color DefaultColor { get; set; } = System.Drawing.Color.Black;
        public System.Drawing.Size Size { get; set; } = new System.Drawing.Size(800, 600);
        public RenderContextBase RenderContext { get; } = new RenderContextBase();
        public bool IsHandleCreated { get; private set; }
        public bool IsAnimationRunning => _animationTimer != null;

        public event EventHandler<TouchArgs> MultiTouchDown;
        public event EventHandler<TouchArgs> MultiTouchMove;
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;
        public event EventHandler<ErrorOccurredEventArgs> ErrorOccurred;

        public void InitializeViewports() { }

        public void CreateControl()
        {
            if (IsHandleCreated) return;
            IsHandleCreated = true;
            OnHandleCreated(EventArgs.Empty);
        }

        protected virtual void OnHandleCreated(EventArgs e) { }

        protected virtual void OnHandleDestroyed(EventArgs e) { }

        protected virtual void DrawOverlay(DrawSceneParams data) { }

        protected virtual void DrawViewport(DrawSceneParams data) { }

        public bool IsDesignMode() => System.ComponentModel.DesignerProperties.GetIsInDesignMode(this);

        // nothing is drawn, but the viewport hooks run as on a repaint
        public void Invalidate() => DrawViewport(new DrawSceneParams { Viewport = ActiveViewport });

        /// <summary>
        /// Empty here, so nothing is redrawn, while Eyeshot's Refresh redraws the control at once.
        /// </summary>
        public void Refresh() { }

        public void PaintBackBuffer() { }

        public void SwapBuffers() { }

        /// <summary>
        /// Empty here, while Eyeshot recomputes the scene's bounding box.
        /// </summary>
        public void UpdateBoundingBox() { }

        public void AdjustNearAndFarPlanes() { }

        /// <summary>
        /// Empty here, so the camera keeps its orientation, while Eyeshot turns the active
        /// viewport's camera to the given standard view.
        /// </summary>
        public void SetView(viewType view) { }

        /// <summary>
        /// Both rotations are empty here, so the camera never turns, while Eyeshot rotates the
        /// active camera by the given degrees.
        /// </summary>
        public void RotateUp(double degrees) { }

        public void RotateLeft(double degrees) { }

        // the view moves by the given number of pixels
        public void PanLeft(int amount) => Pan(amount, 0);
        public void PanRight(int amount) => Pan(-amount, 0);
        public void PanUp(int amount) => Pan(0, -amount);
        public void PanDown(int amount) => Pan(0, amount);

        private void Pan(int dx, int dy)
        {
            var c = ActiveViewport.Camera;
            c.Target = new Point3D(c.Target.X + dx / c.ZoomFactor, c.Target.Y + dy / c.ZoomFactor, c.Target.Z);
        }

        public void ZoomIn(int percent) => ActiveViewport.Camera.ZoomFactor *= 1 + percent / 100.0;

        public void ZoomOut(int percent) => ActiveViewport.Camera.ZoomFactor /= 1 + percent / 100.0;

        public void ZoomFit() => ZoomFit(Entities, false);

        public void ZoomFit(int margin) => ZoomFit(Entities, false, margin);

        // centres the camera on the entities' box and scales it to fill the control
        public void ZoomFit(IList<Entity> entities, bool selectedOnly, int margin = 0)
        {
            var list = new EntityList(entities.Where(e => e.Visible && (!selectedOnly || e.Selected)));
            var min = list.BoxMin;
            var max = list.BoxMax;
            if (min == null) return;
            var c = ActiveViewport.Camera;
            c.Target = Point3D.MidPoint(min, max);
            double w = Math.Max(max.X - min.X, 1e-6), h = Math.Max(max.Y - min.Y, 1e-6);
            c.ZoomFactor = Math.Min(Math.Max(1, Size.Width - 2 * margin) / w, Math.Max(1, Size.Height - 2 * margin) / h);
        }

        // screen pixels (origin top left) to the plane through the top view of the camera
        public bool ScreenToPlane(System.Drawing.Point mousePosition, Plane plane, out Point3D point)
        {
            var c = ActiveViewport.Camera;
            double x = c.Target.X + (mousePosition.X - Size.Width / 2.0) / c.ZoomFactor;
            double y = c.Target.Y - (mousePosition.Y - Size.Height / 2.0) / c.ZoomFactor;
            var n = plane.AxisZ;
            if (Math.Abs(n.Z) < 1e-12)
            {
                point = null;
                return false;
            }
            double z = plane.Origin.Z - (n.X * (x - plane.Origin.X) + n.Y * (y - plane.Origin.Y)) / n.Z;
            point = new Point3D(x, y, z);
            return true;
        }

        public Point3D WorldToScreen(double x, double y, double z)
        {
            return WorldToScreen(new Point3D(x, y, z));
        }

        public Point3D WorldToScreen(Point3D point)
        {
            var c = ActiveViewport.Camera;
            return new Point3D(Size.Width / 2.0 + (point.X - c.Target.X) * c.ZoomFactor, Size.Height / 2.0 + (point.Y - c.Target.Y) * c.ZoomFactor, 0);
        }

        public System.Windows.Point GetMousePosition(MouseEventArgs e) => e.GetPosition(this);

        // the shown entity within a few pixels of the cursor, the one lying highest first
        public int GetEntityUnderMouseCursor(System.Drawing.Point mousePosition, bool firstOnly = false)
        {
            if (!ScreenToPlane(mousePosition, Plane.XY, out Point3D p)) return -1;
            double tol = 5 / ActiveViewport.Camera.ZoomFactor;
            int found = -1;
            for (int i = 0; i < Entities.Count; i++)
            {
                var e = Entities[i];
                var min = e.BoxMin;
                var max = e.BoxMax;
                if (!IsShown(e) || min == null || p.X < min.X - tol || p.X > max.X + tol || p.Y < min.Y - tol || p.Y > max.Y + tol) continue;
                var v = e.Vertices;
                if (!(e is Region) && v.Length > 1 && !Enumerable.Range(1, v.Length - 1).Any(k => p.DistanceTo(new Segment2D(v[k - 1], v[k])) <= tol)) continue;
                if (found < 0 || max.Z >= Entities[found].BoxMax.Z) found = i;
            }
            return found;
        }

        private bool IsShown(Entity e) => e.Visible && (!Layers.Contains(e.LayerName) || Layers[e.LayerName].Visible);

        private System.Drawing.Point? _boxStart;

        // selection by window: the shown, selectable entities lying wholly inside the dragged box
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            _boxStart = ActionMode == actionType.SelectByBoxWindow ? RenderContextUtility.ConvertPoint(GetMousePosition(e)) : null;
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            if (ActionMode != actionType.SelectByBoxWindow || _boxStart == null) return;
            ScreenToPlane(_boxStart.Value, Plane.XY, out Point3D a);
            ScreenToPlane(RenderContextUtility.ConvertPoint(GetMousePosition(e)), Plane.XY, out Point3D b);
            _boxStart = null;
            foreach (var en in Entities.Where(en => IsShown(en) && en.Selectable && en.BoxMin != null))
                if (en.BoxMin.X >= Math.Min(a.X, b.X) && en.BoxMax.X <= Math.Max(a.X, b.X) && en.BoxMin.Y >= Math.Min(a.Y, b.Y) && en.BoxMax.Y <= Math.Max(a.Y, b.Y))
                    en.Selected = true;
        }

        /// <summary>
        /// Always null in this stub, while Eyeshot returns the item under the cursor and null only
        /// when nothing is there.
        /// </summary>
        public SelectedItem GetItemUnderMouseCursor(System.Drawing.Point mousePosition, bool firstOnly = false) => null;

        /// <summary>
        /// Always an empty array here, while Eyeshot lists every item under the cursor.
        /// </summary>
        public SelectedItem[] GetAllItemsUnderMouseCursor(System.Drawing.Point mousePosition, bool firstOnly = false) => new SelectedItem[0];

        /// <summary>
        /// Gives a blank bitmap of the requested size, while Eyeshot draws the scene into it.
        /// </summary>
        public System.Drawing.Bitmap RenderToBitmap(System.Drawing.Size size) => new System.Drawing.Bitmap(size.Width, size.Height);

        /// <summary>
        /// Draws nothing here, while Eyeshot draws the text on the viewport.
        /// </summary>
        public void DrawText(int x, int y, string text, System.Drawing.Font font, System.Drawing.Color color, System.Drawing.ContentAlignment alignment) { }

        public void StartAnimation(int interval = 1)
        {
            StopAnimation();
            _animationTimer = new System.Threading.Timer(OnAnimationTimerTick, null, interval, interval);
        }

        public void StopAnimation()
        {
            _animationTimer?.Dispose();
            _animationTimer = null;
        }

        // advances the animation: each block reference moves on by one frame
        protected virtual void OnAnimationTimerTick(object stateInfo)
        {
            _animationFrame++;
            foreach (var b in Entities.OfType<BlockReference>().ToArray())
                b.Animate(_animationFrame);
        }
    }

    public class Design : Workspace
    {
    }
}
