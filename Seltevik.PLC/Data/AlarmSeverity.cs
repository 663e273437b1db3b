namespace Seltevik.PLC.Data;

/// <summary>
/// Alarm severity levels
/// </summary>
public enum AlarmSeverity
{
    /// <summary>
    /// Critical alarm, requires machine stop and immediate attention
    /// </summary>
    Critical,
    /// <summary>
    /// Alarm level requires attention and machine stop
    /// </summary>
    Alarm,
    /// <summary>
    /// Warning level indicates potential issues, machine still operational
    /// </summary>
    Warning,
    /// <summary>
    /// Informational level for system messages and notifications
    /// </summary>
    Info
}
