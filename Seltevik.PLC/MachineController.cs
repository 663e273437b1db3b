/*
 * Mirrors the machine state and several machine-wide settings from the PLC and writes operator
 * requests to it. Each setting property stores the value in its PlcObject and writes it at once
 * when set. The watched symbols are state, switch-on, manual mode and function, override, config
 * and licence; they also take changes made on the PLC side, so their getters show the latest
 * notified value. Quit-all-error and process stop are only written, and the statistic is read on
 * demand.
 */
using Seltevik.PLC.Data;
using Serilog;

namespace Seltevik.PLC;

/// <summary>
/// Machine state, switching on, operating mode, override, statistic, identity and licence
/// </summary>
public class MachineController
{
    private readonly ILogger logger = Log.ForContext<MachineController>();

    public event EventHandler<MachineStateChangedEventArgs> MachineStateChanged;

    private readonly PlcObject<MachineStateData> _stateData;
    private readonly PlcObject<bool> _switchOn;
    private readonly PlcObject<bool> _manualMode;
    private readonly PlcObject<ManualFunction> _manualFunction;
    private readonly PlcObject<double> _globalOverride;
    private readonly PlcObject<bool> _quitAllError;
    private readonly PlcObject<bool> _stopProcess;
    private readonly PlcObject<StatisticData> _statistic;
    private readonly PlcObject<PlcMachineConfig> _machineConfig;
    private readonly PlcObject<LicenseData> _license;

    public MachineController()
    {
        _stateData = new PlcObject<MachineStateData>("global.Machine.StateData", true);
        _stateData.ValueChanged += (s, e) => MachineStateChanged?.Invoke(this, new MachineStateChangedEventArgs(e.Value));
        _switchOn = new PlcObject<bool>("global.Machine.SwitchOn", true);
        _manualMode = new PlcObject<bool>("global.Machine.ManualMode", true);
        _manualFunction = new PlcObject<ManualFunction>("global.Machine.ManualFunction", true);
        _globalOverride = new PlcObject<double>("global.Machine.GlobalOverride", true);
        _quitAllError = new PlcObject<bool>("global.Machine.QuitAllError");
        _stopProcess = new PlcObject<bool>("global.Process.Stop");
        _statistic = new PlcObject<StatisticData>("global.Statistic");
        _machineConfig = new PlcObject<PlcMachineConfig>("global.Machine.Config", true);
        _license = new PlcObject<LicenseData>("global.Machine.License", true);
    }

    /// <summary>
    /// Before the first state notification these read from a default MachineStateData, so Ready is
    /// false.
    /// </summary>
    public MainMachineState MachineState => _stateData.Data.MachineState;

    public bool Ready => _stateData.Data.Ready;

    public bool SwitchOn
    {
        get => _switchOn.Data;
        set
        {
            // Setting writes even when the value is unchanged, and a later notification may
            // replace it with whatever the PLC holds.
            _switchOn.Data = value;
            _switchOn.Write();
        }
    }

    public bool ManualMode
    {
        get => _manualMode.Data;
        set
        {
            _manualMode.Data = value;
            _manualMode.Write();
        }
    }

    public ManualFunction ManualFunction
    {
        get => _manualFunction.Data;
        set
        {
            _manualFunction.Data = value;
            _manualFunction.Write();
        }
    }

    public double GlobalOverride
    {
        get => _globalOverride.Data;
        set
        {
            _globalOverride.Data = value;
            _globalOverride.Write();
        }
    }

    /// <summary>
    /// Write-only: there is no getter, and the symbol is never read back.
    /// </summary>
    public bool QuitAllError
    {
        set
        {
            _quitAllError.Data = value;
            _quitAllError.Write();
        }
    }

    /// <summary>
    /// Switches to manual mode if the machine is ready
    /// </summary>
    public bool SwitchToManual()
    {
        // Ready comes from the last state notification, not a fresh read; while it is false
        // nothing is written and false is returned.
        if (!Ready)
            return false;
        ManualMode = true;
        return true;
    }

    public void StopProcess()
    {
        logger.Information("Stop process");
        // Only writes true; this class never writes false to it.
        _stopProcess.Data = true;
        _stopProcess.Write();
    }

    public StatisticData GetStatisticData()
    {
        // Each call fetches the current counters; if the read returns no value, the previous or
        // default counters are returned.
        _statistic.Read();
        return _statistic.Data;
    }

    public PlcMachineConfig MachineConfig => _machineConfig.Data;

    public void WriteMachineConfig(string customer, string serial)
    {
        // The config is read first, so only customer and serial change and the other identity
        // fields are written back as the PLC holds them.
        _machineConfig.Read();
        _machineConfig.Data.Customer = customer;
        _machineConfig.Data.Serial = serial;
        _machineConfig.Write();
    }

    public bool IsLicenced => _license.Data.IsLicenced;

    /// <summary>
    /// Requests a demo licence for the given days; the PLC decides whether it grants it
    /// </summary>
    public void ActivateDemoLicense(int days)
    {
        logger.Information("Request demo licence for {0} days", days);
        // The request flags are set in the held licence data, which otherwise reflects the last
        // notification, and the whole structure is written back.
        _license.Data.ActivateDemo = true;
        // DemoDays is a short, so days is expected within its range of at most 32767.
        _license.Data.DemoDays = (short)days;
        _license.Write();
    }

    /// <summary>
    /// Requests the productive licence; the PLC decides whether it grants it
    /// </summary>
    public void ActivateProductiveLicense()
    {
        logger.Information("Request productive licence");
        _license.Data.ActivateProductive = true;
        _license.Write();
    }
}
