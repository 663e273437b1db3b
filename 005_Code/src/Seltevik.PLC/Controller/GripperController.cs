using Seltevik.PLC.Data;

namespace Seltevik.PLC;

/// <summary>
/// Gripper positions and finger state
/// </summary>
public class GripperController
{
    public event EventHandler<GripperStateChangedEventArgs> GripperStateChanged;

    private readonly PlcObject<GripperStateData> _stateData;

    public GripperController()
    {
        _stateData = new PlcObject<GripperStateData>("global.Gripper.StateData", true);
        _stateData.ValueChanged += (s, e) => GripperStateChanged?.Invoke(this, new GripperStateChangedEventArgs(e.Value));
    }

    public GripperStateData GripperState => _stateData.Data;

    public double[] CurrentPosition => _stateData.Data.CurrentPosition;
}
