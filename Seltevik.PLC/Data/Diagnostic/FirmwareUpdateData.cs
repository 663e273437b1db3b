namespace Seltevik.PLC.Data.Diagnostic;

/// <summary>
/// Firmware file for an EtherCAT device (global.Diagnostic.FirmwareUpdate)
/// </summary>
public class FirmwareUpdateData
{
    /// <summary>
    /// DeviceAddr and ProductCode pick the device, as Addr and ProductCode do in DeviceState.
    /// </summary>
    public ushort DeviceAddr { get; set; }
    public string FilePath { get; set; } = "";
    public uint ProductCode { get; set; }
}
