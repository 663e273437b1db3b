namespace Seltevik.PLC.Data;

/// <summary>
/// Available operation modes for safety
/// </summary>
public enum SafetyMode : ushort
{
    /// <summary>
    /// This is 0, so an unassigned SafetyMode field reads as auto start.
    /// </summary>
    safety_auto_start = 0,
    safety_manual_start = 1,
    safety_tip = 2,
    safety_tip_cont = 3,
    safety_tip_fb = 4
}
