// Stand-in for Eyeshot's scene parameters, selection items, progress bar and view enums: plain data, nothing is drawn.
using devDept.Graphics;

namespace devDept.Eyeshot
{
    public enum viewType { Top, Front, Left, Isometric, Trimetric, FrontTopLeft, Home, Plan }
    public enum displayType { Flat, Shaded, Rendered }
    public enum shadowType { None }
    public enum silhouettesDrawingType { None, Never, Always }
    public enum projectionType { Perspective, Orthographic }
    public enum actionType { None, SelectByBoxWindow, SelectByLayer }
    public enum selectionFilterType { Entity }

    public class DrawParams
    {
        public RenderContextBase RenderContext { get; set; } = new RenderContextBase();
    }

    public class DrawSceneParams : DrawParams
    {
        public Control.Viewport Viewport { get; set; }
    }

    public class FrustumParams
    {
    }

    public class RegenParams
    {
    }

    public class SelectedItem
    {
        public SelectedItem(object item)
        {
            Item = item;
        }

        public object Item { get; }

        public void Select(bool value)
        {
            if (Item is Entities.Entity e) e.Selected = value;
        }
    }

    public class ProgressBar
    {
        public bool Visible { get; set; } = true;
        public int Value { get; set; }
        public bool Lighting { get; set; } = true;
        public System.Windows.Visibility Visibility { get; set; } = System.Windows.Visibility.Visible;

        /// <summary>
        /// Draws nothing in this stub, while Eyeshot's progress bar draws itself into the viewport
        /// here.
        /// </summary>
        public virtual void Draw(DrawSceneParams data) { }
    }
}
