/*
 * Mirrors the upper and lower bending beams of the PLC. Each beam's state object feeds both the
 * BendingBeamStateChanged event and the machine view. The manual bend and material objects are
 * filled here and written to the PLC. The beam is chosen by BendCheekPosition: state and manual
 * bend data exist once per beam, while the material exists once for both.
 */
using Seltevik.Core.Material;
using Seltevik.PLC.Data;
using Seltevik.Simulation.Controller;
using Serilog;

namespace Seltevik.PLC;

/// <summary>
/// Upper and lower bending beam: state, manual bend mode and material
/// </summary>
public class BendingController
{
    private readonly ILogger logger = Log.ForContext<BendingController>();

    public event EventHandler<BendingBeamStateChangedEventArgs> BendingBeamStateChanged;

    private readonly PlcObject<BendingBeamStateData> _upperState;
    private readonly PlcObject<BendingBeamStateData> _lowerState;
    private readonly PlcObject<ManualBendData> _upperManualBend;
    private readonly PlcObject<ManualBendData> _lowerManualBend;
    private readonly PlcObject<MaterialData> _material;

    public BendingController()
    {
        // Each state object gets two handlers: one raises the event tagged with its beam, and the
        // other passes the same value to the simulation.
        _upperState = new PlcObject<BendingBeamStateData>("global.Bending.UpperStateData", true);
        _upperState.ValueChanged += (s, e) => BendingBeamStateChanged?.Invoke(this, new BendingBeamStateChangedEventArgs(BendCheekPosition.Upper, e.Value));
        // The upper beam feeds the upper simulation components; the lower handlers below do the
        // same with the lower ones.
        _upperState.ValueChanged += (s, e) => UpdateSimulation(e.Value, ActiveComponents.UpperBendingbeamPosition, ActiveComponents.UpperWedgePosition, ActiveComponents.UpperBendAngle);
        _lowerState = new PlcObject<BendingBeamStateData>("global.Bending.LowerStateData", true);
        _lowerState.ValueChanged += (s, e) => BendingBeamStateChanged?.Invoke(this, new BendingBeamStateChangedEventArgs(BendCheekPosition.Lower, e.Value));
        _lowerState.ValueChanged += (s, e) => UpdateSimulation(e.Value, ActiveComponents.LowerBendingbeamPosition, ActiveComponents.LowerWedgePosition, ActiveComponents.LowerBendAngle);
        // The manual bend and material objects have no handlers; this class only fills them and
        // writes them.
        _upperManualBend = new PlcObject<ManualBendData>("global.Bending.UpperManualBend");
        _lowerManualBend = new PlcObject<ManualBendData>("global.Bending.LowerManualBend");
        _material = new PlcObject<MaterialData>("global.Bending.Material");
    }

    public BendingBeamStateData UpperBendingState => _upperState.Data;
    public BendingBeamStateData LowerBendingState => _lowerState.Data;

    public double UpperPosition => _upperState.Data.MasterPosition;
    public double LowerPosition => _lowerState.Data.MasterPosition;

    /// <summary>
    /// Hands the beam on to the machine view: axis positions in mm, bend angle in degrees
    /// </summary>
    private static void UpdateSimulation(BendingBeamStateData state, ActiveComponents bend, ActiveComponents wedge, ActiveComponents angle)
    {
        // Bend axis and wedge positions are passed unchanged, and the actual angle goes to the
        // component given for the angle.
        SimulationController.Instance.UpdateValue(bend, state.BendAxisPosition);
        SimulationController.Instance.UpdateValue(wedge, state.WedgeAxisPosition);
        SimulationController.Instance.UpdateValue(angle, state.ActualAngle);
    }

    /// <summary>
    /// Enables or disables bending by pedal to the target angle with the given beam
    /// </summary>
    public void UpdateManualBendMode(BendCheekPosition cheek, bool enable, double targetAngle, bool semiAutomatic = false)
    {
        // Any value other than Upper selects the lower beam.
        var manualBend = cheek == BendCheekPosition.Upper ? _upperManualBend : _lowerManualBend;
        manualBend.Data.Enable = enable;
        manualBend.Data.TargetAngle = targetAngle;
        manualBend.Data.SemiAutomatic = semiAutomatic;
        // All three fields are set before the single Write. Disabling still sends the target angle
        // that was passed in.
        manualBend.Write();
    }

    /// <summary>
    /// Passes the material to bend to the PLC
    /// </summary>
    public void SetMaterial(Material material)
    {
        // A null material only logs a warning, and the PLC keeps the material data that was last
        // written.
        if (material == null)
        {
            logger.Warning("No material to set");
            return;
        }
        // Only thickness, tool radius and clamp force go to the PLC; press force and the bend
        // tables are not sent.
        _material.Data.Thickness = material.Thickness;
        _material.Data.ToolRadius = material.MaterialBendInfo.ToolRadius;
        _material.Data.ClampForce = material.MaterialBendInfo.ClampForce;
        _material.Write();
    }
}
