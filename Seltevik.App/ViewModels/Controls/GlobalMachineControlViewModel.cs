/*
 * Keeps a single shared view model that mirrors PLC machine, safety and alarm state into
 * visibility and enabled flags for the global control buttons, and turns button presses into PLC
 * writes. The constructor subscribes to three PLC events, and each handler recomputes its group of
 * flags from the event data or the live PLC service. A profile can be started by the Run command,
 * by a rising edge of the middle pedal, or by the StartAutomatic flag in a machine state event;
 * each of these passes through ExecuteProfile with the same zero-based start step. Switching on
 * arms a ten-second one-shot timer that opens the alarm dialog if alarms are still pending.
 * Acknowledge commands pulse a PLC bit for 500 ms.
 */
using System;
using System.Windows;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Serilog;
using Seltevik.PLC.Data;
using Seltevik.PLC;
using System.Windows.Threading;
using Seltevik.App.Services;
using Seltevik.App.Core;
using Seltevik.App.Views.Dialogs;
using Seltevik.App.ViewModels.Dialogs;
using System.Windows.Controls;
using Seltevik.App.Messages;
using GalaSoft.MvvmLight.Messaging;
using Seltevik.App.Views;
using Seltevik.Config;
using Seltevik.Online;
using Seltevik.App.Core.DataCollection;

namespace Seltevik.App.ViewModels.Controls
{
    public class GlobalMachineControlViewModel : ViewModelBase
    {
        private ILogger logger;

        /// <summary>
        /// Created eagerly when the type is initialized, so the constructor's reads of
        /// PLC.PLC.Instance.Service, the config and the material service need those to be ready
        /// before this class is first touched.
        /// </summary>
        private static GlobalMachineControlViewModel _instance = new GlobalMachineControlViewModel();

        /// <summary>
        /// One-shot alarm timer. It is null whenever no countdown is pending, and StartTimer and
        /// StopTimer use that null to decide what to do.
        /// </summary>
        private DispatcherTimer timer;
        private object lockTimer = new object();


        private bool _DEMO = false;
        public bool DEMO
        {
            get { return this._DEMO; }
            set
            {
                if (this._DEMO == value)
                    return;

                this._DEMO = value;
                   // The Run command is rebuilt on every get, so raising its name makes bindings
                   // fetch a fresh command after the demo mode changes.
                   RaisePropertyChanged("RunCommand");
                RaisePropertyChanged("DEMO");
            }
        }


        private Profile profile = null;
        public Profile Profile
        {
            get { return profile; }
        }
        private Visibility _safetyErrorVisible;
        public Visibility SafetyErrorVisible
        {
            get { return _safetyErrorVisible; }
            set
            {
                if (_safetyErrorVisible == value)
                    return;

                _safetyErrorVisible = value;
                RaisePropertyChanged("SafetyErrorVisible");
            }
        }

        private Visibility _emoErrorVisible;
        public Visibility EmoErrorVisible
        {
            get { return _emoErrorVisible; }
            set
            {
                if (_emoErrorVisible == value)
                    return;

                _emoErrorVisible = value;
                RaisePropertyChanged("EmoErrorVisible");
            }
        }

        private Visibility _AlarmQuitVisible;
        public Visibility AlarmQuitVisible
        {
            get { return _AlarmQuitVisible; }
            set
            {
                if (_AlarmQuitVisible == value)
                    return;

                _AlarmQuitVisible = value;
                RaisePropertyChanged("AlarmQuitVisible");
            }
        }

        private Visibility _AlarmInfoVisible;
        public Visibility AlarmInfoVisible
        {
            get { return _AlarmInfoVisible; }
            set
            {
                if (_AlarmInfoVisible == value)
                    return;

                _AlarmInfoVisible = value;
                RaisePropertyChanged("AlarmInfoVisible");
            }
        }


        private Visibility _twoManVisible;
        public Visibility TwoManVisible
        {
            get { return this._twoManVisible; }
            set
            {
                if (this._twoManVisible == value)
                    return;

                this._twoManVisible = value;
                RaisePropertyChanged("TwoManVisible");
            }
        }

        private Visibility _stepVisible;
        public Visibility StepVisible
        {
            get { return this._stepVisible; }
            set
            {
                if (this._stepVisible == value)
                    return;

                this._stepVisible = value;
                RaisePropertyChanged("StepVisible");
            }
        }

        private string _stepString;
        public string StepString
        {
            get { return this._stepString; }
            set
            {
                if ((this._stepString == value) || (string.Equals(_stepString, value, StringComparison.Ordinal)) == true)
                    return;

                this._stepString = value;
                RaisePropertyChanged("StepString");
            }
        }


        private Visibility _switchOnVisible;
        public Visibility SwitchOnVisible
        {
            get { return this._switchOnVisible; }
            set
            {
                if (this._switchOnVisible == value)
                    return;

                this._switchOnVisible = value;
                RaisePropertyChanged("SwitchOnVisible");
            }
        }

        private Visibility _switchOffVisible;
        public Visibility SwitchOffVisible
        {
            get { return this._switchOffVisible; }
            set
            {
                if (this._switchOffVisible == value)
                    return;

                this._switchOffVisible = value;
                RaisePropertyChanged("SwitchOffVisible");
            }
        }

        private Visibility _startVisible;
        public Visibility StartVisible
        {
            get { return this._startVisible; }
            set
            {
                if (this._startVisible == value)
                    return;

                this._startVisible = value;
                RaisePropertyChanged("StartVisible");
            }
        }

        private Visibility _stopVisible;
        public Visibility StopVisible
        {
            get { return this._stopVisible; }
            set
            {
                if (this._stopVisible == value)
                    return;

                this._stopVisible = value;
                RaisePropertyChanged("StopVisible");
            }
        }

        /// <summary>
        /// Zero-based step index written only by SetStep. ExecuteProfile passes it to both the
        /// execute service and the start message.
        /// </summary>
        private int _startStep = 0;
        public int StartStep
        {
            get { return this._startStep; }
        }

        private bool _startButtonEnabled = false;
        public bool StartButtonEnabled
        {
            get { return this._startButtonEnabled; }
            set
            {
                if (this._startButtonEnabled == value)
                    return;

                this._startButtonEnabled = value;
                // Also raises StopCommand so bindings re-read that command whenever the start
                // state flips.
                RaisePropertyChanged("StopCommand");
                RaisePropertyChanged("StartButtonEnabled");
            }
        }

        private GlobalMachineControlViewModel()
        {
            logger = Log.ForContext<GlobalMachineControlViewModel>();

            StepVisible = Visibility.Hidden;

            SafetyErrorVisible = Visibility.Hidden;
            AlarmQuitVisible = Visibility.Hidden;
            AlarmInfoVisible = Visibility.Hidden;
            EmoErrorVisible = Visibility.Hidden;
            TwoManVisible = Visibility.Hidden;
            SwitchOffVisible = Visibility.Hidden;

            // Overrides the Hidden value set just above. In read-only mode the alarm info stays
            // hidden, otherwise it starts visible before any alarm event arrives.
            AlarmInfoVisible = PLC.PLC.Instance.Service.IsReadOnly == true ? Visibility.Hidden : Visibility.Visible;

            PLC.PLC.Instance.Service.AlarmController.AlarmStateChanged += AlarmController_AlarmStateChanged;
            PLC.PLC.Instance.Service.Safety.SafetyStateChanged += Safety_SafetyStateChanged;
            PLC.PLC.Instance.Service.Machine.MachineStateChanged += Machine_MachineStateChanged;

            // Calling the safety handler directly initialises the error, start/stop, two-hand
            // visibilities and lastPedalState from the current PLC values instead of waiting for
            // the first event.
            if (DEMO == false)
                Safety_SafetyStateChanged(this, new EventArgs());
            else
            {
                SwitchOnVisible = Visibility.Hidden;
                StopVisible = Visibility.Hidden;
                StartButtonEnabled = true;
            }

            // Loads the default material from the app config into the bending service, so the PLC
            // has a material before any profile is set.
            PLC.PLC.Instance.Service.Bending.SetMaterial(MaterialService.Default.GetMaterialById(MachineConfigService.Instance.ConfigData.AppConfig.DefaultMaterial));
        }

        /// <summary>
        /// Dropping the reference after stopping lets StartTimer create a new timer on the next
        /// switch-on.
        /// </summary>
        private void StopTimer()
        {
            if (timer != null)
            {
                lock (lockTimer)
                {
                    timer.Stop();
                    timer = null;
                }
            }
        }

        /// <summary>
        /// Does nothing while a timer already exists, so switching on again does not restart the
        /// ten-second countdown.
        /// </summary>
        private void StartTimer()
        {
            if (timer == null)
            {
                lock (lockTimer)
                {
                    timer = new DispatcherTimer();
                    timer.Interval = TimeSpan.FromSeconds(10);
                    timer.Tick += Timer_Tick;
                    timer.Start();
                }
            }
        }

        /// <summary>
        /// Stops itself first, so the timer fires at most once per switch-on and cannot tick again
        /// while the modal dialog blocks. The dialog opens only if the normal or critical alarm
        /// count is above zero.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            StopTimer();

            if ((PLC.PLC.Instance.Service.AlarmController.AlarmCount > 0) || (PLC.PLC.Instance.Service.AlarmController.CriticalCount > 0))
                ShowAlarm();
        }

        /// <summary>
        /// Stores the profile and recomputes the start state. Example: machine ready and a profile
        /// with 3 command steps gives true; a null profile gives false unless DEMO is true.
        /// </summary>
        public void SetProfile(Profile p)
        {
            profile = p;

            StartButtonEnabled = (PLC.PLC.Instance.Service.Machine.Ready == true && profile != null && profile.BendSetup.CommandSteps != null && profile.BendSetup.CommandSteps.Count > 0) || DEMO == true;
        }

        /// <summary>
        /// Same rule as SetProfile, but keeps the current profile. It is for callers that changed
        /// readiness or the profile's steps from outside.
        /// </summary>
        public void Update()
        {
            StartButtonEnabled = (PLC.PLC.Instance.Service.Machine.Ready == true && profile != null && profile.BendSetup.CommandSteps != null && profile.BendSetup.CommandSteps.Count > 0) || DEMO == true;
        }

        /// <summary>
        /// Forces the flag on without checking readiness. The next machine state event or
        /// SetProfile call overwrites it.
        /// </summary>
        public void EnableStartButton()
        {
            StartButtonEnabled = true;
        }

        /// <summary>
        /// Runs in two ways: as the PLC event handler with event data, or from Stop with sender ==
        /// this and e == null. In the second case every value is read from the live PLC service.
        /// </summary>
        private void Machine_MachineStateChanged(object sender, MachineStateChangedEventArgs e)
        {
            // Skipped when e is null, so a Stop-triggered refresh does not write the machine state
            // to the data service.
            if(e != null)
                DataService.Default.SetValue(VariableName.MachineState, (uint)e.StateData.MachineState);

            // Unlike SetProfile and Update, this rule has no DEMO term, so a machine state change
            // disables the start button in demo mode unless the machine is ready and the profile
            // has steps.
            if (sender == this)
                StartButtonEnabled = (PLC.PLC.Instance.Service.Machine.Ready == true && profile != null && profile.BendSetup.CommandSteps != null && profile.BendSetup.CommandSteps.Count > 0);
            else
                StartButtonEnabled = (e.StateData.Ready == true && profile != null && profile.BendSetup.CommandSteps != null && profile.BendSetup.CommandSteps.Count > 0);

            // In read-only mode every control is hidden, and the method returns before the state
            // switch, the automatic start and the timer check.
            if(PLC.PLC.Instance.Service.IsReadOnly == true)
            {
                SwitchOnVisible = Visibility.Hidden;
                StartVisible = Visibility.Hidden;
                StepVisible = Visibility.Hidden;
                StopVisible = Visibility.Hidden;

                SafetyErrorVisible = Visibility.Hidden;
                EmoErrorVisible = Visibility.Hidden;
                SwitchOffVisible = Visibility.Hidden;

                return;
            }

            // Only the listed states change visibilities. ERROR, STOPPING_PROCESSING and any
            // unlisted state keep the previous flags. StepVisible is changed only in SETUP and
            // IDLE_ENGINEERING.
            switch (sender == this ? PLC.PLC.Instance.Service.Machine.MachineState : e.StateData.MachineState)
            {
                case MainMachineState.SETUP:
                    SwitchOnVisible = Visibility.Visible;
                    StartVisible = Visibility.Hidden;
                    SwitchOffVisible = Visibility.Hidden;
                    StepVisible = Visibility.Hidden;
                    StopVisible = Visibility.Hidden;
                    break;
                case MainMachineState.IDLE:
                    SwitchOnVisible = Visibility.Hidden;
                    StartVisible = Visibility.Visible;
                    SwitchOffVisible = Visibility.Hidden;
                    StopVisible = Visibility.Visible;
                    break;
                case MainMachineState.IDLE_MANUAL:
                    SwitchOnVisible = Visibility.Hidden;
                    StartVisible = Visibility.Hidden;
                    SwitchOffVisible = Visibility.Hidden;
                    StopVisible = Visibility.Visible;
                    // Manual idle also syncs the PLC ManualMode flag if the manual mode view is on
                    // screen.
                    CheckCurrentView();
                    break;
                case MainMachineState.STARTING_PROCESSING:
                    SwitchOnVisible = Visibility.Hidden;
                    StartVisible = Visibility.Hidden;
                    SwitchOffVisible = Visibility.Hidden;
                    StopVisible = Visibility.Visible;
                    break;
                case MainMachineState.IDLE_ENGINEERING:
                    SwitchOnVisible = Visibility.Hidden;
                    StartVisible = Visibility.Visible;
                    SwitchOffVisible = Visibility.Visible;
                    StepVisible = Visibility.Visible;
                    StopVisible = Visibility.Hidden;
                    break;
                case MainMachineState.IDLE_PROCESSING:
                    SwitchOnVisible = Visibility.Hidden;
                    StartVisible = Visibility.Visible;
                    StopVisible = Visibility.Visible;
                    SwitchOffVisible = Visibility.Visible;
                    break;
                case MainMachineState.ERROR:
                    break;
                case MainMachineState.STOPPING_PROCESSING:
                    break;
            }

            // Automatic start is read only from real event data, never from a self-call. It also
            // needs the start button enabled, a writable connection and manual mode off. It is
            // queued on the UI dispatcher as a panel start (fromPanel true).
            if(sender != this && e.StateData.StartAutomatic == true)
            {
                if (StartButtonEnabled == true && PLC.PLC.Instance.Service.IsReadOnly == false && PLC.PLC.Instance.Service.Machine.ManualMode == false)
                    Application.Current.Dispatcher.InvokeAsync(() => ExecuteProfile(false, true));
            }

            // Once the machine can start, a pending alarm popup from switch-on is cancelled.
            if(StartButtonEnabled == true)
                StopTimer();
        }

        /// <summary>
        /// Queued on the UI dispatcher because it reads the main window and its data context. The
        /// PLC ManualMode flag is set only when the current view is the manual mode view; it is
        /// never cleared here.
        /// </summary>
        private void CheckCurrentView()
        {
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                if (Application.Current.MainWindow is MainWindow mainWindow)
                {
                    if (mainWindow.DataContext is MainViewModel model)
                    {
                        if (model.CurrentView is ManualModeView)
                            PLC.PLC.Instance.Service.Machine.ManualMode = true;
                    }
                };
            });
        }

        /// <summary>
        /// Priority order: a safety failure shows both the safety and EMO errors; otherwise a
        /// failed EMO shows only the EMO error; otherwise both errors clear and the pedal is
        /// checked. Start, stop and switch-off are hidden in both error cases.
        /// </summary>
        private void Safety_SafetyStateChanged(object sender, EventArgs e)
        {
            if(PLC.PLC.Instance.Service.IsReadOnly == true)
            {
                SwitchOnVisible = Visibility.Hidden;
                StartVisible = Visibility.Hidden;
                StopVisible = Visibility.Hidden;
                SafetyErrorVisible = Visibility.Hidden;
                EmoErrorVisible = Visibility.Hidden;
                SwitchOffVisible = Visibility.Hidden;

                return;
            }

            if (PLC.PLC.Instance.Service.Safety.SafetyFailure)
            {
                SafetyErrorVisible = Visibility.Visible;
                EmoErrorVisible = Visibility.Visible;
                StartVisible = Visibility.Hidden;
                StopVisible = Visibility.Hidden;
                SwitchOffVisible = Visibility.Hidden;
            }
            else if(PLC.PLC.Instance.Service.Safety.EmoOK == false)
            {
                EmoErrorVisible = Visibility.Visible;
                StartVisible = Visibility.Hidden;
                SafetyErrorVisible = Visibility.Hidden;
                StopVisible = Visibility.Hidden;
                SwitchOffVisible = Visibility.Hidden;
            }
            else
            {
                SafetyErrorVisible = Visibility.Hidden;
                EmoErrorVisible = Visibility.Hidden;

                // Edge detection: a profile starts only when the pedal is pressed now and
                // lastPedalState was false. Example: pedal events false, true, true start one run;
                // false, true, false, true start two.
                if (PLC.PLC.Instance.Service.Safety.MiddlePedalPressed == true && StartButtonEnabled == true)
                {
                    // Manual mode blocks the pedal start. The start is queued on the dispatcher as
                    // a pedal start (fromPedal true).
                    if (lastPedalState != PLC.PLC.Instance.Service.Safety.MiddlePedalPressed && PLC.PLC.Instance.Service.Machine.ManualMode == false)
                    {
                        Application.Current.Dispatcher.InvokeAsync(() => ExecuteProfile(true, false));
                    }
                }
            }
            // Updated on every non-read-only call, including fault states. If the pedal is held
            // while an error clears, lastPedalState is already true, so no run starts until the
            // pedal is released and pressed again.
            lastPedalState = PLC.PLC.Instance.Service.Safety.MiddlePedalPressed;

            // The read-only branch returns before this line, so the two-hand indicator keeps its
            // last value there.
            TwoManVisible = PLC.PLC.Instance.Service.Safety.ModeTowHand == false ? Visibility.Hidden : Visibility.Visible;
        }

        /// <summary>
        /// Starts false, so the first pressed reading counts as an edge; in the constructor the
        /// start button is still off, so no run starts then.
        /// </summary>
        private bool lastPedalState = false;

        /// <summary>
        /// Info is shown while the alarm set has any entry. The quit button also needs a normal or
        /// critical count above zero, so an alarm set whose counts are both zero shows info without
        /// quit.
        /// </summary>
        private void AlarmController_AlarmStateChanged(object sender, EventArgs e)
        {
            if(PLC.PLC.Instance.Service.IsReadOnly == true)
            {
                AlarmInfoVisible = Visibility.Hidden;
                AlarmQuitVisible = Visibility.Hidden;
                return;
            }

            if (PLC.PLC.Instance.Service.AlarmController.AlarmSet.Count > 0)
            {
                AlarmInfoVisible = Visibility.Visible;

                if ((PLC.PLC.Instance.Service.AlarmController.AlarmCount > 0) || (PLC.PLC.Instance.Service.AlarmController.CriticalCount > 0))
                {
                    AlarmQuitVisible = Visibility.Visible;
                }
                else
                    AlarmQuitVisible = Visibility.Hidden;
            }
            else
            {
                AlarmInfoVisible = Visibility.Hidden;
                AlarmQuitVisible = Visibility.Hidden;
            }
        }

        public static GlobalMachineControlViewModel Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Each command getter builds a new RelayCommand with no CanExecute, so the commands are
        /// always executable. Enabling and disabling rely on the bound flags and on property change
        /// notifications.
        /// </summary>
        public RelayCommand SwitchOnCommand
        {
            get
            {
                return new RelayCommand(() => SwitchOn());
            }
        }

        public RelayCommand SwitchOffCommand
        {
            get
            {
                return new RelayCommand(() => SwitchOff());
            }
        }


        public RelayCommand SafetyErrAckCommand
        {
            get
            {
                return new RelayCommand(() => SafetyErrAck());
            }
        }


        public RelayCommand EmoQuitCommand
        {
            get
            {
                return new RelayCommand(() => EmoQuit());
            }
        }


        public RelayCommand ErrorAckCommand
        {
            get
            {
                return new RelayCommand(() => ErrorAck());
            }
        }

        public RelayCommand RunCommand
        {
            get
            {
                return new RelayCommand(() => Run());
            }
        }

        public RelayCommand StopCommand
        {
            get
            {
                return new RelayCommand(()=>Stop());
            }
        }

        public RelayCommand ShowAlarmCommand
        {
            get
            {
                return new RelayCommand(() => ShowAlarm());
            }
        }

        /// <summary>
        /// Refreshes the flags right away through a self-call with null event data, instead of
        /// waiting for the PLC to report the stop.
        /// </summary>
        private void Stop()
        {
            PLC.PLC.Instance.Service.Machine.StopProcess();
            Machine_MachineStateChanged(this, null);
        }

        /// <summary>
        /// The main window's DataContext must be a MainViewModel; the direct cast throws otherwise.
        /// </summary>
        private void Run()
        {
            MainViewModel vm = (MainViewModel)Application.Current.MainWindow.DataContext;

            // A drafting view must leave drafting before its profile is taken.
            if (vm.CurrentView is DraftingView)
            {
                DraftingView dV = (DraftingView)vm.CurrentView;
                dV.ViewModel.LeaveDrafting();
                SetProfile(dV.ViewModel.Profile);
            }

            // This check also runs for a drafting view. If its DataContext is a BaseViewModel,
            // that profile replaces the one set just above.
            if (vm.CurrentView != null)
            {
                if (vm.CurrentView is UserControl uc)
                {
                    if (uc.DataContext is BaseViewModel bvm)
                    {
                        SetProfile(bvm.Profile);
                    }
                }
            }

            // Profiles with the gripper off or not used switch to the automatic view before
            // starting.
            if(Profile != null && (Profile.BendSetup.IsGripperOff == true || Profile.BendSetup.IsNotUseGripper == true))
            {
                if(vm.CurrentView is not AutomaticView)
                {
                    vm.ShowAutomaticView();
                }
            }

            // A button start, so both pedal and panel flags are false.
            ExecuteProfile(false, false);
        }
        /// <summary>
        /// The execute service is started before the message is broadcast, and both receive the
        /// same start step. With no profile, nothing runs and only an error is logged.
        /// </summary>
        private void ExecuteProfile(bool fromPedal, bool fromPanel)
        {
            if(profile != null)
            {
                ExecuteProfileService.Default.Run(fromPedal, fromPanel, _startStep);
                Messenger.Default.Send(new StartProfileMessage(profile, _startStep));
            }
            else
            {
                logger.Error("Cannot execute profile, because its NULL");
            }
        }
        /// <summary>
        /// Sets the PLC switch-on flag, sends the machine statistics under the "statistic" series
        /// if they changed, then arms the alarm timer.
        /// </summary>
        private void SwitchOn()
        {
            PLC.PLC.Instance.Service.Machine.SwitchOn = true;

            Seltevik.Online.OnlineService.Default.SendTimeSeriesObjectIfChanged("statistic", PLC.PLC.Instance.Service.Machine.GetStatisticData());

            StartTimer();
        }
        /// <summary>
        /// Cancels a pending alarm popup along with switching off.
        /// </summary>
        private void SwitchOff()
        {
            PLC.PLC.Instance.Service.Machine.SwitchOn = false;
            StopTimer();
        }



        /// <summary>
        /// Pulses the acknowledge bit: true now, reset to false in a continuation after 500 ms.
        /// Clicks within that window each schedule their own reset.
        /// </summary>
        private void SafetyErrAck()
        {
            PLC.PLC.Instance.Service.Safety.ErrorAck = true;
            Task.Delay(500).ContinueWith(t => PLC.PLC.Instance.Service.Safety.ErrorAck = false);
        }

        /// <summary>
        /// When the PLC is not connected, this button disposes and reinitialises the PLC connection
        /// instead of pulsing EmoQuit.
        /// </summary>
        private void EmoQuit()
        {
            if(PLC.PLC.Instance.Service.IsConnected == true)
            {
                PLC.PLC.Instance.Service.Safety.EmoQuit = true;
                Task.Delay(500).ContinueWith(t => PLC.PLC.Instance.Service.Safety.EmoQuit = false);
            }
            else
            {
                logger.Information("(Re-)Connect with EMO button");
                PLC.PLC.Instance.Dispose();
                PLC.PLC.Instance.Initialize();
            }
        }

        /// <summary>
        /// Same pattern as EmoQuit: pulse QuitAllError for 500 ms when connected, otherwise dispose
        /// and reinitialise the PLC connection.
        /// </summary>
        private void ErrorAck()
        {
            if(PLC.PLC.Instance.Service.IsConnected == true)
            {
                PLC.PLC.Instance.Service.Machine.QuitAllError = true;
                Task.Delay(500).ContinueWith(t => PLC.PLC.Instance.Service.Machine.QuitAllError = false);
            }
            else
            {
                logger.Information("(Re-)Connect with Error-Ack button");
                PLC.PLC.Instance.Dispose();
                PLC.PLC.Instance.Initialize();
            }

        }

        /// <summary>
        /// Modal: ShowDialog blocks the caller until the user closes the alarm dialog.
        /// </summary>
        private void ShowAlarm()
        {
            Window window = DialogService.CreateDialog(App.GetLocString("caption_Alarms"), new AlarmDialogView(), new AlarmDialogViewModel(), DialogButtonsType.Cancel);
            window.ShowDialog();
        }

        /// <summary>
        /// Converts a one-based step to the zero-based _startStep, clamped at 0. Example: step 3
        /// gives _startStep 2 and StepString "3"; step 0 or 1 gives _startStep 0 and an empty
        /// string.
        /// </summary>
        public void SetStep(int step)
        {
            _startStep = step - 1;
            if(_startStep < 0)
                _startStep = 0;

            if (step <= 1)
            {
                StepString = "";
                StepVisible = Visibility.Hidden;
            }
            else
            {
                StepString = step.ToString();
                StepVisible = Visibility.Hidden;
            }
        }
    }
}
