/*
 * Reports drawing-menu visibility, optionally with a centre point for the menu.
 */
using System.Windows;

namespace Seltevik.App.Messages
{
    public class DrawingMenuVisibleMessage
    {
        public bool IsVisible { get; set; }
        public Point CenterPoint { get; set; }

        public DrawingMenuVisibleMessage(bool b)
        {
            IsVisible = b;
        }

        /// <summary>
        /// This overload always sets IsVisible to true; the bool overload leaves CenterPoint at
        /// (0,0).
        /// </summary>
        public DrawingMenuVisibleMessage(Point centerPoint)
        {
            IsVisible = true;
            CenterPoint = centerPoint;
        }
    }
}
