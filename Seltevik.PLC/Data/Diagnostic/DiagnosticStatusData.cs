namespace Seltevik.PLC.Data.Diagnostic;

/// <summary>
/// EtherCAT diagnosis and firmware update state (global.Diagnostic.StatusData)
/// </summary>
public class DiagnosticStatusData
{
    public bool IsValid;
    public string NetId = "";
    public string DeviceNetId = "";
    public uint NumberOfDevices;
    /// <summary>
    /// Empty until read. NumberOfDevices is a separate value from the array length.
    /// </summary>
    public DeviceState[] DeviceStates = new DeviceState[0];
    public bool FW_UpdateRunning;
    public double FW_UpdateProgress;
}
