/*
 * Keys for bend settings such as offsets, positions, flags, tool radius and pinch depth.
 */
namespace Seltevik.App.Core.Properties
{
    public enum BowProperty
    {
        GripperOffset = 0,
        FingerPos = 1,
        ParkPosition = 2,
        ClampOpen = 3,
        BendCorrection = 4,
        PressOffset = 5,
        IsSmartBend = 6,
        ToolRadius = 7,
        EnablePressRelease = 8,
        PinchDepth = 9
    }
}
