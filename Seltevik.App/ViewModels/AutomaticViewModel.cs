/*
 * Backs the automatic-mode screen. It tracks the selected command step of a bend profile and
 * derives from it which manual gripper and backgauge moves are allowed. It sends gripper, tuning
 * and start commands to the PLC service. It listens for process messages and simulation-service
 * events to keep the 2D simulation viewport and the per-step IsExecuted/IsExecuting flags in line
 * with the running program. Profile, ExecuteProfileService.Default and
 * GlobalMachineControlViewModel.Instance.StartStep are shared between the progress mapping and the
 * start logic. The constructor must create the CommandFactory before any gripper move reads
 * DistGripperBack.
 */
using Seltevik.App.Core;
using Seltevik.App.Messages;
using Seltevik.App.Services;
using Seltevik.App.ViewModels.Controls;
using Seltevik.App.ViewModels.Dialogs;
using Seltevik.App.VirtualKeyboard;
using Seltevik.App.Views.Dialogs;
using Seltevik.Localization;
using Seltevik.PLC;
using Seltevik.PLC.CLI;
using Seltevik.PLC.Data;
using Seltevik.Simulation;
using Seltevik.Simulation.Controller;
using devDept.Eyeshot.Control;
using devDept.Eyeshot.Entities;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Notification.Wpf;
using Serilog;
using System;
using System.Data.Common;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace Seltevik.App.ViewModels
{
    /// <summary>
    /// UI Interaction code behind AutomaticView
    /// </summary>
    public partial class AutomaticViewModel : BaseViewModel
    {
        /* ReSharper disable InconsistentNaming */
        private Serilog.ILogger logger = Log.ForContext<AutomaticViewModel>();

        private CommandStep commandStep;

        /// <summary>
        /// Changing the selection refreshes the command bindings, recomputes the move-button
        /// enablement from the nearest valid move step, resets the manual gripper choice and, when
        /// the machine is idle, syncs the global step and redraws the simulation.
        /// </summary>
        public CommandStep SelectedCommandStep
        {
            get
            {
                return commandStep;
            }
            set
            {
                if (Equals(commandStep, value))
                {
                    return;
                }

                // SelectedCommandStep is raised both before and after the field changes, with the
                // command properties in between, so bindings re-query every command against the
                // new selection.
                object iValue = SelectedCommandStep;
                RaisePropertyChanged("SelectedCommandStep", iValue, value);
                commandStep = value;
                // Each command property getter builds a new RelayCommand, so raising these names
                // makes bound controls pick up fresh command instances.
                RaisePropertyChanged("MoveGripperCommand", MoveGripperCommand, MoveGripperCommand);
                RaisePropertyChanged("StartCommand", StartCommand, StartCommand);
                RaisePropertyChanged("ShowDetailCommand", ShowDetailCommand, ShowDetailCommand);
                RaisePropertyChanged("SelectedCommandStep", iValue, SelectedCommandStep);
                // The step used for moves is the selected step itself, or the last
                // Move/flip/rotate step before it. With no selection it is the first step.
                var validMoveStep = GetValidMoveStep();
                // move buttons
                GripperEnabled = validMoveStep != null && validMoveStep.Value - factory.DistGripperBack > 15;
                // For example, a move step with Value 100 and DistGripperBack 80 gives 100 - 80 =
                // 20 > 15, so both buttons are enabled. With Value 90 the gripper result is 10, so
                // only the backgauge stays enabled.
                BackgaugeEnabled = validMoveStep != null && validMoveStep.Value > 15;
                // When neither move is possible, the manual choice falls back to "gripper off".
                // Setting the flags to false here never triggers a move, because MoveGripper only
                // runs when a flag becomes true.
                if (!GripperEnabled && !BackgaugeEnabled)
                {
                    IsManualUseGripper = false;
                    IsManualNotUseGripper = false;
                    IsManualGripperOff = true;
                }

                // The global step display is only driven from the selection while no profile is
                // starting or running. During a run the selection does not overwrite it, and a
                // missing move step maps to step 0.
                if (!ExecuteProfileService.Default.IsStartup && !ExecuteProfileService.Default.IsRunning)
                {
                    if (validMoveStep == null)
                        GlobalMachineControlViewModel.Instance.SetStep(0);
                    else
                        GlobalMachineControlViewModel.Instance.SetStep(validMoveStep.Number);
                }

                // Details are collapsed again on every selection change, so ShowDetail always
                // starts from a closed state for the new row.
                DetailsVisible = DataGridRowDetailsVisibilityMode.Collapsed;
                IsManualUseGripper = false;
                IsManualNotUseGripper = false;
                /* ReSharper disable PossibleNullReferenceException */
                if (!IsAutomaticRunning && commandStep != null)
                {
                    SimulationModel?.SetOffline();
                    UpdateView();
                }
                /* ReSharper restore PossibleNullReferenceException */
            }
        }

        private double stopperPos;

        public double StopperPos
        {
            get => stopperPos;
            // The old value is captured before assignment, so the change notification carries both
            // the previous and the new value. The other simple properties below follow the same
            // pattern.
            set { if (stopperPos == value) return; object oldValue = StopperPos; stopperPos = value; RaisePropertyChanged("StopperPos", oldValue, value); }
        }

        private double bendAngle;

        public double BendAngle
        {
            get => bendAngle;
            set { if (bendAngle == value) return; object oldValue = BendAngle; bendAngle = value; RaisePropertyChanged("BendAngle", oldValue, value); }
        }

        private bool zoomSheet;

        public bool ZoomSheet
        {
            get => zoomSheet;
            set { if (zoomSheet == value) return; object oldValue = ZoomSheet; zoomSheet = value; RaisePropertyChanged("ZoomSheet", oldValue, value); }
        }

        private int progress;

        public int Progress
        {
            get => progress;
            set { if (progress == value) return; object oldValue = Progress; progress = value; RaisePropertyChanged("Progress", oldValue, value); }
        }

        private bool machineOn;

        public bool MachineOn
        {
            get => machineOn;
            set { if (machineOn == value) return; object oldValue = MachineOn; machineOn = value; RaisePropertyChanged("MachineOn", oldValue, value); }
        }

        private bool userGripper;

        /// <summary>
        /// "Use gripper" choice for manual moves. Turning it on immediately moves the gripper to
        /// the selected step's position, minus the gripper back distance.
        /// </summary>
        public bool IsManualUseGripper
        {
            get => userGripper;
            set
            {
                if (userGripper == value) return;
                object oldValue = IsManualUseGripper;
                // The move and take commands are raised both before and after the field changes,
                // so bound buttons re-evaluate against the new mode.
                RaisePropertyChanged("MoveGripperCommand", MoveGripperCommand, MoveGripperCommand);
                RaisePropertyChanged("TakeCommand", TakeCommand, TakeCommand);
                userGripper = value;
                RaisePropertyChanged("MoveGripperCommand", MoveGripperCommand, MoveGripperCommand);
                RaisePropertyChanged("TakeCommand", TakeCommand, TakeCommand);
                RaisePropertyChanged("IsManualUseGripper", oldValue, value);
                if (userGripper)
                    MoveGripper();
            }
        }

        private bool notuseGripper;

        public bool IsManualNotUseGripper
        {
            get => notuseGripper;
            // Turning on the "do not use gripper" choice also triggers an immediate MoveGripper,
            // this time using the step value without the gripper back offset.
            set { if (notuseGripper == value) return; object oldValue = IsManualNotUseGripper; notuseGripper = value; RaisePropertyChanged("IsManualNotUseGripper", oldValue, value); if (notuseGripper) MoveGripper(); }
        }

        private bool manualGripperOff;

        public bool IsManualGripperOff
        {
            get => manualGripperOff;
            set { if (manualGripperOff == value) return; object oldValue = IsManualGripperOff; manualGripperOff = value; RaisePropertyChanged("IsManualGripperOff", oldValue, value); }
        }

        private bool gripperEnabled;

        public bool GripperEnabled
        {
            get => gripperEnabled;
            set { if (gripperEnabled == value) return; object oldValue = GripperEnabled; gripperEnabled = value; RaisePropertyChanged("GripperEnabled", oldValue, value); }
        }

        private bool backgaugeEnabled;

        public bool BackgaugeEnabled
        {
            get => backgaugeEnabled;
            set { if (backgaugeEnabled == value) return; object oldValue = BackgaugeEnabled; backgaugeEnabled = value; RaisePropertyChanged("BackgaugeEnabled", oldValue, value); }
        }

        /// <summary>
        /// Read live from ExecuteProfileService rather than stored. Handlers therefore raise a
        /// change for this name whenever a process message arrives.
        /// </summary>
        public bool IsAutomaticRunning => ExecuteProfileService.Default.IsRunning;

        private SimulationViewport_2D simulationModel;

        public SimulationViewport_2D SimulationModel
        {
            get => simulationModel;
            set
            {
                if (Equals(simulationModel, value))
                {
                    return;
                }

                object iValue = SimulationModel;
                simulationModel = value;
                RaisePropertyChanged("SimulationModel", iValue, SimulationModel);
            }
        }

        private DataGridRowDetailsVisibilityMode detailsVisible;

        public DataGridRowDetailsVisibilityMode DetailsVisible
        {
            get => detailsVisible;
            set
            {
                if (detailsVisible == value)
                {
                    return;
                }

                object iValue = DetailsVisible;
                RaisePropertyChanged("ShowDetailCommand", ShowDetailCommand, ShowDetailCommand);
                detailsVisible = value;
                RaisePropertyChanged("ShowDetailCommand", ShowDetailCommand, ShowDetailCommand);
                RaisePropertyChanged("DetailsVisible", iValue, DetailsVisible);
            }
        }

        private MachineStateControlViewModel machineStateControlViewModel;

        public MachineStateControlViewModel MachineStateControlViewModel
        {
            get => machineStateControlViewModel;
            set
            {
                if (Equals(machineStateControlViewModel, value))
                {
                    return;
                }

                object iValue = MachineStateControlViewModel;
                machineStateControlViewModel = value;
                RaisePropertyChanged("MachineStateControlViewModel", iValue, MachineStateControlViewModel);
            }
        }

        private double _globalOverride = 0;

        /// <summary>
        /// Setting a new value writes it straight through to the PLC machine service. Equal values
        /// are ignored and are not resent.
        /// </summary>
        public double GlobalOverride
        {
            get => _globalOverride;
            set
            {
                if (_globalOverride == value) return;

                object iObject = GlobalOverride;
                _globalOverride = value;
                RaisePropertyChanged("GlobalOverride", iObject, GlobalOverride);
                PLC.PLC.Instance.Service.Machine.GlobalOverride = _globalOverride;
            }
        }

        /* ReSharper restore InconsistentNaming */

        public AutomaticViewModel(Profile profile)
            : base()
        {
            Profile = profile;
            // The global step is reset to 0 on construction, before any selection exists.
            GlobalMachineControlViewModel.Instance.SetStep(0);
            // Without a profile no CommandFactory is created. MoveGripper and the
            // SelectedCommandStep setter read factory.DistGripperBack, so they need a
            // profile-backed instance.
            if (Profile != null)
                factory = new CommandFactory(Profile.MaterialData, Profile.ProfileWidth, Profile.BendSetup.IsUseTable, Profile.BendSetup.IsUseGripper, Profile.BendSetup.IsCutting);

            Messenger.Default.Register<ProcessExecuteMessage>(this, OnProcessStart);
            Messenger.Default.Register<ProcessFinishedMessage>(this, OnProcessFinished);
            Messenger.Default.Register<ProcessingStateChangedMessage>(this, OnProcessingStateChanged);

            // The backing field is set directly, not through the property, so loading the current
            // PLC override does not write it back to the PLC. The bare notification then updates
            // the binding.
            _globalOverride = PLC.PLC.Instance.Service.Machine.GlobalOverride;
            RaisePropertyChanged("GlobalOverride");
            MachineStateControlViewModel = new MachineStateControlViewModel();

            // These subscriptions tie the viewport to the simulation service. Updates are passed
            // through, and each newly created simulation replaces the "Mesh" block.
            SimulateProfileService.Default.SimulateProfileUpdate += Default_SimulateProfileUpdate;
            SimulateProfileService.Default.SimulationCreated += Default_SimulationCreated;
        }

        private void Default_SimulationCreated(object sender, EventArgs e)
        {
            // The check runs at event time. The actual viewport changes are marshalled to the UI
            // dispatcher, because the event may arrive on another thread.
            if (SimulationModel != null)
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    // The old "Mesh" layer contents and block are removed before the new block is
                    // added under the same name. This keeps a single mesh definition and a single
                    // reference to it.
                    SimulationModel.Layers.Empty("Mesh");
                    SimulationModel.Blocks.TryRemove("Mesh");
                    /* ReSharper disable once PossibleNullReferenceException */
                    SimulationModel.Blocks.Add(SimulateProfileService.Default.SimulationBlock);

                    // The block is displayed by adding a BlockReference that points to it by name,
                    // then invalidating the viewport to repaint.
                    BlockReference blockReference = new BlockReference("Mesh");
                    /* ReSharper disable once PossibleNullReferenceException */
                    SimulationModel.Entities.Add(blockReference, "Mesh");
                    /* ReSharper disable once PossibleNullReferenceException */
                    SimulationModel.Invalidate();
                });
        }

        private void Default_SimulateProfileUpdate(object sender, SimulateProfileUpdateEventArgs e)
        {
            SimulationModel?.UpdateProfileSimulation(e.Added);
        }

        /// <summary>
        /// Removes the simulated sheet mesh without adding a replacement. This uses the same
        /// dispatcher path and the same "Mesh" names as the simulation-created handler.
        /// </summary>
        private void ClearSheet()
        {
            if (SimulationModel != null)
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    SimulationModel.Layers.Empty("Mesh");
                    SimulationModel.Blocks.TryRemove("Mesh");
                    /* ReSharper disable once PossibleNullReferenceException */
                    SimulationModel.Invalidate();
                });
        }

        /// <summary>
        /// When a process starts, the selection is cleared, the viewport goes online and drops the
        /// old sheet, and the minimum thickness is taken from the started profile's material.
        /// </summary>
        private void OnProcessStart(ProcessExecuteMessage m)
        {
            SelectedCommandStep = null;
            RaisePropertyChanged("IsAutomaticRunning");
            SimulationModel?.SetOnline();
            SimulationModel?.RemoveSheet();
            /* ReSharper disable once LocalizableElement */
            Debug.WriteLine("Profile {0} started...", m.Profile?.ProfileName);
            SimulationModel?.SetMinThickness(m.Profile.MaterialData.Thickness);
        }

        private void OnProcessFinished(ProcessFinishedMessage m)
        {
            RaisePropertyChanged("IsAutomaticRunning");
        }

        /// <summary>
        /// Called when the view becomes active. It reloads the PLC override through the property
        /// (so only a changed value is pushed back), puts the viewport online, and starts its
        /// animation if it is not already running.
        /// </summary>
        public override void OnEnterView()
        {
            GlobalOverride = PLC.PLC.Instance.Service.Machine.GlobalOverride;
            SimulationModel?.SetOnline();
            SimulationController.Instance.InvalidateAll();
            if (!SimulationModel.IsAnimationRunning)
                SimulationModel.StartAnimation();
            // An idle machine shows an empty sheet on entry. During a run the current simulation
            // stays visible.
            if (!IsAutomaticRunning)
                ClearSheet();
            RaisePropertyChanged("Profile");
        }

        private void OnProcessingStateChanged(ProcessingStateChangedMessage m)
        {
            // A finished or stopped process clears every step's executed and executing flags. Any
            // other state updates progress and step highlighting.
            if (m.Data.IsFinished || m.Data.IsStopped)
            {
                for (int p = 0; p < Profile.BendSetup.CommandSteps.Count; p++)
                {
                    Profile.BendSetup.CommandSteps[p].IsExecuted = false;
                    Profile.BendSetup.CommandSteps[p].IsExecuting = false;
                }
            }
            else
            {
                UpdateProgress(m.Data);
            }
            RaisePropertyChanged("IsAutomaticRunning");
        }

        /// <summary>
        /// Maps the PLC program counter (data.pc) onto profile command steps. A pc of 0 resets all
        /// step flags.
        /// </summary>
        private void UpdateProgress(ProcessStatusData data)
        {
            Progress = data.Progress;

            if (data.pc == 0)
            {
                for (int p = 0; p < Profile.BendSetup.CommandSteps.Count; p++)
                {
                    Profile.BendSetup.CommandSteps[p].IsExecuted = false;
                    Profile.BendSetup.CommandSteps[p].IsExecuting = false;
                }
            }


            // Step highlighting only applies when the running profile has the same name and step
            // count as this one, and the counter has moved past 0.
            if (ExecuteProfileService.Default.Profile != null
                && Profile.ProfileName == ExecuteProfileService.Default.Profile.ProfileName
                && Profile.BendSetup.CommandSteps.Count == ExecuteProfileService.Default.Profile.BendSetup.CommandSteps.Count
                && data.pc > 0)
            {
                // Both indexes start at StartStep. plcIndex counts executed PLC commands up to pc
                // - 1. commandIndex walks CommandList, where every comment entry it skips adds one
                // to stepCount. For example, with StartStep 0, list [comment, A, B, comment, C]
                // and pc 4, the loop passes both comments, so stepCount is 2.
                int stepCount = 0;
                int plcIndex = GlobalMachineControlViewModel.Instance.StartStep;
                int commandIndex = GlobalMachineControlViewModel.Instance.StartStep;
                while (plcIndex < data.pc - 1)
                {
                    while (ExecuteProfileService.Default.CommandList[commandIndex].ID == CommandID.comment)
                    {
                        commandIndex++;
                        stepCount++;
                    }
                    commandIndex++;
                    plcIndex++;
                }
                // A count larger than the number of steps cannot be mapped, so all flags are
                // cleared and highlighting is skipped.
                if (stepCount > Profile.BendSetup.CommandSteps.Count)
                {
                    for (int stepIndex = 0; stepIndex < Profile.BendSetup.CommandSteps.Count; stepIndex++)
                    {
                        Profile.BendSetup.CommandSteps[stepIndex].IsExecuted = false;
                        Profile.BendSetup.CommandSteps[stepIndex].IsExecuting = false;
                    }
                    return;
                }
                // Every step before the last counted one is marked executed. In the example, with
                // stepCount 2, step 0 is executed and step 1 becomes the executing step.
                for (plcIndex = 0; plcIndex < stepCount - 1; plcIndex++)
                {
                    Profile.BendSetup.CommandSteps[plcIndex + GlobalMachineControlViewModel.Instance.StartStep].IsExecuted = true;
                    Profile.BendSetup.CommandSteps[plcIndex + GlobalMachineControlViewModel.Instance.StartStep].IsExecuting = false;
                }
                // The executing index is checked against the list size, because StartStep shifts
                // it forward.
                if (stepCount > 0 && stepCount - 1 + GlobalMachineControlViewModel.Instance.StartStep < Profile.BendSetup.CommandSteps.Count)
                {
                    Profile.BendSetup.CommandSteps[stepCount - 1 + GlobalMachineControlViewModel.Instance.StartStep].IsExecuting = true;
                }
            }
        }

        private CommandFactory factory;

        public RelayCommand MoveGripperCommand => new RelayCommand(MoveGripper);
        /// <summary>
        /// Moves the gripper to the position of the valid move step. In gripper mode,
        /// DistGripperBack is subtracted first. For example, Value 120 with DistGripperBack 50
        /// gives a target of 70. Targets of 15 or less send nothing.
        /// </summary>
        private void MoveGripper()
        {
            double bbvalue = GetValidMoveStep().Value;
            if (IsManualUseGripper)
            {
                bbvalue = bbvalue - factory.DistGripperBack;
            }
            if (bbvalue > 15)
            {
                // The finger state is read before any command is sent, so the close decision below
                // reflects the state before the move.
                bool isFingerOpen = PLC.PLC.Instance.Service.Gripper.GripperState.FingerOpen;
                // In gripper mode the fingers are opened before moving. Without the gripper,
                // fingers that were open are closed after the move. Both are sent with
                // SendCommand, which returns no result here.
                if (IsManualUseGripper)
                    PLC.PLC.Instance.Service.CommandController.SendCommand(new CommandGripperOpen());
                PLC.PLC.Instance.Service.CommandController.SendCommand(new CommandGripperMove(bbvalue, 100));
                if (!IsManualUseGripper & isFingerOpen)
                    PLC.PLC.Instance.Service.CommandController.SendCommand(new CommandGripperClose());
            }
        }

        public RelayCommand StartCommand => new RelayCommand(Start);
        /// <summary>
        /// Starts the profile run from one less than the valid move step's Number. This is the same
        /// step that the selection setter reports to the global control.
        /// </summary>
        private void Start()
        {
            ExecuteProfileService.Default.Run(false, false, GetValidMoveStep().Number-1);
        }

        public RelayCommand BendCommand => new RelayCommand(Bend);
        private void Bend()
        {

        }

        public RelayCommand ShowDetailCommand => new RelayCommand(ShowDetail);

        /// <summary>
        /// Toggles the row details. Details only open when a step is selected and it is a bend step
        /// or a Move step. Any other case stays collapsed.
        /// </summary>
        private void ShowDetail()
        {
            if (DetailsVisible == DataGridRowDetailsVisibilityMode.VisibleWhenSelected)
                DetailsVisible = DataGridRowDetailsVisibilityMode.Collapsed;
            else
                DetailsVisible = SelectedCommandStep != null && (SelectedCommandStep.IsBendStep || SelectedCommandStep.StepType == CommandStepType.Move)
                    ? DataGridRowDetailsVisibilityMode.VisibleWhenSelected
                    : DataGridRowDetailsVisibilityMode.Collapsed;
        }

        public RelayCommand FingerCommand => new RelayCommand(Finger);
        private void Finger()
        {
            // Unlike the move commands, this uses ExecuteCommand with a limit argument, and its
            // boolean result is ignored.
            PLC.PLC.Instance.Service.CommandController.ExecuteCommand(new CommandGripperToggle(), 1000);
        }

        public RelayCommand TakeCommand => new RelayCommand(Take);
        private void Take()
        {
            TakeFinger(IsManualUseGripper);
        }

        public RelayCommand<CommandStep> TuningCommand => new RelayCommand<CommandStep>(Tuning);
        /// <summary>
        /// Overbend tuning is only offered while a profile is running. Outside a run the command
        /// does nothing.
        /// </summary>
        private void Tuning(CommandStep step)
        {
            if (ExecuteProfileService.Default.IsRunning)
            {
                using (EnterValueDialogViewModel enterValueViewModel = new EnterValueDialogViewModel())
                {
                    enterValueViewModel.Caption = "Overbend";
                    enterValueViewModel.IsNumber = Visibility.Visible;
                    enterValueViewModel.IsString = Visibility.Collapsed;
                    enterValueViewModel.KeyboardType = VirtualKeyboardType.NumPad;

                    // The PLC overbend is shown as the start value. A negative reading falls back
                    // to the step's stored Correction.
                    var v = PLC.PLC.Instance.Service.Tuning.EmbossGetOverbend();
                    if (v < 0)
                        v = step.Correction;
                    enterValueViewModel.NumberValue = v;
                    enterValueViewModel.StringValue = "";

                    var dlg = new EnterValueDialogView();
                    enterValueViewModel.InputElement = dlg.tbNumber;
                    // Only a dialog result of true applies the value. Cancel or close leaves the
                    // PLC unchanged.
                    var window = DialogService.CreateDialog("Processtuning", dlg, enterValueViewModel, DialogButtonsType.None);
                    bool? enterMode = window.ShowDialog();
                    if (enterMode == true)
                    {
                        // Accepted values lie in the range 0 to 30 inclusive. Anything outside it
                        // is reported to the user and logged, and not sent.
                        if (enterValueViewModel.NumberValue < 0 || enterValueViewModel.NumberValue > 30)
                        {
                            NotificationManager notificationManager = new NotificationManager();
                            notificationManager.Show("Tuning", "Invalid tuning value. Value must be in the range 0-30°", NotificationType.Error, "TopCenter");
                            logger.Error("Invalid overbend tuning value {0}°", enterValueViewModel.NumberValue);
                        }
                        else
                        {
                            logger.Information("Set overbend to {0}°", enterValueViewModel.NumberValue);
                            PLC.PLC.Instance.Service.Tuning.EmbossSetOverbend(enterValueViewModel.NumberValue);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Positions the finger relative to the gripper's current position, rounded to one decimal.
        /// In gripper mode, closed fingers are opened first and the finger goes 90 beyond the
        /// current position. Otherwise the gripper first moves 2 forward and the finger then goes
        /// to 5 below the start. For example, 100.04 rounds to 100.0, giving a move to 102 and a
        /// finger position of 95.
        /// </summary>
        private void TakeFinger(bool isGripper)
        {
            double startPosition = Math.Round(PLC.PLC.Instance.Service.Gripper.CurrentPosition[0],1);
            if (isGripper && PLC.PLC.Instance.Service.Gripper.GripperState.FingerClosed)
            {
                // ExecuteCommand returns false when a step does not complete, and each such
                // failure stops the sequence before the next command is sent.
                if (!PLC.PLC.Instance.Service.CommandController.ExecuteCommand(new CommandGripperOpen(), 5000))
                    return;
            }            
            if (!isGripper)
            {
                // open gripper with a little bit
                if (!PLC.PLC.Instance.Service.CommandController.ExecuteCommand(new CommandGripperMove(startPosition + 2, 100), 5000))
                    return;
            
                // then clamp close
                startPosition -= 5;
            }
            else
            {                
                startPosition += 90;
            }

            PLC.PLC.Instance.Service.CommandController.ExecuteCommand(new CommandGripperFinger(startPosition, 100), 5000);
        }

        /// <summary>
        /// Returns the step whose value drives moves and starts. This is the selected step if it is
        /// a Move or flip/rotate step. Otherwise it is the last such step before it in the list, or
        /// null when none precedes it. With no selection it is the first step, or null for an empty
        /// list.
        /// </summary>
        private CommandStep GetValidMoveStep()
        {
            if (SelectedCommandStep == null)
            {
                if (Profile.BendSetup.CommandSteps.Count > 0)
                    return Profile.BendSetup.CommandSteps[0];
                else
                    return null;
            }

            if (SelectedCommandStep.StepType == CommandStepType.Move || SelectedCommandStep.IsFlipOrRotate)
                return SelectedCommandStep;

            int iterator = 0;
            CommandStep result = null;
            // For example, with steps [Move, Bend, Move, Bend] and the last Bend selected, the
            // scan stops at index 3 and returns the Move at index 2. If the selection is not in
            // the list, the scan covers every step.
            while (iterator < Profile.BendSetup.CommandSteps.Count && Profile.BendSetup.CommandSteps[iterator] != SelectedCommandStep)
            {
                if (Profile.BendSetup.CommandSteps[iterator].StepType == CommandStepType.Move || Profile.BendSetup.CommandSteps[iterator].IsFlipOrRotate)
                    result = Profile.BendSetup.CommandSteps[iterator];
                iterator++;
            }
            return result;
        }
    }
}
