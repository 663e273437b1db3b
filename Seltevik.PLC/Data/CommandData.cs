namespace Seltevik.PLC.Data;

/// <summary>
/// Command handshake with the PLC (global.Command)
/// </summary>
public class CommandData
{
    /// <summary>
    /// bAddCommand and bCommandAdded are the two sides of the handshake for NewCommand.
    /// </summary>
    public bool bAddCommand;
    public bool bCommandAdded;
    public ST_Command NewCommand = new ST_Command();
    public short iCommandCount;
}
