/*
 * Drawing tools: freehand, arc, line, or copy.
 */
namespace Seltevik.App.ViewModels
{
    public enum DrawingTool
    {
        Freehand = 0,
        Arc = 1,
        Line = 2,
        Copy = 3
    }
}
