/*
 * View model for a manual emboss step: it holds distance, depth, angle, step and overbend inputs,
 * keeps step count and step width consistent with each other and with `_arcLen`, and sends a
 * gripper emboss command to the PLC. Distance and depth are stored in millimetres and converted to
 * inches only at the property boundary when the machine config says so. Changing the material or
 * the fine, middle or coarse mode reloads defaults from the material's bend info, then corrects
 * steps and calls `UpdateArc`.
 */
using System;
using Seltevik.App.Core;
using Seltevik.Config;
using Seltevik.Core.Material;
using Seltevik.PLC.CLI;
using GalaSoft.MvvmLight.Command;

namespace Seltevik.App.ViewModels.Functions
{
    public partial class ManualEmbossViewModel : BaseViewModel
    {
        /// <summary>
        /// Setting this runs `SetDefaultValues`, so a new material replaces the overbend and step
        /// width with its own positive values for the active mode.
        /// </summary>
        private Material _currentMaterial;
        private double _distance;
        private double _depth;
        /// <summary>
        /// Numeric arc length in millimetres that step count and step width divide. It is kept
        /// apart from the display string `_arcLenText`.
        /// </summary>
        private double _arcLen;
        private string _arcLenText;
        private double _totalAngle;
        private bool _isFine;
        private bool _isMiddle;
        private bool _isCoarse;
        private bool _isUpper;
        private bool _isLower;
        private int _steps;
        private double _stepWidth;
        private double _overbend;
        private bool _startButtonEnabled;

        public Material CurrentMaterial
        {
            get => _currentMaterial;
            set
            {
                if (Equals(_currentMaterial, value)) return;
                object oldValue = CurrentMaterial;
                _currentMaterial = value;
                RaisePropertyChanged(nameof(CurrentMaterial), oldValue, CurrentMaterial);
                SetDefaultValues();
            }
        }

        /// <summary>
        /// Backed by `_distance` in millimetres. The getter converts to inches when `IsInch` is
        /// set, and the setter converts back, so callers always see the configured unit.
        /// </summary>
        public double Distance
        {
            get
            {
                if (MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
                    return App.ToInch(_distance);
                else
                    return _distance;
            }
            set
            {
                if (_distance == value) return;
                // The old value is read through the getter so the change notification carries it
                // in the displayed unit, not the stored one.
                object oldValue = Distance;

                if (MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
                {
                    _distance = App.ToMM(value);
                    RaisePropertyChanged(nameof(Distance), oldValue, Distance);
                }
                else
                {
                    _distance = value;
                    RaisePropertyChanged(nameof(Distance), oldValue, Distance);
                }

                // Called after the notification, so listeners already see the new distance.
                UpdateArc();
            }
        }

        /// <summary>
        /// Same unit handling as `Distance`: stored in millimetres, shown in inches when `IsInch`
        /// is set.
        /// </summary>
        public double Depth
        {
            get
            {
                if (MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
                    return App.ToInch(_depth);
                else
                    return _depth;
            }
            set
            {
                if (_depth == value) return;
                object oldValue = Depth;

                if (MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
                {
                    _depth = App.ToMM(value);
                    RaisePropertyChanged(nameof(Depth), oldValue, Depth);
                }
                else
                {
                    _depth = value;
                    RaisePropertyChanged(nameof(Depth), oldValue, Depth);
                }

                UpdateArc();
            }
        }

        public string ArcLen
        {
            get => _arcLenText;
            set
            {
                if (string.Equals(_arcLenText, value, StringComparison.Ordinal)) return;
                object oldValue = ArcLen;
                _arcLenText = value;
                RaisePropertyChanged(nameof(ArcLen), oldValue, ArcLen);
            }
        }

        public double TotalAngle
        {
            get => _totalAngle;
            set
            {
                if (_totalAngle == value) return;
                object oldValue = TotalAngle;
                // `StartEmbossCommand` builds a new `RelayCommand` on each read, so the old and
                // new command objects differ. Raising its change lets bound buttons pick up the
                // fresh instance.
                object oldCommand = StartEmbossCommand;
                _totalAngle = value;
                RaisePropertyChanged(nameof(StartEmbossCommand), oldCommand, StartEmbossCommand);
                RaisePropertyChanged(nameof(TotalAngle), oldValue, TotalAngle);
            }
        }

        public bool IsFine
        {
            get => _isFine;
            set
            {
                if (_isFine == value) return;
                object oldValue = IsFine;
                _isFine = value;
                RaisePropertyChanged(nameof(IsFine), oldValue, IsFine);
                // Order matters here. Defaults are loaded first and may set `StepWidth`, then
                // steps are corrected, then `UpdateArc` runs. The other two mode setters use the
                // same order.
                SetDefaultValues();
                UpdateAngleCorrection();
                UpdateArc();
            }
        }

        public bool IsMiddle
        {
            get => _isMiddle;
            set
            {
                if (_isMiddle == value) return;
                object oldValue = IsMiddle;
                _isMiddle = value;
                RaisePropertyChanged(nameof(IsMiddle), oldValue, IsMiddle);
                SetDefaultValues();
                UpdateAngleCorrection();
                UpdateArc();
            }
        }

        public bool IsCoarse
        {
            get => _isCoarse;
            set
            {
                if (_isCoarse == value) return;
                object oldValue = IsCoarse;
                _isCoarse = value;
                RaisePropertyChanged(nameof(IsCoarse), oldValue, IsCoarse);
                SetDefaultValues();
                UpdateAngleCorrection();
                UpdateArc();
            }
        }

        public bool IsUpper
        {
            get => _isUpper;
            set
            {
                if (_isUpper == value) return;
                object oldValue = IsUpper;
                object oldCommand = StartEmbossCommand;
                _isUpper = value;
                RaisePropertyChanged(nameof(StartEmbossCommand), oldCommand, StartEmbossCommand);
                RaisePropertyChanged(nameof(IsUpper), oldValue, IsUpper);
            }
        }

        /// <summary>
        /// Only a flag for the view. `StartEmboss` picks its direction from `IsUpper` alone.
        /// </summary>
        public bool IsLower
        {
            get => _isLower;
            set
            {
                if (_isLower == value) return;
                object oldValue = IsLower;
                _isLower = value;
                RaisePropertyChanged(nameof(IsLower), oldValue, IsLower);
            }
        }

        public int Steps
        {
            get => _steps;
            set
            {
                if (_steps == value) return;
                object oldValue = Steps;
                object oldCommand = StartEmbossCommand;
                _steps = value;
                RaisePropertyChanged(nameof(StartEmbossCommand), oldCommand, StartEmbossCommand);
                RaisePropertyChanged(nameof(Steps), oldValue, Steps);
                // `Steps` and `StepWidth` set each other. The equality guards end the loop once a
                // value repeats. Example with `_arcLen` 50: `Steps` 4 gives width `Round(12.5, 1)`
                // = 12.5, then steps `Round(50 / 12.5)` = 4, which is unchanged, so it stops.
                StepWidth = Math.Round(_arcLen / Steps, 1);
            }
        }

        public double StepWidth
        {
            get => _stepWidth;
            set
            {
                if (_stepWidth == value) return;
                object oldValue = StepWidth;
                _stepWidth = value;
                RaisePropertyChanged(nameof(StepWidth), oldValue, StepWidth);
                // Example with `_arcLen` 100 and width 7: steps `Round(14.29)` = 14, then width
                // `Round(7.14, 1)` = 7.1, then steps `Round(14.08)` = 14, which is unchanged. The
                // width settles at 7.1.
                Steps = (int)Math.Round(_arcLen / StepWidth);
            }
        }

        public double Overbend
        {
            get => _overbend;
            set
            {
                if (_overbend == value) return;
                object oldValue = Overbend;
                object oldCommand = StartEmbossCommand;
                _overbend = value;
                RaisePropertyChanged(nameof(StartEmbossCommand), oldCommand, StartEmbossCommand);
                RaisePropertyChanged(nameof(Overbend), oldValue, Overbend);
            }
        }

        public bool StartButtonEnabled
        {
            get => _startButtonEnabled;
            set
            {
                if (_startButtonEnabled == value) return;
                object oldValue = StartButtonEnabled;
                _startButtonEnabled = value;
                RaisePropertyChanged(nameof(StartButtonEnabled), oldValue, StartButtonEnabled);
            }
        }

        /// <summary>
        /// Unit label for the view. It is read from config on each access.
        /// </summary>
        public string Unit => MachineConfigService.Instance.ConfigData.AppConfig.IsInch ? "inch" : "mm";

        public ManualEmbossViewModel()
        {
            // Fields are set directly so the setters' `UpdateArc` calls are skipped during
            // construction.
            _distance = 100;
            _depth = 60;
            IsLower = true;
            // The mode setter runs `SetDefaultValues` and `UpdateAngleCorrection` here as well. No
            // material is set yet and `StepWidth` is still 0, so neither call changes anything.
            IsMiddle = true;
            UpdateArc();
            UpdateAngleCorrection();
            SetDefaultValues();
        }

        /// <summary>
        /// Re-derives `Steps` from `_arcLen` and the current `StepWidth`, then rounds `StepWidth`
        /// to one decimal so the two agree.
        /// </summary>
        private void UpdateAngleCorrection()
        {
            // A zero width would make the step count undefined, so nothing is corrected until a
            // width exists.
            if (StepWidth == 0) return;
            Steps = (int)Math.Round(_arcLen / StepWidth);
            StepWidth = Math.Round(_arcLen / Steps, 1);
        }

        /// <summary>
        /// Copies the overbend and step width for the active mode from the current material.
        /// Without a material it does nothing.
        /// </summary>
        private void SetDefaultValues()
        {
            if (CurrentMaterial != null)
            {
                RadiusBendInfo value = null;

                // The checks are not exclusive and each later one overwrites `value`, so fine
                // takes precedence over middle and middle over coarse.
                if (IsCoarse)
                {
                    value = CurrentMaterial.MaterialBendInfo.RadiusCoarse;
                }

                if (IsMiddle)
                {
                    value = CurrentMaterial.MaterialBendInfo.RadiusMiddle;
                }

                if (IsFine)
                {
                    value = CurrentMaterial.MaterialBendInfo.RadiusFine;
                }

                // Only positive values are applied. A zero or missing entry leaves the current
                // overbend or step width as it is.
                if (value?.OverBend > 0)
                    Overbend = value.OverBend;

                if (value?.StepWidth > 0)
                    StepWidth = value.StepWidth;
            }
        }

        public RelayCommand StartEmbossCommand => new RelayCommand(StartEmboss);

        /// <summary>
        /// Builds a `CommandGripperEmboss` from the current inputs and sends it through the PLC
        /// command controller.
        /// </summary>
        private void StartEmboss()
        {
            int direction = 0;
            // `IsUpper` selects direction 1. Every other case, including lower, sends 0.
            if (IsUpper) direction = 1;

            // Takes `_arcLen` in millimetres, not the displayed value, together with the
            // configured default forward speed of the gripper axis.
            CommandGripperEmboss cmd = new CommandGripperEmboss(direction, _arcLen, TotalAngle, Overbend, 0, Steps, MachineConfigService.Instance.ConfigData.AxisParamGripper.DefaultSpeedForward, 0);

            PLC.PLC.Instance.Service.CommandController.SendCommand(cmd);
        }

        /// <summary>
        /// Refresh hook for callers. It runs `UpdateArc` before `UpdateAngleCorrection`, the same
        /// order used by the constructor.
        /// </summary>
        public void UpdateView()
        {
            UpdateArc();
            UpdateAngleCorrection();
        }
    }
}
