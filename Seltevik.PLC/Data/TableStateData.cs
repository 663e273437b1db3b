namespace Seltevik.PLC.Data;

/// <summary>
/// State of the table (global.Table.StateData)
/// </summary>
public class TableStateData
{
    public bool TableOut;
    public bool TableInterlocked;
    /// <summary>
    /// Position is reported alongside the out and interlock flags.
    /// </summary>
    public double Position;
}
