namespace Seltevik.PLC.Data;

/// <summary>
/// Identity of the machine and its PLC program (global.Machine.Config)
/// </summary>
public class PlcMachineConfig
{
    public string Serial = "";
    public string Customer = "";
    public string Variant = "";
    public string Version = "";
    public string BuildDate = "";
    /// <summary>
    /// Customer and Serial are written by MachineController.WriteMachineConfig; the other fields
    /// are written back as read.
    /// </summary>
    public uint ProjectCRC;
}
