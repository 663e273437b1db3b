namespace Seltevik.PLC.Data;

/// <summary>
/// Material the machine bends (global.Bending.Material)
/// </summary>
public class MaterialData
{
    public double Thickness;
    /// <summary>
    /// Sent as one structure together with thickness and clamp force.
    /// </summary>
    public double ToolRadius;
    public double ClampForce;
}
