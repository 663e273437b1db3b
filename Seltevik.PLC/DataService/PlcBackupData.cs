using Seltevik.Core.Data;
using Seltevik.PLC.Data;

namespace Seltevik.PLC.DataService;

/// <summary>
/// Backup of the PLC's persistent data, uploaded by the online service
/// </summary>
public class PlcBackupData : ModelBase
{
    public PlcMachineConfig MachineConfig { get; set; }
    public StatisticData Statistic { get; set; }
    /// <summary>
    /// Local time, fixed when the instance is constructed.
    /// </summary>
    public string Created { get; set; } = DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss");
}
