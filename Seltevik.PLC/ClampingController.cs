/*
 * Mirrors the clamping beam state from the PLC and writes two clamping settings to it. The state
 * symbol is watched, so each PLC change replaces the held state, is passed on as
 * ClampingStateChanged and drives the torsion motor of the machine view. The manual minimum
 * position and transport mode are only written here and never read back.
 */
using Seltevik.Core.Util;
using Seltevik.PLC.Data;
using Seltevik.Simulation.Controller;

namespace Seltevik.PLC;

/// <summary>
/// Clamping beam state, manual minimum position and transport mode
/// </summary>
public class ClampingController
{
    public event EventHandler<ClampingStateChangedEventArgs> ClampingStateChanged;

    private readonly PlcObject<ClampingStateData> _stateData;
    private readonly PlcObject<double> _manualMinPosition;
    private readonly PlcObject<bool> _transportMode;

    public ClampingController()
    {
        _stateData = new PlcObject<ClampingStateData>("global.Clamping.StateData", true);
        _stateData.ValueChanged += (s, e) => ClampingStateChanged?.Invoke(this, new ClampingStateChangedEventArgs(e.Value));
        // the machine view takes the torsion motor angle: twice the clamping angle, in radians
        _stateData.ValueChanged += (s, e) => SimulationController.Instance.UpdateValue(ActiveComponents.TorsionMotor, 2 * MathUtil.Deg2Rad(e.Value.ActualPosition));
        _manualMinPosition = new PlcObject<double>("global.Clamping.ManualMinPosition");
        _transportMode = new PlcObject<bool>("global.Clamping.TransportMode");
    }

    /// <summary>
    /// Until the first notification this is a freshly constructed state whose ActualPosition is 0.
    /// </summary>
    public ClampingStateData ClampingState => _stateData.Data;

    public double Position => _stateData.Data.ActualPosition;

    public void SetManualMinPosition(double position)
    {
        _manualMinPosition.Data = position;
        _manualMinPosition.Write();
    }

    public void EnableTransportMode()
    {
        _transportMode.Data = true;
        _transportMode.Write();
    }
}
