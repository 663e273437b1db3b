namespace Seltevik.PLC.Properties;

/// <summary>
/// Settings of the PLC connection
/// </summary>
public class Settings
{
    /// <summary>
    /// Shared instance. PlcService reads AmsNetId on each Connect, so a change applies to the next
    /// connection.
    /// </summary>
    public static Settings Default { get; } = new Settings();

    /// <summary>
    /// AMS NetId of the PLC (the local router by default)
    /// </summary>
    public string AmsNetId { get; set; } = "127.0.0.1.1.1";

    /// <summary>
    /// Folder of the PLC's boot data
    /// </summary>
    public string PLcFolder { get; set; } = @"C:\TwinCAT\3.1\Boot\Plc";

    /// <summary>
    /// HMI only watches the machine and sends nothing
    /// </summary>
    public bool ReadOnly { get; set; }
}
