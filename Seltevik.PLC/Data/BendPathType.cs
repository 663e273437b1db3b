namespace Seltevik.PLC.Data;

/// <summary>
/// Bend path type used for bend state machine
/// </summary>
public enum BendPathType
{
    /// <summary>
    /// Standard is 0, the value of a BendPathType field that was never assigned.
    /// </summary>
    Standard,
    SmartBend,
    SmartHem,
    Pinch,
}
