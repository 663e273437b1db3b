namespace Seltevik.PLC.Data.Diagnostic;

/// <summary>
/// State of an EtherCAT device
/// </summary>
public class DeviceState
{
    public ushort Addr;
    /// <summary>
    /// Strings start empty rather than null.
    /// </summary>
    public string Name = "";
    public string State = "";
    public uint ProductCode;
    public string SoftwareVersion = "";
    public string HardwareVersion = "";
}
