namespace Seltevik.PLC.Data;

/// <summary>
/// Licence of the machine (global.Machine.License). The PLC grants it; the HMI only requests an activation.
/// </summary>
public class LicenseData
{
    public bool IsLicenced;
    /// <summary>
    /// ActivateDemo and DemoDays are set together when a demo licence is requested.
    /// </summary>
    public bool ActivateDemo;
    public short DemoDays;
    public bool ActivateProductive;
}
