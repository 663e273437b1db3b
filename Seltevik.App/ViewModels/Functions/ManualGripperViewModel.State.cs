using System.Windows;
using Seltevik.Config;
using Seltevik.PLC.Data;

namespace Seltevik.App.ViewModels.Functions;

public partial class ManualGripperViewModel
{
    /// <summary>
    ///     Shows the gripper positions as the position of the sheet edge (gripper, finger or cutter)
    ///     and which grippers are closed; without event data it shows the last state again.
    /// </summary>
    private void Gripper_GripperStateChanged(object sender, GripperStateChangedEventArgs e)
    {
        // Without event data, as when a view option changes, the last state known to the PLC is
        // shown again.
        var state = e?.GripperState ?? PLC.PLC.Instance.Service.Gripper.GripperState;

        double offset = 0;
        // Finger mode replaces the gripper offset; cutting mode adds the cutter distance to either
        // one.
        if (IsGripper) offset = distGripperBack;
        if (IsFinger) offset = _fingerPos;
        if (IsCutting) offset += MachineConfigService.Instance.ConfigData.Cutter.Distance;

        // Bounded by both lists, so a channel count that differs from the PLC array is tolerated.
        for (var ch = 0; ch < CurrentPosition.Count && ch < state.CurrentPosition.Length; ch++)
        {
            var position = state.CurrentPosition[ch] + offset;
            if (MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
                position = App.ToInch(position);
            CurrentPosition[ch] = Math.Round(position, 1);
        }

        for (var ch = 0; ch < GripperClosed.Count; ch++)
            GripperClosed[ch] = GripperVisible[ch] == Visibility.Visible ? state.FingerClosed : null;
    }
}
