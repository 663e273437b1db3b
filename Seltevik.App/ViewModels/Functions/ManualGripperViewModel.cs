/*
 * Lets the operator move the gripper axis by hand. The target position is stored in millimetres
 * and shown in inches when the config uses inch units. It is clamped to a 15–1150 window above an
 * offset that depends on gripper and cutting mode. The constructor seeds the target from the PLC
 * axis position and subscribes to gripper, clamping and machine state events. The three mode flags
 * rebuild the move command and call Gripper_GripperStateChanged. MoveGripper subtracts the same
 * kind of offset and sends the move, and TakeFinger runs a chain of PLC commands where each failed
 * step ends the chain.
 */
using System.Collections.ObjectModel;
using System.Windows;
using Seltevik.App.Core;
using Seltevik.PLC;
using Seltevik.PLC.CLI;
using Seltevik.PLC.Data;
using Seltevik.PLC.Properties;
using Seltevik.Config;
using GalaSoft.MvvmLight.Command;
using JetBrains.Annotations;
using Serilog;
using System;

namespace Seltevik.App.ViewModels.Functions;

public partial class ManualGripperViewModel : BaseViewModel
{
    /// <summary>
    ///     Distance end penetrator type - mid center of gripper.<br />
    /// </summary>
    private const double distGripperBack = 94.7;

    /// <summary>
    ///     The gripper position information displayed.
    /// </summary>
    public ObservableCollection<double> CurrentPosition
    {
        get => field;
        set
        {
            if (Equals(field, value))
                return;
            var oldValue = CurrentPosition;
            field = value;
            RaisePropertyChanged(nameof(CurrentPosition), oldValue, CurrentPosition);
        }
    }

    /// <summary>
    ///     The gripper status information displayed.
    /// </summary>
    public ObservableCollection<bool?> GripperClosed
    {
        get => field;
        set
        {
            if (Equals(field, value))
                return;
            var oldValue = GripperClosed;
            field = value;
            RaisePropertyChanged(nameof(GripperClosed), oldValue, GripperClosed);
        }
    }

    /// <summary>
    ///     The gripper visibility marks, visible or collapsed.
    /// </summary>
    public ObservableCollection<Visibility> GripperVisible
    {
        get => field;
        set
        {
            if (Equals(field, value))
                return;
            var oldValue = GripperVisible;
            field = value;
            RaisePropertyChanged(nameof(GripperVisible), oldValue, GripperVisible);
        }
    }

    /// <summary>
    ///     The binding flag <see cref="StartButtonEnabled" />.
    /// </summary>
    public bool StartButtonEnabled
    {
        get => field;
        set
        {
            if (field == value)
                return;
            var oldValue = StartButtonEnabled;
            field = value;
            RaisePropertyChanged(nameof(StartButtonEnabled), oldValue, StartButtonEnabled);
        }
    }

    /// <summary>
    ///     The target position.<br />
    ///     Get or set the target position to move the gripper.
    /// </summary>
    public double TargetPosition
    {
        get
        {
            if (MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
                return App.ToInch(_targetPos);

            else
                return _targetPos;
        }
        set
        {
            // The comparison is made in display units, because the getter returns inches when
            // IsInch is set.
            if (TargetPosition == value)
                return;

            // Old values are read before _targetPos changes so that both change notifications can
            // report the old and new values.
            var oldValue = TargetPosition;
            var oldCommandValue = MoveGripperCommand;

            // This lower offset counts only gripper and cutting mode, not IsFinger or _fingerPos.
            // MoveGripper does count those.
            var min = 0.0;
            if (IsGripper) min = distGripperBack;
            if (IsCutting) min += MachineConfigService.Instance.ConfigData.Cutter.Distance;
            var tagt = value;

            if (MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
                tagt = App.ToMM(value);

            // Clamps the distance above the offset to the range 15–1150 mm. For example, in
            // gripper mode without cutting, a value of 100 gives 5.3, which is below 15, so 109.7
            // is stored. A value of 2000 gives 1905.3, which is above 1150, so 1244.7 is stored.
            if (tagt - min < 15 || tagt - min > 1150)
            {
                if (tagt - min < 15)
                    _targetPos = 15 + min;

                if (tagt - min > 1150)
                    _targetPos = 1150 + min;
            }
            else
            {
                _targetPos = tagt;
            }

            // The MoveGripperCommand getter builds a new RelayCommand on each read, so it is
            // raised again to rebind the button.
            RaisePropertyChanged(nameof(MoveGripperCommand), oldCommandValue, MoveGripperCommand);
            RaisePropertyChanged(nameof(TargetPosition), oldValue, TargetPosition);
        }
    }

    public bool IsGripper
    {
        get => _isGripper;
        set
        {
            if (_isGripper == value)
                return;
            var oldValue = IsGripper;
            var oldCommandValue = MoveGripperCommand;

            _isGripper = value;

            RaisePropertyChanged(nameof(MoveGripperCommand), oldCommandValue, MoveGripperCommand);
            RaisePropertyChanged(nameof(IsGripper), oldValue, IsGripper);
            // Passing null event args refreshes the state shown for the new mode. The same call is
            // made by IsFinger and IsCutting.
            Gripper_GripperStateChanged(this, null);
        }
    }

    public bool IsFinger
    {
        get => _isFinger;
        set
        {
            if (_isFinger == value)
                return;

            var oldValue = IsFinger;
            var oldCommandValue = MoveGripperCommand;

            _isFinger = value;
            RaisePropertyChanged(nameof(MoveGripperCommand), oldCommandValue, MoveGripperCommand);
            RaisePropertyChanged(nameof(IsFinger), oldValue, IsFinger);
            Gripper_GripperStateChanged(this, null);

            // The finger sequence starts only when finger mode is switched on, and it uses the
            // current IsGripper value. Switching finger mode off sends no command.
            if (value)
                TakeFinger(IsGripper);
        }
    }

    public bool IsCutting
    {
        get => _isCutting;
        set
        {
            if (_isCutting == value)
                return;
            var oldValue = IsCutting;
            var oldCommandValue = MoveGripperCommand;

            _isCutting = value;

            RaisePropertyChanged(nameof(MoveGripperCommand), oldCommandValue, MoveGripperCommand);
            RaisePropertyChanged(nameof(IsCutting), oldValue, IsCutting);
            Gripper_GripperStateChanged(this, null);
        }
    }

    public string Unit
    {
        get
        {
            if (MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
                return "inch";

            return "mm";
        }
    }
    public string LabelActPos
    {
        get
        {
            if (MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
                return App.GetLocString("label_GripperActPosINCH");

            return App.GetLocString("label_GripperActPos");
        }
    }

    /// <summary>
    ///     The method binding command <see cref="MoveGripperCommand" />.
    /// </summary>
    public RelayCommand MoveGripperCommand => new(MoveGripper, false);

    /// <summary>
    /// The gripper position and status collections are built before any mode is set. The mode
    /// setters use them through Gripper_GripperStateChanged.
    /// </summary>
    public ManualGripperViewModel()
    {
        // CurrentPosition is sized to the PLC position array. GripperClosed and GripperVisible
        // always have 10 slots.
        CurrentPosition = new ObservableCollection<double>(new double[PLC.PLC.Instance.Service.Gripper.CurrentPosition.Length]);
        GripperClosed = new ObservableCollection<bool?>(new bool?[10]);
        GripperVisible = new ObservableCollection<Visibility>(new Visibility[10]);

        // Slots from NumberOfGrippers onward are collapsed. With 3 grippers, slots 0–2 are visible
        // and slots 3–9 are collapsed.
        for (var ch = 0; ch < 10; ch++)
            GripperVisible[ch] = ch < MachineConfigService.Instance.ConfigData.Gripper.NumberOfGrippers ? Visibility.Visible : Visibility.Collapsed;

        // An open finger means gripper mode, so the 94.7 mm back distance is added to the axis
        // position, which is rounded to one decimal.
        if (PLC.PLC.Instance.Service.Gripper.GripperState.FingerOpen)
        {
            var posGripper = Math.Round(PLC.PLC.Instance.Service.Gripper.CurrentPosition[0], 1) + distGripperBack;
            // The value is converted to inches first because the TargetPosition setter expects
            // display units and converts back to mm. IsGripper is still false at this point, so
            // the clamp uses an offset of 0.
            TargetPosition = MachineConfigService.Instance.ConfigData.AppConfig.IsInch ? App.ToInch(posGripper) : posGripper;
            IsGripper = true;
        }
        else
        {
            var posFinger = Math.Round(PLC.PLC.Instance.Service.Gripper.CurrentPosition[0], 1);
            TargetPosition = MachineConfigService.Instance.ConfigData.AppConfig.IsInch ? App.ToInch(posFinger) : posFinger;
            IsGripper = false;
        }

        PLC.PLC.Instance.Service.Gripper.GripperStateChanged += Gripper_GripperStateChanged;
        PLC.PLC.Instance.Service.Clamping.ClampingStateChanged += Clamping_ClampingStateChanged;

        // Start is allowed only in IDLE_MANUAL while the clamping position is above 60. Both
        // handlers below recompute this same condition, so either event updates it.
        StartButtonEnabled = PLC.PLC.Instance.Service.Machine.MachineState == MainMachineState.IDLE_MANUAL
            && PLC.PLC.Instance.Service.Clamping.Position > 60;

        PLC.PLC.Instance.Service.Machine.MachineStateChanged += Machine_MachineStateChanged;
    }

    private void Clamping_ClampingStateChanged(object sender, ClampingStateChangedEventArgs e)
    {
        StartButtonEnabled = PLC.PLC.Instance.Service.Machine.MachineState == MainMachineState.IDLE_MANUAL
            && PLC.PLC.Instance.Service.Clamping.Position > 60;
    }

    private void Machine_MachineStateChanged(object sender, MachineStateChangedEventArgs e)
    {
        StartButtonEnabled = PLC.PLC.Instance.Service.Machine.MachineState == MainMachineState.IDLE_MANUAL
            && PLC.PLC.Instance.Service.Clamping.Position > 60;
    }


    /// <summary>
    /// Finger mode replaces the gripper offset with _fingerPos instead of adding to it, so finger
    /// mode wins when both flags are set. Cutting mode then adds the cutter distance on top.
    /// </summary>
    private void MoveGripper()
    {
        double min = 0;
        if (IsGripper) min = distGripperBack;
        if (IsFinger) min = _fingerPos;
        if (IsCutting) min += MachineConfigService.Instance.ConfigData.Cutter.Distance;

        var max = TargetPosition;
        if (MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
            max = App.ToMM(TargetPosition);

        // Only the lower bound is checked here. The setter has already limited the upper end.
        if (max - min < 15)
        {
            // The allowed range shown to the user is 15–1150 above the current offset, converted
            // to inches when needed.
            double infomin = 15 + min;
            double infomax = 1150 + min;

            string txt = App.GetLocString("txt_GripperPosInfoMM");
            if (MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
            {
                txt = App.GetLocString("txt_GripperPosInfoINCH");
                infomin = App.ToInch(infomin);
                infomax = App.ToInch(infomax);
            }

            // The dialog is queued on the UI dispatcher, and nothing is sent to the PLC.
            App.Current.Dispatcher.InvokeAsync(() => DialogService.ShowDialog(App.GetLocString("lbl_InvalidValue"), new Views.Dialogs.InvalidInputDialogView(App.GetLocString("lbl_GripperPos"), string.Format(txt, infomin, infomax)), null, DialogButtonsType.Cancel));
        }
        else
        {
            // The offset is subtracted from the target. For example, in gripper mode a target of
            // 200 mm sends 105.3 mm.
            var position = max - min;
            PLC.PLC.Instance.Service.CommandController.SendCommand(new CommandGripperMove(position, MachineConfigService.Instance.ConfigData.AxisParamGripper.DefaultSpeedForward));
        }
    }

    /// <summary>
    /// Each ExecuteCommand call is given 5000, and a false result ends the sequence before the next
    /// step.
    /// </summary>
    private void TakeFinger(bool isGripper)
    {
        var posReference = Math.Round(PLC.PLC.Instance.Service.Gripper.CurrentPosition[0], 1);

        // The opening step checks the IsGripper property, while the branch below uses the
        // parameter. The only caller passes IsGripper, so both give the same value.
        if (IsGripper && PLC.PLC.Instance.Service.Gripper.GripperState.FingerClosed)
        {
            if (!PLC.PLC.Instance.Service.CommandController.ExecuteCommand(new CommandGripperOpen(), 5000))
                return;
        }

        // Works from the rounded axis position. With a reference of 300.0 outside gripper mode,
        // the axis moves to 302.0 and the finger is placed at 295.0. In gripper mode the finger is
        // placed at 390.0.
        if (!isGripper)
        {
            if (!PLC.PLC.Instance.Service.CommandController.ExecuteCommand(new CommandGripperMove(posReference + 2, MachineConfigService.Instance.ConfigData.AxisParamGripper.DefaultSpeedForward), 5000))
                return;
            posReference -= 5;
        }
        else
        {
            posReference += 90;
        }

        // The result of the final finger command does not change anything afterwards.
        if (!PLC.PLC.Instance.Service.CommandController.ExecuteCommand(new CommandGripperFinger(posReference, MachineConfigService.Instance.ConfigData.AxisParamGripper.DefaultSpeedForward), 5000))
        {
        }
    }

    /// <summary>
    /// Always in millimetres. The TargetPosition getter converts it for display.
    /// </summary>
    private double _targetPos;
    private bool _isGripper = false;
    private bool _isFinger = false;
    private bool _isCutting = false;
    /// <summary>
    /// The offset used by MoveGripper in finger mode.
    /// </summary>
    private double _fingerPos = 5;
}
