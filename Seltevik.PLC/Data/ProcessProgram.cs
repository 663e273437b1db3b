namespace Seltevik.PLC.Data;

/// <summary>
/// Program downloaded to the PLC (global.Process.CurrentProgram)
/// </summary>
public class ProcessProgram
{
    /// <summary>
    /// Fixed capacity of MAX_PP_COMMAND. Default elements have null parameter arrays until built
    /// from an ST_Command.
    /// </summary>
    public ST_CommandStruct[] Commands = new ST_CommandStruct[GlobalConfig.MAX_PP_COMMAND];
    public short count;
}
