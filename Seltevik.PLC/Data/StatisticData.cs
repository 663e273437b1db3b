/*
 * Hours and counters of the machine: operating and power-on hours, plus counts of process starts,
 * bends, clamps, emboss bends and cuts, some split into automatic and manual.
 */
namespace Seltevik.PLC.Data;

/// <summary>
/// Counters of the machine (global.Statistic)
/// </summary>
public class StatisticData
{
    public double OperatingHours;
    public double PowerOnHours;
    public int ProcessStart;
    public int ProcessAutoStart;
    public int AutoBendUp;
    public int AutoBendDown;
    public int ManualBendUp;
    public int ManualBendDown;
    public int TotalClamps;
    public int TotalBendEmbossUp;
    public int TotalBendEmbossDown;
    public int AutoCut;
    public int ManualCut;
}
