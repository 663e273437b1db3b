/*
 * Collects the PLC's machine identity and statistic into a PlcBackupData. CreateBackup reads both
 * symbols anew on each call and also sets Serial from the machine config.
 */
using Seltevik.PLC.Data;

namespace Seltevik.PLC.DataService;

/// <summary>
/// Reads the PLC's persistent data for a backup
/// </summary>
public class PlcBackup : IDisposable
{
    private readonly PlcObject<PlcMachineConfig> _machineConfig = new PlcObject<PlcMachineConfig>("global.Machine.Config");
    private readonly PlcObject<StatisticData> _statistic = new PlcObject<StatisticData>("global.Statistic");

    public PlcBackupData CreateBackup()
    {
        // If a read returns no value, Data keeps its previous value, which is the default instance
        // with empty strings before any successful read.
        _machineConfig.Read();
        _statistic.Read();
        return new PlcBackupData
        {
            Serial = _machineConfig.Data.Serial,
            MachineConfig = _machineConfig.Data,
            Statistic = _statistic.Data
        };
    }

    public void Dispose()
    {
    }
}
