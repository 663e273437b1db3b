/*
 * Mirrors the gripper state from the PLC and downloads the gripper part of the machine
 * configuration to it. The state symbol is watched: each change replaces the held state, is passed
 * on as GripperStateChanged and is forwarded to the machine view. The configuration only goes the
 * other way: DownloadConfig fills the held GripperConfig from MachineConfigService and writes it
 * in one go.
 */
using Seltevik.Config;
using Seltevik.PLC.Data;
using Seltevik.Simulation.Controller;

namespace Seltevik.PLC;

/// <summary>
/// Gripper positions and finger state
/// </summary>
public class GripperController
{
    public event EventHandler<GripperStateChangedEventArgs> GripperStateChanged;

    private readonly PlcObject<GripperStateData> _stateData;
    private readonly PlcObject<GripperConfig> _config;

    public GripperController()
    {
        _stateData = new PlcObject<GripperStateData>("global.Gripper.StateData", true);
        _stateData.ValueChanged += (s, e) => GripperStateChanged?.Invoke(this, new GripperStateChangedEventArgs(e.Value));
        _stateData.ValueChanged += (s, e) => UpdateSimulation(e.Value);
        _config = new PlcObject<GripperConfig>("global.Gripper.Config");
    }

    public GripperStateData GripperState => _stateData.Data;

    public double[] CurrentPosition => _stateData.Data.CurrentPosition;

    /// <summary>
    /// Hands the gripper positions (mm) and the fingers on to the machine view
    /// </summary>
    private static void UpdateSimulation(GripperStateData state)
    {
        // Only the first three gripper positions reach the view, so CurrentPosition must hold at
        // least three elements, or indexing throws IndexOutOfRangeException.
        SimulationController.Instance.UpdateValue(ActiveComponents.GripperPosition1, state.CurrentPosition[0]);
        SimulationController.Instance.UpdateValue(ActiveComponents.GripperPosition2, state.CurrentPosition[1]);
        SimulationController.Instance.UpdateValue(ActiveComponents.GripperPosition3, state.CurrentPosition[2]);
        // The view gets only FingerOpen; the other finger flags are not passed on.
        SimulationController.Instance.UpdateValue(ActiveComponents.OpenGripper, state.FingerOpen);
    }

    /// <summary>
    /// Downloads the gripper settings of the machine configuration to the PLC
    /// </summary>
    public void DownloadConfig()
    {
        var gripper = MachineConfigService.Instance.ConfigData.Gripper;
        // Every field of the held config is overwritten below, so the written structure comes
        // wholly from the machine configuration; the PLC's copy is not read first.
        var config = _config.Data;
        config.NumberOfGrippers = gripper.NumberOfGrippers;
        // The ten configured grippers are packed in gripper order, so index 0 is gripper 1 and
        // index 9 is gripper 10; these new arrays replace the default ones.
        config.Position = new[] { gripper.PositionGripper1, gripper.PositionGripper2, gripper.PositionGripper3, gripper.PositionGripper4, gripper.PositionGripper5,
            gripper.PositionGripper6, gripper.PositionGripper7, gripper.PositionGripper8, gripper.PositionGripper9, gripper.PositionGripper10 };
        config.Enable = new[] { gripper.EnableGripper1, gripper.EnableGripper2, gripper.EnableGripper3, gripper.EnableGripper4, gripper.EnableGripper5,
            gripper.EnableGripper6, gripper.EnableGripper7, gripper.EnableGripper8, gripper.EnableGripper9, gripper.EnableGripper10 };
        config.EnableSwitch = new[] { gripper.EnableSwitch1, gripper.EnableSwitch2, gripper.EnableSwitch3, gripper.EnableSwitch4, gripper.EnableSwitch5,
            gripper.EnableSwitch6, gripper.EnableSwitch7, gripper.EnableSwitch8, gripper.EnableSwitch9, gripper.EnableSwitch10 };
        config.IsSegmentedGripper = gripper.IsSegmentedGripper;
        config.NumberOfGrippersSeg1 = gripper.NumberOfGrippersSeg1;
        config.GripperOpenPressure = gripper.GripperOpenPressure;
        config.ForceTipBack = gripper.ForceTipBack;
        config.LimitGripperStrength = gripper.LimitGripperStrength;
        // One write sends the whole structure rather than field by field.
        _config.Write();
    }
}
