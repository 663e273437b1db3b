using devDept.Graphics;

namespace Seltevik.App.Helpers
{
    /// <summary>
    /// Lets a WPF point be passed straight to the viewport functions as an extension call.
    /// </summary>
    public static class PointExtensions
    {
        /// <summary>
        /// Converts a WPF mouse position into the drawing point the viewport functions take.
        /// </summary>
        public static System.Drawing.Point ConvertPoint(this System.Windows.Point point)
        {
            return RenderContextUtility.ConvertPoint(point);
        }
    }
}
