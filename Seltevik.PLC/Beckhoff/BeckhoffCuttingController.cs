/*
 * Connects the cutter to its PLC variables. Changes reported from global.Cutter.StateData are
 * passed on as StateChanged events. DownloadConfig copies the cutter part of the machine
 * configuration into global.Cutter.Config and writes it.
 */
using Seltevik.Config;
using Seltevik.PLC.Data;

namespace Seltevik.PLC.Beckhoff;

/// <summary>
/// Cutter of the Beckhoff PLC
/// </summary>
public class BeckhoffCuttingController
{
    public event EventHandler<ModuleStateChangedEventArgs<CuttingStateData>> StateChanged;

    private readonly PlcObject<CuttingStateData> _stateData;
    private readonly PlcObject<CutterConfig> _config;

    public BeckhoffCuttingController()
    {
        _stateData = new PlcObject<CuttingStateData>("global.Cutter.StateData", true);
        // Each reported value is wrapped, so subscribers receive the cutter state with this
        // controller as the sender.
        _stateData.ValueChanged += (s, e) => StateChanged?.Invoke(this, new ModuleStateChangedEventArgs<CuttingStateData>(e.Value));
        _config = new PlcObject<CutterConfig>("global.Cutter.Config");
    }

    public CuttingStateData State => _stateData.Data;

    /// <summary>
    /// Downloads the cutter settings of the machine configuration to the PLC
    /// </summary>
    public void DownloadConfig()
    {
        // Only these six fields are copied, and any other fields of the PLC config keep their last
        // values. Write is called once after all six are set.
        var cutter = MachineConfigService.Instance.ConfigData.Cutter;
        _config.Data.Distance = cutter.Distance;
        _config.Data.EnableCutter = cutter.EnableCutter;
        _config.Data.EnableCuttingGap = cutter.EnableCuttingGap;
        _config.Data.EnableCutBend = cutter.EnableCutBend;
        _config.Data.MaxThicknessCutBend = cutter.MaxThicknessCutBend;
        _config.Data.MaxLength = cutter.MaxLength;
        _config.Write();
    }
}
