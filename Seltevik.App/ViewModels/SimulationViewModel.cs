/*
 * Drives a sheet-bending simulation view from the command steps of a profile. Setting
 * SelectedCommandStep, or running UpdateCommand, starts UpdateView on a thread-pool task.
 * UpdateView reloads the sheet from the profile and replays the steps in order, up to and
 * including the selected one, applying flips, rotations, stopper moves and bends to
 * SimulationModel. Redraw calls are posted to the WPF dispatcher because the replay runs off the
 * UI thread. Update first recomputes the bend values from the running flip/rotate state and then
 * starts the same replay.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Seltevik.App.Core;
using Seltevik.Simulation;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace Seltevik.App.ViewModels
{
    public class SimulationViewModel : BaseViewModel
    {

        private CommandStep commandStep;
        public CommandStep SelectedCommandStep
        {
            get => commandStep;
            set
            {
                // Change notices for UpdateCommand are raised both before and after the field is
                // assigned, so bindings to the command see the change.
                if (Equals(this.commandStep, value))
                    return;
                RaisePropertyChanged("UpdateCommand", this.SelectedCommandStep, this.UpdateCommand);
                commandStep = value;
                RaisePropertyChanged("UpdateCommand", this.SelectedCommandStep, this.UpdateCommand);
                RaisePropertyChanged(nameof (SelectedCommandStep), this.SelectedCommandStep, value);
                // A replay is started only when a step is selected, because UpdateView stops when
                // it reaches the selected step.
                if (commandStep != null)
                Task.Run(() => UpdateView());
            }
        }

        private BaseViewModel lastvm;
        public BaseViewModel LastViewModel
        {
            get => this.lastvm;
            set
            {
                if (Equals(this.lastvm, value))
                    return;
                RaisePropertyChanged(nameof(LastViewModel), this.LastViewModel, value);
                this.lastvm = value;
            }
        }

        private SimulationViewport_Sheet simMachine;

        public SimulationViewport_Sheet SimulationModel
        {
            get => this.simMachine;
            set
            {
                if (object.Equals(this.simMachine, value))
                    return;
                this.RaisePropertyChanged("UpdateCommand", this.SimulationModel, this.UpdateCommand);
                this.simMachine = value;
                this.RaisePropertyChanged("UpdateCommand", this.SimulationModel, this.UpdateCommand);
                this.RaisePropertyChanged(nameof (SimulationModel), this.SimulationModel, value);
            }
        }

        public SimulationViewModel()
            : this(new Profile("Untitled profile", "Unknown material", 1, 100))
        {
        }
        public SimulationViewModel(Profile profile)
        {
            Profile = profile;
        }

        /// <summary>
        /// Serializes replays, since several Task.Run calls from the setter and from Update can
        /// overlap on the same SimulationModel.
        /// </summary>
        private readonly object updateViewLock = new object();

        public void UpdateView()
        {
            lock (updateViewLock)
            {
                if (SimulationModel == null)
                    return;
                Seltevik.Simulation.Sheet.v2.BendingConfig cfg = new Seltevik.Simulation.Sheet.v2.BendingConfig();
                cfg.ColorSide = Profile.ColorSide;
                // The sheet loads reversed when BowIndex is 0, and StartShortPartInside inverts
                // that: BowIndex 0 with StartShortPartInside true gives false.
                cfg.LoadedReversed = Profile.BendSetup.BowIndex == 0;
                if (Profile.BendSetup.StartShortPartInside)
                    cfg.LoadedReversed = !cfg.LoadedReversed;
                SimulationModel.LoadSheet(Profile.Export(), cfg);
                // i starts at -1 and is incremented at the top of the loop, so the first pass
                // handles step 0. The loop ends after it has handled the step that equals
                // SelectedCommandStep.
                int i = -1;
                do
                {
                    i++;
                    if (Profile.BendSetup.CommandSteps[i].StepType == CommandStepType.Move ||
                        Profile.BendSetup.CommandSteps[i].StepType == CommandStepType.FlipRotate ||
                        Profile.BendSetup.CommandSteps[i].StepType == CommandStepType.Flip ||
                        Profile.BendSetup.CommandSteps[i].StepType == CommandStepType.Rotate)
                    {
                        if (Profile.BendSetup.CommandSteps[i].Flip) SimulationModel.FlipSheet();
                        if (Profile.BendSetup.CommandSteps[i].Rotate) SimulationModel.RotateSheet();
                        SimulationModel.MoveStopper(Profile.BendSetup.CommandSteps[i].Value);
                    }
                    else if (Profile.BendSetup.CommandSteps[i].IsBendStep)
                    {
                        double angle = Profile.BendSetup.CommandSteps[i].Value;
                        // A positive angle bends down, and zero or a negative angle bends up; the
                        // signed value is passed as it is.
                        if (angle > 0)
                        {
                            SimulationModel.BendDown(angle);
                        }
                        else
                        {
                            SimulationModel.BendUp(angle);
                        }
                        // A bend that is not the selected step and is directly followed by a Press
                        // step gets an extra 180 bend in the same direction, so earlier steps are
                        // shown pressed.
                        if (Profile.BendSetup.CommandSteps[i] != SelectedCommandStep && i < (Profile.BendSetup.CommandSteps.Count - 1) && Profile.BendSetup.CommandSteps[i + 1].StepType == CommandStepType.Press)
                        {
                            if (Profile.BendSetup.CommandSteps[i].Value > 0) SimulationModel.BendDown(180);
                            else SimulationModel.BendUp(180);
                        }
                    }

                    // After each step, a zoom-to-fit and a redraw are queued on the UI thread so
                    // the intermediate states are drawn.
                    Application.Current.Dispatcher.InvokeAsync(delegate {
                        SimulationModel.ZoomFit(50);
                        SimulationModel.Invalidate();

                    });

                } while (Profile.BendSetup.CommandSteps[i] != SelectedCommandStep);
                // A last fit and redraw are queued after the selected step has been applied.
                Application.Current.Dispatcher.InvokeAsync(delegate {
                    SimulationModel.ZoomFit(50);
                    SimulationModel.Invalidate();

                });
            }
        }

        /// <summary>
        /// Each read of this property returns a new RelayCommand that wraps Update.
        /// </summary>
        public RelayCommand UpdateCommand
        {
            get => new((Update));
        }

        private void Update()
        {
            // The sign toggles once for every Flip flag and once for every Rotate flag, so a step
            // with both flags set leaves it unchanged.
            double currentFlip = 1;

            double prevValue = 0;

            for (int i = 0; i < Profile.BendSetup.CommandSteps.Count; i++)
            {
                if (Profile.BendSetup.CommandSteps[i].StepType == CommandStepType.Move ||
                    Profile.BendSetup.CommandSteps[i].StepType == CommandStepType.FlipRotate ||
                    Profile.BendSetup.CommandSteps[i].StepType == CommandStepType.Flip ||
                    Profile.BendSetup.CommandSteps[i].StepType == CommandStepType.Rotate)
                {
                    if (Profile.BendSetup.CommandSteps[i].Flip) currentFlip *= -1;
                    if (Profile.BendSetup.CommandSteps[i].Rotate) currentFlip *= -1;

                    Profile.BendSetup.CommandSteps[i].Value += prevValue;
                }
                else if (Profile.BendSetup.CommandSteps[i].IsBendStep)
                {
                    // Bend values are rebuilt from OrigValue, so rerunning Update does not stack
                    // signs. For example, OrigValue 90 after one flip gives -90, and the replay
                    // then bends up.
                    Profile.BendSetup.CommandSteps[i].Value = (Profile.BendSetup.CommandSteps[i].OrigValue * currentFlip);
                }



            }

            // Replays the steps with the recomputed values on a background task, as the
            // SelectedCommandStep setter does.
            Task.Run(() => UpdateView());
            
        }
    }
}
