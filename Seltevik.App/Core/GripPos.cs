/*
 * Grip positions: front, back, or finger.
 */
namespace Seltevik.App.Core
{
    public enum GripPos
    {
        Front = 0,
        Back = 1,
        Finger = 2
    }
}
