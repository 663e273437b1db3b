// Stand-in for Eyeshot's viewport, camera, grid and viewport icons: plain settings, nothing is drawn.
using devDept.Geometry;

namespace devDept.Eyeshot.Control
{
    public enum waitCursorType { Off, BusyIndicator, Progress }
    public enum rendererType { Native, Standard }

    public class Camera
    {
        public projectionType ProjectionMode { get; set; } = projectionType.Perspective;
        public Point3D Target { get; set; } = Point3D.Origin;
        // pixels per drawing unit of the top view the stand-in maps the screen with
        public double ZoomFactor { get; set; } = 1;
    }

    public class Grid
    {
        public bool Visible { get; set; } = true;
        public Point2D Min { get; set; } = new Point2D(-100, -100);
        public Point2D Max { get; set; } = new Point2D(100, 100);
    }

    public class ToggleSettings
    {
        public bool Enabled { get; set; } = true;
        public double Speed { get; set; } = 1;
    }

    public class ViewportIcon
    {
        public bool Visible { get; set; } = true;
        public bool Enabled { get; set; } = true;
        public bool IsEnabled { get; set; } = true;
        public bool Lighting { get; set; } = true;
        public System.Windows.Visibility Visibility { get; set; } = System.Windows.Visibility.Visible;
    }

    public class OriginSymbol : ViewportIcon
    {
    }

    public class ViewCubeIcon : ViewportIcon
    {
    }

    public class CoordinateSystemIcon : ViewportIcon
    {
        public static CoordinateSystemIcon GetDefaultCoordinateSystemIcon() => new CoordinateSystemIcon();
    }

    public class BackgroundSettings
    {
        public devDept.Graphics.backgroundStyleType StyleMode { get; set; }
    }

    public class Viewport
    {
        private readonly Workspace _owner;

        internal Viewport(Workspace owner)
        {
            _owner = owner;
            Grids.Add(Grid);
            OriginSymbols.Add(OriginSymbol);
        }

        public displayType DisplayMode { get; set; } = displayType.Rendered;
        public Camera Camera { get; } = new Camera();
        public Grid Grid { get; set; } = new Grid();
        public List<Grid> Grids { get; } = new List<Grid>();
        public ToggleSettings Rotate { get; } = new ToggleSettings();
        public ToggleSettings Pan { get; } = new ToggleSettings();
        public ToggleSettings Zoom { get; } = new ToggleSettings();
        public OriginSymbol OriginSymbol { get; set; } = new OriginSymbol();
        public List<OriginSymbol> OriginSymbols { get; } = new List<OriginSymbol>();
        public CoordinateSystemIcon CoordinateSystemIcon { get; set; } = new CoordinateSystemIcon();
        public ViewCubeIcon ViewCubeIcon { get; set; } = new ViewCubeIcon();
        public System.Drawing.Size Size => _owner.Size;

        public bool Contains(System.Drawing.Point point) => point.X >= 0 && point.Y >= 0 && point.X < Size.Width && point.Y < Size.Height;

        public bool Contains(System.Windows.Point point) => Contains(new System.Drawing.Point((int)point.X, (int)point.Y));
    }
}
