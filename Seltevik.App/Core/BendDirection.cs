/*
 * Direction of a bend: up, down, or Unknown.
 */
namespace Seltevik.App.Core
{
    public enum BendDirection
    {
        Up = 0,
        Down = 1,
        Unknown = 2
    }
}
