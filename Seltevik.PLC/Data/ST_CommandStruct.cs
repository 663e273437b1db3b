using Seltevik.PLC.CLI;

namespace Seltevik.PLC.Data;

/// <summary>
/// A command as an element of a PLC program (ProcessProgram.Commands).
/// </summary>
public struct ST_CommandStruct
{
    public CommandID ID;
    public uint Magic;
    public bool Busy;
    public bool Error;
    public bool Execute;
    public short[] iParam;
    public double[] rParam;
    public bool[] bParam;

    /// <summary>
    /// The arrays are taken by reference, so later changes to cmd's arrays show up here too. Pass a
    /// Clone for an independent element.
    /// </summary>
    public ST_CommandStruct(ST_Command cmd)
    {
        ID = cmd.ID;
        Magic = cmd.Magic;
        Busy = cmd.Busy;
        Error = cmd.Error;
        Execute = cmd.Execute;
        iParam = cmd.iParam;
        rParam = cmd.rParam;
        bParam = cmd.bParam;
    }
}
