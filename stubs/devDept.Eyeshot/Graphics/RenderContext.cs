// Stand-in for Eyeshot's devDept.Graphics render context: takes the drawing calls and draws nothing.
using System.Drawing;
using devDept.Geometry;

namespace devDept.Graphics
{
    public enum depthStencilStateType { ReadOnlyLessEqual }
    public enum blendStateType { Subtractive }
    public enum rasterizerStateType { DepthBias }
    public enum backgroundStyleType { Solid }

    /// <summary>
    /// Every body is empty, so nothing is set or drawn here, unlike Eyeshot's render context, which
    /// carries these calls out.
    /// </summary>
    public class RenderContextBase
    {
        public void SetState(depthStencilStateType state, bool force = false) { }
        public void SetState(blendStateType state, bool force = false) { }
        public void SetState(rasterizerStateType state, bool force = false) { }
        public void SetColorWireframe(Color color, bool force = false) { }
        public void SetLineSize(float size, bool force = false, bool smooth = false) { }
        public void SetLighting(bool enabled) { }
        public void DrawLine(Point3D p1, Point3D p2) { }
        public void DrawLine(Point2D p1, Point2D p2) { }
        public void DrawLineStrip(Point3D[] points) { }
        public void DrawLineStrip(Point2D[] points) { }
        public void MultMatrixModelView(Transformation transformation) { }
    }

    public static class RenderContextUtility
    {
        public static System.Drawing.Point ConvertPoint(System.Windows.Point point) => new System.Drawing.Point((int)point.X, (int)point.Y);
    }
}
