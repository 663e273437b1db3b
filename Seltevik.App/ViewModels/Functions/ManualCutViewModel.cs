/*
 * Backs a manual cutting screen where the operator enters cut lengths in a 25-slot list. Each edit
 * to that list is normalised in Length_CollectionChanged, which rounds the leading lengths, fills
 * the leftover of TotalWidth into the next slot, enables the slot after the last length and clears
 * the rest. Machine-state and cutter-state events from the PLC service refresh the start and stop
 * button flags and the read-only flag from the cutter position, the first lengths, the machine
 * state and InvalidValues. Setters of inputs that Run or Copy depend on re-raise those command
 * properties, and UseGripper and UseTable keep each other consistent.
 */
using System;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight.Command;
using System.Collections.Specialized;
using System.Timers;
using System.Windows;
using Seltevik.App.Core;
using Seltevik.Config;
using Seltevik.PLC;
using Seltevik.PLC.CLI;
using Seltevik.PLC.Data;
using MainMachineState = Seltevik.PLC.Data.MainMachineState;

namespace Seltevik.App.ViewModels.Functions
{
    public partial class ManualCutViewModel : BaseViewModel
    {
        /// <summary>
        /// Accepts only widths from 100 to 1400, converted with App.ToInch when the machine works
        /// in inches; any other value is dropped. In inch mode the change notification is raised
        /// even for a dropped value, with the unchanged width as both old and new value, while in
        /// millimetres a dropped value raises nothing.
        /// </summary>
        public double SheetWidth
        {
            get => _sheetWidth;
            set
            {
                if (_sheetWidth == value) return;

                if (MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
                {
                    object oldValue = SheetWidth;
                    bool inRange = value >= App.ToInch(100) && value <= App.ToInch(1400);
                    if (inRange)
                        _sheetWidth = value;
                    RaisePropertyChanged(nameof(SheetWidth), oldValue, SheetWidth);
                }
                else
                {
                    object oldValue = SheetWidth;
                    if (value >= 100 && value <= 1400)
                    {
                        _sheetWidth = value;
                        RaisePropertyChanged(nameof(SheetWidth), oldValue, SheetWidth);
                    }
                }
            }
        }

        public string Unit =>
            MachineConfigService.Instance.ConfigData.AppConfig.IsInch ? "inch" : "mm";

        /// <summary>
        /// Reference width for the cut list: when positive, Length_CollectionChanged fills the
        /// remaining width into the next slot and sets InvalidValues once the entered lengths
        /// exceed it; zero turns both off. The command notifications are raised because CopyCommand
        /// and RunCommand build a new RelayCommand on each read, so bindings receive a fresh
        /// instance.
        /// </summary>
        public double TotalWidth
        {
            get => _totalWidth;
            set
            {
                if (_totalWidth == value) return;
                object oldValue = TotalWidth;
                object oldRunCommand = RunCommand;
                object oldCopyCommand = CopyCommand;
                _totalWidth = value;
                RaisePropertyChanged(nameof(CopyCommand), oldCopyCommand, CopyCommand);
                RaisePropertyChanged(nameof(RunCommand), oldRunCommand, RunCommand);
                RaisePropertyChanged(nameof(TotalWidth), oldValue, TotalWidth);
            }
        }

        public double CutterPos
        {
            get => _cutterPos;
            set
            {
                if (_cutterPos == value) return;
                object oldValue = CutterPos;
                _cutterPos = value;
                RaisePropertyChanged(nameof(CutterPos), oldValue, CutterPos);
            }
        }

        /// <summary>
        /// Replacing the whole collection also raises Segment2, which is derived from the second
        /// entry. The CollectionChanged handler is attached in the constructor to the collection
        /// assigned there, so a collection set later through this setter is not normalised by it.
        /// </summary>
        public ObservableCollection<double> Length
        {
            get => _length;
            set
            {
                if (Equals(_length, value)) return;
                object oldValue = Length;
                object oldCopyCommand = CopyCommand;
                object oldRunCommand = RunCommand;
                object oldSegment2 = Segment2;
                _length = value;
                RaisePropertyChanged(nameof(Segment2), oldSegment2, Segment2);
                RaisePropertyChanged(nameof(RunCommand), oldRunCommand, RunCommand);
                RaisePropertyChanged(nameof(CopyCommand), oldCopyCommand, CopyCommand);
                RaisePropertyChanged(nameof(Length), oldValue, Length);
            }
        }

        /// <summary>
        /// Parallel to Length slot by slot; Length_CollectionChanged sets an entry true for each
        /// leading length and for the following free slot, and false for the slots after that.
        /// </summary>
        public ObservableCollection<bool> Enabled
        {
            get => _enabled;
            set
            {
                if (Equals(_enabled, value)) return;
                object oldValue = Enabled;
                object oldCopyCommand = CopyCommand;
                _enabled = value;
                RaisePropertyChanged(nameof(CopyCommand), oldCopyCommand, CopyCommand);
                RaisePropertyChanged(nameof(Enabled), oldValue, Enabled);
            }
        }

        public bool CopyEnable
        {
            get => _copyEnable;
            set
            {
                if (_copyEnable == value) return;
                object oldValue = CopyEnable;
                _copyEnable = value;
                RaisePropertyChanged(nameof(CopyEnable), oldValue, CopyEnable);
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

        public bool StopButtonEnabled
        {
            get => _stopButtonEnabled;
            set
            {
                if (_stopButtonEnabled == value) return;
                object oldValue = StopButtonEnabled;
                _stopButtonEnabled = value;
                RaisePropertyChanged(nameof(StopButtonEnabled), oldValue, StopButtonEnabled);
            }
        }

        /// <summary>
        /// Turning the gripper off also turns UseTable off, and turning UseTable on turns the
        /// gripper on, so the table is never on without the gripper. The equality guards at the top
        /// of both setters end the mutual calls after one round: setting UseTable true with the
        /// gripper off sets UseGripper true, and that setter leaves UseTable alone.
        /// </summary>
        public bool UseGripper
        {
            get => _useGripper;
            set
            {
                if (_useGripper == value) return;
                object oldValue = UseGripper;
                object oldRunCommand = RunCommand;
                _useGripper = value;
                RaisePropertyChanged(nameof(RunCommand), oldRunCommand, RunCommand);
                RaisePropertyChanged(nameof(UseGripper), oldValue, UseGripper);
                if (_useGripper == false) UseTable = false;
            }
        }

        public bool UseTable
        {
            get => _useTable;
            set
            {
                if (_useTable == value) return;
                object oldValue = UseTable;
                object oldRunCommand = RunCommand;
                _useTable = value;
                RaisePropertyChanged(nameof(RunCommand), oldRunCommand, RunCommand);
                RaisePropertyChanged(nameof(UseTable), oldValue, UseTable);
                if (_useTable == true) UseGripper = true;
            }
        }

        /// <summary>
        /// Set true by Machine_MachineStateChanged while the machine is in IDLE_PROCESSING, and
        /// false in any other state.
        /// </summary>
        public bool IsReadOnly
        {
            get => _isReadOnly;
            set
            {
                if (_isReadOnly == value) return;
                object oldValue = IsReadOnly;
                _isReadOnly = value;
                RaisePropertyChanged(nameof(IsReadOnly), oldValue, IsReadOnly);
            }
        }

        /// <summary>
        /// Shown only when the configured software level is 3 or higher; Hidden keeps the layout
        /// space reserved.
        /// </summary>
        public Visibility IsAddBendVisible =>
            MachineConfigService.Instance.ConfigData.AppConfig.SoftwareLevel >= 3
                ? Visibility.Visible
                : Visibility.Hidden;

        /// <summary>
        /// Reset to false, together with EnableSingleBend, on every user edit of Length.
        /// </summary>
        public bool AddSingleBend
        {
            get => _addSingleBend;
            set
            {
                if (_addSingleBend == value) return;
                object oldValue = AddSingleBend;
                object oldRunCommand = RunCommand;
                _addSingleBend = value;
                RaisePropertyChanged(nameof(RunCommand), oldRunCommand, RunCommand);
                RaisePropertyChanged(nameof(AddSingleBend), oldValue, AddSingleBend);
            }
        }

        public bool EnableSingleBend
        {
            get => _enableSingleBend;
            set
            {
                if (_enableSingleBend == value) return;
                object oldValue = EnableSingleBend;
                _enableSingleBend = value;
                RaisePropertyChanged(nameof(EnableSingleBend), oldValue, EnableSingleBend);
            }
        }

        public double Segment1
        {
            get => _segment1;
            set
            {
                if (_segment1 == value) return;
                object oldValue = Segment1;
                object oldRunCommand = RunCommand;
                object oldSegment2 = Segment2;
                _segment1 = value;
                RaisePropertyChanged(nameof(Segment2), oldSegment2, Segment2);
                RaisePropertyChanged(nameof(RunCommand), oldRunCommand, RunCommand);
                RaisePropertyChanged(nameof(Segment1), oldValue, Segment1);
            }
        }

        /// <summary>
        /// Second part of the bend split: the second length minus Segment1, so Length[1] = 300 and
        /// Segment1 = 120 give 180. It returns 0 when Length is null or empty. Because it has no
        /// setter, the Segment1 and Length setters raise its change.
        /// </summary>
        public double Segment2
        {
            get => Length != null && Length.Count > 0 ? Length[1] - Segment1 : 0;
        }

        public double BendAngle
        {
            get => _bendAngle;
            set
            {
                if (_bendAngle == value) return;
                object oldValue = BendAngle;
                object oldRunCommand = RunCommand;
                _bendAngle = value;
                RaisePropertyChanged(nameof(RunCommand), oldRunCommand, RunCommand);
                RaisePropertyChanged(nameof(BendAngle), oldValue, BendAngle);
            }
        }

        /// <summary>
        /// Set by Length_CollectionChanged when the entered lengths sum to more than a positive
        /// TotalWidth; it blocks the start button and shows ErrorInvalidValues.
        /// </summary>
        public bool InvalidValues
        {
            get => _invalidValues;
            set
            {
                if (_invalidValues == value) return;
                object oldValue = InvalidValues;
                object oldError = ErrorInvalidValues;
                _invalidValues = value;
                RaisePropertyChanged(nameof(ErrorInvalidValues), oldError, ErrorInvalidValues);
                RaisePropertyChanged(nameof(InvalidValues), oldValue, InvalidValues);
            }
        }

        public Visibility ErrorInvalidValues => InvalidValues ? Visibility.Visible : Visibility.Hidden;

        /// <summary>
        /// True while Length_CollectionChanged writes into Length itself, so the CollectionChanged
        /// events raised by those writes return at once instead of re-running the normalisation.
        /// </summary>
        bool internSet = false;
        bool wasManualSet = false;
        /// <summary>
        /// Parent view model, told through UpdateFunctionState each time the cutter state changes.
        /// </summary>
        ManualModeViewModel manualModeViewModel;

        double _totalWidth;
        double _cutterPos;
        ObservableCollection<double> _length;
        ObservableCollection<bool> _enabled;
        bool _copyEnable;
        bool _startButtonEnabled;
        bool _stopButtonEnabled;
        bool _useGripper;
        bool _useTable;
        bool _isReadOnly;
        bool _addSingleBend;
        bool _enableSingleBend;
        double _segment1;
        double _bendAngle;
        bool _invalidValues;

        /// <summary>
        /// Builds 25 zero lengths with only the first slot enabled, and attaches the collection
        /// handler after the filling loop so the initial Add calls are not normalised. The cutting
        /// and machine events are subscribed and the current cutter position is read once, so the
        /// button flags hold values before the first event arrives. This initial start check leaves
        /// out the machine state and InvalidValues, which the event handlers include.
        /// </summary>
        public ManualCutViewModel(ManualModeViewModel vm)
        {
            manualModeViewModel = vm;
            if (MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
                SheetWidth = 20;
            else
                SheetWidth = 500;
            Enabled = [];
            Length = [];
            for (int i = 0; i < 25; i++)
            {
                Enabled.Add(false);
                Length.Add(0);
            }
            Enabled[0] = true;
            Length.CollectionChanged += Length_CollectionChanged;
            PLC.PLC.Instance.Service.Cutting.StateChanged += Cutting_StateChanged;
            CutterPos = PLC.PLC.Instance.Service.Cutting.State.Position;
            StartButtonEnabled = CutterPos <= 5 && (Length[0] > 1 || Length[1] > 0);
            StopButtonEnabled = PLC.PLC.Instance.Service.Machine.MachineState ==
                                MainMachineState.IDLE_PROCESSING;
            PLC.PLC.Instance.Service.Machine.MachineStateChanged += Machine_MachineStateChanged;
            IsReadOnly = false;
        }

        /// <summary>
        /// Recomputes the flags on each machine-state change. Stop and read-only follow
        /// IDLE_PROCESSING. Start requires IDLE_MANUAL, the cutter at position 5 or below, a first
        /// length above 1 or any positive second length, and InvalidValues false.
        /// </summary>
        private void Machine_MachineStateChanged(object sender, MachineStateChangedEventArgs e)
        {
            StopButtonEnabled = PLC.PLC.Instance.Service.Machine.MachineState ==
                                MainMachineState.IDLE_PROCESSING;
            IsReadOnly = PLC.PLC.Instance.Service.Machine.MachineState ==
                         MainMachineState.IDLE_PROCESSING;
            StartButtonEnabled = CutterPos <= 5 && (Length[0] > 1 || Length[1] > 0) &&
                                 PLC.PLC.Instance.Service.Machine.MachineState ==
                                 MainMachineState.IDLE_MANUAL && !InvalidValues;
        }

        /// <summary>
        /// Stores the reported cutter position, re-evaluates the start condition with it, and then
        /// lets the parent refresh its function state.
        /// </summary>
        private void Cutting_StateChanged(object sender, ModuleStateChangedEventArgs<CuttingStateData> e)
        {
            CutterPos = e.State.Position;
            StartButtonEnabled = CutterPos <= 5 && (Length[0] > 1 || Length[1] > 0) &&
                                 PLC.PLC.Instance.Service.Machine.MachineState ==
                                 MainMachineState.IDLE_MANUAL && !InvalidValues;
            manualModeViewModel.UpdateFunctionState();
        }

        /// <summary>
        /// Normalises the cut list after an edit. For example, in millimetres with TotalWidth 1000,
        /// entering 200 at index 1 of [300, 0, 0, ...] gives i = 2 and sum 500. Index 1 differs
        /// from 2, so slot 2 receives 500 and is enabled, and slots 3 to 24 are zeroed and
        /// disabled.
        /// </summary>
        private void Length_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (internSet) return;

            // Rounding digits: one decimal for millimetres, three for inches.
            int round = 1;

            if (MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
            {
                round = 3;
            }

            bool disabled = false;

            // A list edit drops any single-bend setup, so both flags are cleared before the list
            // is processed.
            AddSingleBend = false;
            EnableSingleBend = false;
            internSet = true;
            double sum = 0;
            int i = 0;
            // Walks the leading positive lengths, at most nine, rounding, summing and enabling
            // each one. The first zero or negative entry stops the walk, so values after a gap are
            // left to the clearing step below.
            while (i < 9 && Length[i] > 0)
            {
                Length[i] = Math.Round(Length[i], round);
                sum += Length[i];
                Enabled[i] = true;
                i++;
            }

            // The remainder is filled in only when a positive total leaves more than 0.1 unused,
            // the edited index is not the free slot itself, and the free slot is among the first
            // nine. The index test means that clearing slot 2 in the example above leaves it empty
            // rather than refilling it at once. The filled remainder is not added to sum.
            if (TotalWidth > 0 && TotalWidth - sum > 0.1 && e.NewStartingIndex != i && i < 9)
            {
                Length[i] = Math.Round(TotalWidth - sum, round);
            }

            // With a free slot found, it is enabled and every slot after it is zeroed and
            // disabled. When all nine leading slots hold lengths, nothing is cleared.
            if (i < 9)
            {
                Enabled[i] = true;
                i++;
                for (int j = i; j < Length.Count; j++)
                {
                    Length[j] = 0;
                    if (Enabled[j]) disabled = true;
                    Enabled[j] = false;
                }
            }

            // Enabled is raised as a whole only when a slot that was enabled has been switched
            // off.
            if (disabled)
            {
                RaisePropertyChanged(nameof(Enabled));
            }

            // Compares only the sum of the entered lengths, so the filled remainder cannot push it
            // over TotalWidth.
            if (TotalWidth > 0 && sum > TotalWidth)
                InvalidValues = true;
            else
                InvalidValues = false;
            internSet = false;

            // Here the start condition counts only a first length above 1, unlike the two event
            // handlers, which also accept a positive second length.
            StartButtonEnabled = ((CutterPos <= 5) && (Length[0] > 1) &&
                                  PLC.PLC.Instance.Service.Machine.MachineState ==
                                  MainMachineState.IDLE_MANUAL && !InvalidValues);
        }

        protected override void RaisePropertyChanged(string propertyName, object oldValue, object newValue)
        {
            base.RaisePropertyChanged(propertyName, oldValue, newValue);
        }

        double _sheetWidth;

        /// <summary>
        /// Each read creates a new RelayCommand; the setters above raise these properties so
        /// bindings pick up a new instance after their inputs change.
        /// </summary>
        public RelayCommand CopyCommand => new RelayCommand(Copy);

        public RelayCommand RunCommand => new RelayCommand(Run);

        public RelayCommand StopCommand => new RelayCommand(Stop);

        /// <summary>
        /// Asks the machine service to stop the running process; StopButtonEnabled offers this only
        /// in IDLE_PROCESSING.
        /// </summary>
        private void Stop()
        {
            PLC.PLC.Instance.Service.Machine.StopProcess();
        }
    }
}
