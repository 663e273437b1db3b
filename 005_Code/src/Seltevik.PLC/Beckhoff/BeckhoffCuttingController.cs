using Seltevik.PLC.Data;

namespace Seltevik.PLC.Beckhoff;

/// <summary>
/// Cutter of the Beckhoff PLC
/// </summary>
public class BeckhoffCuttingController
{
    public event EventHandler<ModuleStateChangedEventArgs<CuttingStateData>> StateChanged;

    private readonly PlcObject<CuttingStateData> _stateData;

    public BeckhoffCuttingController()
    {
        _stateData = new PlcObject<CuttingStateData>("global.Cutter.StateData", true);
        _stateData.ValueChanged += (s, e) => StateChanged?.Invoke(this, new ModuleStateChangedEventArgs<CuttingStateData>(e.Value));
    }

    public CuttingStateData State => _stateData.Data;
}
