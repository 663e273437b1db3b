/*
 * Binds the gripper section of the shared machine configuration to the settings view and sends it
 * to the PLC. Every property reads and writes MachineConfigService.Instance.ConfigData.Gripper
 * directly, and this class holds no copy, so other code using the same config object sees each
 * edit at once. All setters follow one pattern: skip equal values, write the config field, then
 * raise a notification carrying the old and new values. DownloadCommand asks the PLC gripper
 * service to download the config.
 */
using System.Windows;
using Seltevik.App.Core;
using Seltevik.Config;
using Seltevik.PLC;
using GalaSoft.MvvmLight.Command;
using Notification.Wpf.Constants;
using Serilog;
using DialogResult = System.Windows.Forms.DialogResult;

namespace Seltevik.App.ViewModels.Settings
{
    /// <summary>
    /// The class has no fields. Its state lives in the config singleton, so two instances of this
    /// view model show and edit the same values.
    /// </summary>
    public class GripperSettingsViewModel : BaseViewModel
    {
        /// <summary>
        /// No range check is made, so zero or negative counts are stored as given. The count is not
        /// tied to which of the ten Position or Enable properties are used.
        /// </summary>
        public int NumberOfGrippers
        {
            get => MachineConfigService.Instance.ConfigData.Gripper.NumberOfGrippers;
            set
            {
                // The equality check goes through the getter, so it compares against what the
                // config holds now. If other code already set the config to this value, no
                // notification is raised.
                if (NumberOfGrippers == value) return;
                // The old value is read before the write and the new one is read back through the
                // getter after it, so the notification reports what the config actually holds.
                var onChanging = NumberOfGrippers;
                MachineConfigService.Instance.ConfigData.Gripper.NumberOfGrippers = value;
                var onChanged = NumberOfGrippers;
                RaisePropertyChanged(nameof(NumberOfGrippers), onChanging, onChanged);
            }
        }

        /// <summary>
        /// This is the first of ten gripper positions, each mapped one-to-one to a config field of
        /// the same name, with no bounds or unit conversion.
        /// </summary>
        public double PositionGripper1
        {
            get => MachineConfigService.Instance.ConfigData.Gripper.PositionGripper1;
            set
            {
                // This uses exact double equality. Setting 0.30000000000000004 over 0.3 counts as
                // a change, and NaN never equals itself, so assigning NaN always writes and
                // notifies.
                if (PositionGripper1 == value) return;
                var onChanging = PositionGripper1;
                MachineConfigService.Instance.ConfigData.Gripper.PositionGripper1 = value;
                var onChanged = PositionGripper1;
                RaisePropertyChanged(nameof(PositionGripper1), onChanging, onChanged);
            }
        }

        public double PositionGripper2
        {
            get => MachineConfigService.Instance.ConfigData.Gripper.PositionGripper2;
            set
            {
                if (PositionGripper2 == value) return;
                var onChanging = PositionGripper2;
                MachineConfigService.Instance.ConfigData.Gripper.PositionGripper2 = value;
                var onChanged = PositionGripper2;
                RaisePropertyChanged(nameof(PositionGripper2), onChanging, onChanged);
            }
        }

        public double PositionGripper3
        {
            get => MachineConfigService.Instance.ConfigData.Gripper.PositionGripper3;
            set
            {
                if (PositionGripper3 == value) return;
                var onChanging = PositionGripper3;
                MachineConfigService.Instance.ConfigData.Gripper.PositionGripper3 = value;
                var onChanged = PositionGripper3;
                RaisePropertyChanged(nameof(PositionGripper3), onChanging, onChanged);
            }
        }

        public double PositionGripper4
        {
            get => MachineConfigService.Instance.ConfigData.Gripper.PositionGripper4;
            set
            {
                if (PositionGripper4 == value) return;
                var onChanging = PositionGripper4;
                MachineConfigService.Instance.ConfigData.Gripper.PositionGripper4 = value;
                var onChanged = PositionGripper4;
                RaisePropertyChanged(nameof(PositionGripper4), onChanging, onChanged);
            }
        }

        public double PositionGripper5
        {
            get => MachineConfigService.Instance.ConfigData.Gripper.PositionGripper5;
            set
            {
                if (PositionGripper5 == value) return;
                var onChanging = PositionGripper5;
                MachineConfigService.Instance.ConfigData.Gripper.PositionGripper5 = value;
                var onChanged = PositionGripper5;
                RaisePropertyChanged(nameof(PositionGripper5), onChanging, onChanged);
            }
        }

        public double PositionGripper6
        {
            get => MachineConfigService.Instance.ConfigData.Gripper.PositionGripper6;
            set
            {
                if (PositionGripper6 == value) return;
                var onChanging = PositionGripper6;
                MachineConfigService.Instance.ConfigData.Gripper.PositionGripper6 = value;
                var onChanged = PositionGripper6;
                RaisePropertyChanged(nameof(PositionGripper6), onChanging, onChanged);
            }
        }

        public double PositionGripper7
        {
            get => MachineConfigService.Instance.ConfigData.Gripper.PositionGripper7;
            set
            {
                if (PositionGripper7 == value) return;
                var onChanging = PositionGripper7;
                MachineConfigService.Instance.ConfigData.Gripper.PositionGripper7 = value;
                var onChanged = PositionGripper7;
                RaisePropertyChanged(nameof(PositionGripper7), onChanging, onChanged);
            }
        }

        public double PositionGripper8
        {
            get => MachineConfigService.Instance.ConfigData.Gripper.PositionGripper8;
            set
            {
                if (PositionGripper8 == value) return;
                var onChanging = PositionGripper8;
                MachineConfigService.Instance.ConfigData.Gripper.PositionGripper8 = value;
                var onChanged = PositionGripper8;
                RaisePropertyChanged(nameof(PositionGripper8), onChanging, onChanged);
            }
        }

        public double PositionGripper9
        {
            get => MachineConfigService.Instance.ConfigData.Gripper.PositionGripper9;
            set
            {
                if (PositionGripper9 == value) return;
                var onChanging = PositionGripper9;
                MachineConfigService.Instance.ConfigData.Gripper.PositionGripper9 = value;
                var onChanged = PositionGripper9;
                RaisePropertyChanged(nameof(PositionGripper9), onChanging, onChanged);
            }
        }

        /// <summary>
        /// This is the last of the ten positions. They are separate properties rather than an
        /// array, so an eleventh gripper would need both a new config field and a new property
        /// here.
        /// </summary>
        public double PositionGripper10
        {
            get => MachineConfigService.Instance.ConfigData.Gripper.PositionGripper10;
            set
            {
                if (PositionGripper10 == value) return;
                var onChanging = PositionGripper10;
                MachineConfigService.Instance.ConfigData.Gripper.PositionGripper10 = value;
                var onChanged = PositionGripper10;
                RaisePropertyChanged(nameof(PositionGripper10), onChanging, onChanged);
            }
        }

        /// <summary>
        /// The ten enable flags are kept apart from the positions, so clearing a flag leaves that
        /// gripper's stored position unchanged.
        /// </summary>
        public bool EnableGripper1
        {
            get => MachineConfigService.Instance.ConfigData.Gripper.EnableGripper1;
            set
            {
                if (EnableGripper1 == value) return;
                var onChanging = EnableGripper1;
                MachineConfigService.Instance.ConfigData.Gripper.EnableGripper1 = value;
                var onChanged = EnableGripper1;
                RaisePropertyChanged(nameof(EnableGripper1), onChanging, onChanged);
            }
        }

        public bool EnableGripper2
        {
            get => MachineConfigService.Instance.ConfigData.Gripper.EnableGripper2;
            set
            {
                if (EnableGripper2 == value) return;
                var onChanging = EnableGripper2;
                MachineConfigService.Instance.ConfigData.Gripper.EnableGripper2 = value;
                var onChanged = EnableGripper2;
                RaisePropertyChanged(nameof(EnableGripper2), onChanging, onChanged);
            }
        }

        public bool EnableGripper3
        {
            get => MachineConfigService.Instance.ConfigData.Gripper.EnableGripper3;
            set
            {
                if (EnableGripper3 == value) return;
                var onChanging = EnableGripper3;
                MachineConfigService.Instance.ConfigData.Gripper.EnableGripper3 = value;
                var onChanged = EnableGripper3;
                RaisePropertyChanged(nameof(EnableGripper3), onChanging, onChanged);
            }
        }

        public bool EnableGripper4
        {
            get => MachineConfigService.Instance.ConfigData.Gripper.EnableGripper4;
            set
            {
                if (EnableGripper4 == value) return;
                var onChanging = EnableGripper4;
                MachineConfigService.Instance.ConfigData.Gripper.EnableGripper4 = value;
                var onChanged = EnableGripper4;
                RaisePropertyChanged(nameof(EnableGripper4), onChanging, onChanged);
            }
        }

        public bool EnableGripper5
        {
            get => MachineConfigService.Instance.ConfigData.Gripper.EnableGripper5;
            set
            {
                if (EnableGripper5 == value) return;
                var onChanging = EnableGripper5;
                MachineConfigService.Instance.ConfigData.Gripper.EnableGripper5 = value;
                var onChanged = EnableGripper5;
                RaisePropertyChanged(nameof(EnableGripper5), onChanging, onChanged);
            }
        }

        public bool EnableGripper6
        {
            get => MachineConfigService.Instance.ConfigData.Gripper.EnableGripper6;
            set
            {
                if (EnableGripper6 == value) return;
                var onChanging = EnableGripper6;
                MachineConfigService.Instance.ConfigData.Gripper.EnableGripper6 = value;
                var onChanged = EnableGripper6;
                RaisePropertyChanged(nameof(EnableGripper6), onChanging, onChanged);
            }
        }

        public bool EnableGripper7
        {
            get => MachineConfigService.Instance.ConfigData.Gripper.EnableGripper7;
            set
            {
                if (EnableGripper7 == value) return;
                var onChanging = EnableGripper7;
                MachineConfigService.Instance.ConfigData.Gripper.EnableGripper7 = value;
                var onChanged = EnableGripper7;
                RaisePropertyChanged(nameof(EnableGripper7), onChanging, onChanged);
            }
        }

        public bool EnableGripper8
        {
            get => MachineConfigService.Instance.ConfigData.Gripper.EnableGripper8;
            set
            {
                if (EnableGripper8 == value) return;
                var onChanging = EnableGripper8;
                MachineConfigService.Instance.ConfigData.Gripper.EnableGripper8 = value;
                var onChanged = EnableGripper8;
                RaisePropertyChanged(nameof(EnableGripper8), onChanging, onChanged);
            }
        }

        public bool EnableGripper9
        {
            get => MachineConfigService.Instance.ConfigData.Gripper.EnableGripper9;
            set
            {
                if (EnableGripper9 == value) return;
                var onChanging = EnableGripper9;
                MachineConfigService.Instance.ConfigData.Gripper.EnableGripper9 = value;
                var onChanged = EnableGripper9;
                RaisePropertyChanged(nameof(EnableGripper9), onChanging, onChanged);
            }
        }

        /// <summary>
        /// Like the other enable flags, this one is stored without looking at NumberOfGrippers, so
        /// a flag above the configured count can still be set.
        /// </summary>
        public bool EnableGripper10
        {
            get => MachineConfigService.Instance.ConfigData.Gripper.EnableGripper10;
            set
            {
                if (EnableGripper10 == value) return;
                var onChanging = EnableGripper10;
                MachineConfigService.Instance.ConfigData.Gripper.EnableGripper10 = value;
                var onChanged = EnableGripper10;
                RaisePropertyChanged(nameof(EnableGripper10), onChanging, onChanged);
            }
        }

        /// <summary>
        /// SegmentedGripperSelected is derived from this flag and has no setter of its own, so this
        /// setter is the only place its change is announced.
        /// </summary>
        public bool IsSegmentedGripper
        {
            get => MachineConfigService.Instance.ConfigData.Gripper.IsSegmentedGripper;
            set
            {
                if (IsSegmentedGripper == value) return;
                var onChanging = IsSegmentedGripper;
                // The derived value is captured before the write and read again after it. Going
                // from false to true, for example, reports Hidden changing to Visible.
                var onSelectedChanging = SegmentedGripperSelected;
                MachineConfigService.Instance.ConfigData.Gripper.IsSegmentedGripper = value;
                var onSelectedChanged = SegmentedGripperSelected;
                // The derived property is announced before IsSegmentedGripper itself. A listener
                // on either one already sees the new config value.
                RaisePropertyChanged(nameof(SegmentedGripperSelected), onSelectedChanging, onSelectedChanged);
                var onChanged = IsSegmentedGripper;
                RaisePropertyChanged(nameof(IsSegmentedGripper), onChanging, onChanged);
            }
        }
        
        /// <summary>
        /// This count is stored as given. It is not checked against NumberOfGrippers and does not
        /// depend on IsSegmentedGripper being set.
        /// </summary>
        public int NumberOfGrippersSeg1
        {
            get => MachineConfigService.Instance.ConfigData.Gripper.NumberOfGrippersSeg1;
            set
            {
                if (NumberOfGrippersSeg1 == value) return;
                var onChanging = NumberOfGrippersSeg1;
                MachineConfigService.Instance.ConfigData.Gripper.NumberOfGrippersSeg1 = value;
                var onChanged = NumberOfGrippersSeg1;
                RaisePropertyChanged(nameof(NumberOfGrippersSeg1), onChanging, onChanged);
            }
        }
        /// <summary>
        /// The value is an int stored as typed, with no range or unit handling in this class.
        /// </summary>
        public int GripperOpenPressure
        {
            get => MachineConfigService.Instance.ConfigData.Gripper.GripperOpenPressure;
            set
            {
                if (GripperOpenPressure == value) return;
                var onChanging = GripperOpenPressure;
                MachineConfigService.Instance.ConfigData.Gripper.GripperOpenPressure = value;
                var onChanged = GripperOpenPressure;
                RaisePropertyChanged(nameof(GripperOpenPressure), onChanging, onChanged);
            }
        }
        /// <summary>
        /// These are ten switch flags, separate from the EnableGripper flags. Setting one changes
        /// only its own config field.
        /// </summary>
        public bool EnableSwitch1
        {
            get => MachineConfigService.Instance.ConfigData.Gripper.EnableSwitch1;
            set
            {
                if (EnableSwitch1 == value) return;
                var onChanging = EnableSwitch1;
                MachineConfigService.Instance.ConfigData.Gripper.EnableSwitch1 = value;
                var onChanged = EnableSwitch1;
                RaisePropertyChanged(nameof(EnableSwitch1), onChanging, onChanged);
            }
        }
        public bool EnableSwitch2
        {
            get => MachineConfigService.Instance.ConfigData.Gripper.EnableSwitch2;
            set
            {
                if (EnableSwitch2 == value) return;
                var onChanging = EnableSwitch2;
                MachineConfigService.Instance.ConfigData.Gripper.EnableSwitch2 = value;
                var onChanged = EnableSwitch2;
                RaisePropertyChanged(nameof(EnableSwitch2), onChanging, onChanged);
            }
        }
        public bool EnableSwitch3
        {
            get => MachineConfigService.Instance.ConfigData.Gripper.EnableSwitch3;
            set
            {
                if (EnableSwitch3 == value) return;
                var onChanging = EnableSwitch3;
                MachineConfigService.Instance.ConfigData.Gripper.EnableSwitch3 = value;
                var onChanged = EnableSwitch3;
                RaisePropertyChanged(nameof(EnableSwitch3), onChanging, onChanged);
            }
        }
        public bool EnableSwitch4
        {
            get => MachineConfigService.Instance.ConfigData.Gripper.EnableSwitch4;
            set
            {
                if (EnableSwitch4 == value) return;
                var onChanging = EnableSwitch4;
                MachineConfigService.Instance.ConfigData.Gripper.EnableSwitch4 = value;
                var onChanged = EnableSwitch4;
                RaisePropertyChanged(nameof(EnableSwitch4), onChanging, onChanged);
            }
        }
        public bool EnableSwitch5
        {
            get => MachineConfigService.Instance.ConfigData.Gripper.EnableSwitch5;
            set
            {
                if (EnableSwitch5 == value) return;
                var onChanging = EnableSwitch5;
                MachineConfigService.Instance.ConfigData.Gripper.EnableSwitch5 = value;
                var onChanged = EnableSwitch5;
                RaisePropertyChanged(nameof(EnableSwitch5), onChanging, onChanged);
            }
        }
        public bool EnableSwitch6
        {
            get => MachineConfigService.Instance.ConfigData.Gripper.EnableSwitch6;
            set
            {
                if (EnableSwitch6 == value) return;
                var onChanging = EnableSwitch6;
                MachineConfigService.Instance.ConfigData.Gripper.EnableSwitch6 = value;
                var onChanged = EnableSwitch6;
                RaisePropertyChanged(nameof(EnableSwitch6), onChanging, onChanged);
            }
        }
        public bool EnableSwitch7
        {
            get => MachineConfigService.Instance.ConfigData.Gripper.EnableSwitch7;
            set
            {
                if (EnableSwitch7 == value) return;
                var onChanging = EnableSwitch7;
                MachineConfigService.Instance.ConfigData.Gripper.EnableSwitch7 = value;
                var onChanged = EnableSwitch7;
                RaisePropertyChanged(nameof(EnableSwitch7), onChanging, onChanged);
            }
        }
        public bool EnableSwitch8
        {
            get => MachineConfigService.Instance.ConfigData.Gripper.EnableSwitch8;
            set
            {
                if (EnableSwitch8 == value) return;
                var onChanging = EnableSwitch8;
                MachineConfigService.Instance.ConfigData.Gripper.EnableSwitch8 = value;
                var onChanged = EnableSwitch8;
                RaisePropertyChanged(nameof(EnableSwitch8), onChanging, onChanged);
            }
        }
        public bool EnableSwitch9
        {
            get => MachineConfigService.Instance.ConfigData.Gripper.EnableSwitch9;
            set
            {
                if (EnableSwitch9 == value) return;
                var onChanging = EnableSwitch9;
                MachineConfigService.Instance.ConfigData.Gripper.EnableSwitch9 = value;
                var onChanged = EnableSwitch9;
                RaisePropertyChanged(nameof(EnableSwitch9), onChanging, onChanged);
            }
        }
        /// <summary>
        /// This is the last of the ten switch flags, which are individual properties in the same
        /// way as the positions.
        /// </summary>
        public bool EnableSwitch10
        {
            get => MachineConfigService.Instance.ConfigData.Gripper.EnableSwitch10;
            set
            {
                if (EnableSwitch10 == value) return;
                var onChanging = EnableSwitch10;
                MachineConfigService.Instance.ConfigData.Gripper.EnableSwitch10 = value;
                var onChanged = EnableSwitch10;
                RaisePropertyChanged(nameof(EnableSwitch10), onChanging, onChanged);
            }
        }
        /// <summary>
        /// This is a plain pass-through flag. Its effect depends on what the PLC does with it after
        /// DownloadCommand.
        /// </summary>
        public bool ForceTipBack
        {
            get => MachineConfigService.Instance.ConfigData.Gripper.ForceTipBack;
            set
            {
                if (ForceTipBack == value) return;
                var onChanging = ForceTipBack;
                MachineConfigService.Instance.ConfigData.Gripper.ForceTipBack = value;
                var onChanged = ForceTipBack;
                RaisePropertyChanged(nameof(ForceTipBack), onChanging, onChanged);
            }
        }
        /// <summary>
        /// This is also a pass-through flag with no link to GripperOpenPressure in this class.
        /// </summary>
        public bool LimitGripperStrength
        {
            get => MachineConfigService.Instance.ConfigData.Gripper.LimitGripperStrength;
            set
            {
                if (LimitGripperStrength == value) return;
                var onChanging = LimitGripperStrength;
                MachineConfigService.Instance.ConfigData.Gripper.LimitGripperStrength = value;
                var onChanged = LimitGripperStrength;
                RaisePropertyChanged(nameof(LimitGripperStrength), onChanging, onChanged);
            }
        }
        public Visibility SegmentedGripperSelected
        {
            // Hidden keeps the element's layout space in WPF, so the surrounding layout does not
            // shift when the segmented settings appear or disappear.
            get => IsSegmentedGripper ? Visibility.Visible :Visibility.Hidden;
        }

        /// <summary>
        /// A new RelayCommand is built on each read, with no CanExecute, so the command is always
        /// enabled.
        /// </summary>
        public RelayCommand DownloadCommand => new RelayCommand(Download);
        private void Download()
        {
            // This sends the config as it stands after the setters above wrote into it. The class
            // has no separate apply step, so unsent edits are already in the shared config.
            Seltevik.PLC.PLC.Instance.Service.Gripper.DownloadConfig();
        }
    }
}
