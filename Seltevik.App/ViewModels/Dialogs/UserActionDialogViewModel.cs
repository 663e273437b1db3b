/*
 * Backs a modal dialog that asks the operator to act and then continue. The constructor takes the
 * info text and whether the gripper and the tilting table are used, sets the initial flags, and
 * subscribes to four events on the shared PLC services; Dispose removes them, so it must be called
 * once the dialog is done. Gripper finger changes and the process-end flag drive EnableContinue,
 * while the machine entering automatic mode or a middle-pedal press closes the dialog on the UI
 * thread. CloseWindow, which every close path here uses, sets a true result, and IsRestart and
 * IsCloseFromPedal tell the caller which path was taken.
 */
using Seltevik.App.Core;
using Seltevik.PLC;
using Seltevik.PLC.Data;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Windows;

namespace Seltevik.App.ViewModels.Dialogs
{
    /// <summary>
    /// Informationsfenster ViewModel.
    /// </summary>
    public class UserActionDialogViewModel : DialogViewModel, IDisposable
    {
        private string? infoText;
        private string? message;
        private bool isUseGripper;
        private bool isUseTable;
        private bool isCloseFromPedal;
        /// <summary>
        /// These two start as empty strings, while the other string fields start as null.
        /// </summary>
        private string? productionCounter = string.Empty;
        private string? processingTime = string.Empty;
        private bool _isProcessEnd;
        private bool restartVisible;
        private bool isRestart;
        private bool enableContinue;

        /// <summary>
        /// Informationstext
        /// </summary>
        public string? InfoText
        {
            get => infoText;
            set
            {

                // Ordinal comparison; assigning an equal string, or null over null, raises
                // nothing.
                if (string.Equals(infoText, value, StringComparison.Ordinal))
                    return;
                infoText = value;
                RaisePropertyChanged(nameof(InfoText));
            }
        }

        /// <summary>
        /// Informationstext in Baumform
        /// </summary>
        public string? Message
        {
            get => message;
            set
            {
                if (string.Equals(message, value, StringComparison.Ordinal))
                    return;
                message = value;
                RaisePropertyChanged(nameof(Message));
            }
        }

        /// <summary>
        /// Ist Greifer verwendung
        /// </summary>
        public bool IsUseGripper
        {
            get => isUseGripper;
            set
            {
                if (isUseGripper == value)
                    return;
                isUseGripper = value;
                RaisePropertyChanged(nameof(IsUseGripper));
            }
        }

        /// <summary>
        /// Ist automatische Aufnahme von dem Kipptisch verwendung
        /// </summary>
        public bool IsUseTable
        {
            get => isUseTable;
            set
            {
                if (isUseTable == value)
                    return;
                isUseTable = value;
                RaisePropertyChanged(nameof(IsUseTable));
            }
        }

        /// <summary>
        /// Ist von Fußschalter pressen Schließen
        /// </summary>
        public bool IsCloseFromPedal
        {
            get => isCloseFromPedal;
            set
            {
                if (isCloseFromPedal == value)
                    return;
                isCloseFromPedal = value;
                RaisePropertyChanged(nameof(IsCloseFromPedal));
            }
        }

        /// <summary>
        /// Ist von Neu starten
        /// </summary>
        public bool IsRestart
        {
            get => isRestart;
            set
            {
                if (isRestart == value)
                    return;
                isRestart = value;
                RaisePropertyChanged(nameof(IsRestart));
            }
        }

        /// <summary>
        /// Anzeige von Produktions Zähler.
        /// </summary>
        public string? ProductionCounter
        {
            get { return this.productionCounter; }
            set
            {
                if (string.Equals(productionCounter, value, StringComparison.Ordinal))
                    return;
                productionCounter = value;
                RaisePropertyChanged(nameof(ProductionCounter));
            }
        }

        /// <summary>
        /// Anzeige von Bearbeitung Zeit.
        /// </summary>
        public string? ProcessingTime
        {
            get { return this.processingTime; }
            set
            {
                if (string.Equals(processingTime, value, StringComparison.Ordinal))
                    return;
                processingTime = value;
                RaisePropertyChanged(nameof(ProcessingTime));
            }
        }

        /// <summary>
        /// Ist maschine Schnittfertig
        /// </summary>
        public bool IsProcessEnd
        {
            get => _isProcessEnd;
            set
            {
                if (_isProcessEnd == value)
                    return;
                _isProcessEnd = value;
                // RestartVisible is computed from this flag, so its change is announced too.
                RaisePropertyChanged(nameof(RestartVisible));
                RaisePropertyChanged(nameof(IsProcessEnd));

                // Reaching the process end enables Continue; turning the flag off again does not
                // disable it here.
                if (_isProcessEnd == true && EnableContinue == false)
                    EnableContinue = true;
            }
        }

        /// <summary>
        /// Wenn die Schnitt fertig ist, wird die Neu STARTEN schaltfläche sichtbar.
        /// </summary>
        public Visibility RestartVisible
        {
            get
            {
                return IsProcessEnd ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Fortfahren schaltfläche wird Aktivieren.
        /// </summary>
        public bool EnableContinue
        {
            get => enableContinue;
            set
            {
                if (enableContinue == value)
                    return;
                enableContinue = value;
                RaisePropertyChanged(nameof(EnableContinue));
            }
        }
        public UserActionDialogViewModel(string text, bool useGripper, bool useTable)
        {
            IsUseGripper = useGripper;
            IsUseTable = useTable;
            // Continue starts disabled only when the gripper is used without the table: (true,
            // false) gives false, while (true, true) and (false, either) give true.
            EnableContinue = !(useGripper && !useTable);
            InfoText = text;
            DialogButtonsType = DialogButtonsType.Cancel;
            ReturnValue = false;
            IsCloseFromPedal = false;
            // These three match the field defaults, so their setters return early and raise
            // nothing.
            IsProcessEnd = false;
            IsRestart = false;

            // The PLC services outlive the dialog, and these handlers keep this instance
            // referenced until Dispose detaches them.
            PLC.PLC.Instance.Service.Safety.SafetyStateChanged += Safety_SafetyStateChanged;
            PLC.PLC.Instance.Service.Clamping.ClampingStateChanged += Clamping_ClampingStateChanged;
            PLC.PLC.Instance.Service.Gripper.GripperStateChanged += Gripper_GripperStateChanged;
            PLC.PLC.Instance.Service.Machine.MachineStateChanged += Machine_MachineStateChanged;
        }

        /// <summary>
        /// Wenn die Maschine auf Automatik geschaltet wird,
        /// wird der Machine-Assistent automatisch geschlossen, 
        /// um das Weiterfahren zu ermöglichen.
        /// </summary>
        private void Machine_MachineStateChanged(object? sender, MachineStateChangedEventArgs e)
        {
            var state = e.StateData;

            // Closes only when automatic is both running and started, Continue is enabled, and the
            // process has not ended. The close is queued on the UI dispatcher because CloseWindow
            // touches WPF windows.
            if (state.AutomaticRunning && state.StartAutomatic && EnableContinue && IsProcessEnd == false)
                Application.Current.Dispatcher.InvokeAsync(() => CloseWindow());
        }

        private void Gripper_GripperStateChanged(object? sender, GripperStateChangedEventArgs e)
        {
            // The first branch is tried only while Continue is off: it enables Continue on a
            // finger toggle if closing is not required or the finger is closed. Otherwise, a
            // required close with the finger open disables it. Example: toggled, must close, open
            // and not closed, with Continue off, fails the first test and passes the second, so
            // Continue stays false.
            if (EnableContinue == false && e.GripperState.FingerToggled && (e.GripperState.FingerMustClose == false || e.GripperState.FingerClosed))
                EnableContinue = true;
            else if (e.GripperState.FingerMustClose && e.GripperState.FingerOpen)
                EnableContinue = false;
        }

        private void Clamping_ClampingStateChanged(object? sender, ClampingStateChangedEventArgs e)
        {
        }

        /// <summary>
        /// Ist bei Fußschalter gedrückt wird die Werkzeugbestückung, schließen.
        /// </summary>
        private void Safety_SafetyStateChanged(object? sender, EventArgs e)
        {
            // Closes on the middle pedal when the gripper is not used, when the process has ended,
            // or when the finger must close, is closed and the clamp's actual position is below
            // 45. Any other pedal press is ignored.
            if (PLC.PLC.Instance.Service.Safety.MiddlePedalPressed
                && (!IsUseGripper || IsProcessEnd || (PLC.PLC.Instance.Service.Gripper.GripperState.FingerMustClose && PLC.PLC.Instance.Service.Gripper.GripperState.FingerClosed && PLC.PLC.Instance.Service.Clamping.ClampingState.ActualPosition < 45)))
            {
                // The close is only queued, so IsCloseFromPedal is set on the next line before the
                // window has closed. The flag is set whether or not a matching window exists.
                Application.Current.Dispatcher.InvokeAsync(() => CloseWindow());
                IsCloseFromPedal = true;
            }
        }

        /// <summary>
        /// Detaches all four handlers subscribed in the constructor; without this, the shared PLC
        /// services keep raising events into this instance.
        /// </summary>
        public void Dispose()
        {
            PLC.PLC.Instance.Service.Safety.SafetyStateChanged -= Safety_SafetyStateChanged;
            PLC.PLC.Instance.Service.Clamping.ClampingStateChanged -= Clamping_ClampingStateChanged;
            PLC.PLC.Instance.Service.Gripper.GripperStateChanged -= Gripper_GripperStateChanged;
            PLC.PLC.Instance.Service.Machine.MachineStateChanged -= Machine_MachineStateChanged;
        }

        #region RelayCommands

        public RelayCommand ContinueCommand => new(Continue);

        private void Continue()
        {
            CloseWindow();
        }

        public RelayCommand RestartCommand => new(Restart);

        /// <summary>
        /// The flag is set before closing, so whoever reads the view model after the dialog returns
        /// sees the restart request.
        /// </summary>
        private void Restart()
        {
            IsRestart = true;
            CloseWindow();
        }

        #endregion RelayCommands

        /// <summary>
        /// Closes the user action window with a positive result.
        /// </summary>
        private void CloseWindow()
        {
            // Matches by view type, so every open UserActionDialogView closes with a true result.
            // Setting DialogResult requires a window opened with ShowDialog; otherwise WPF throws.
            foreach (Window window in Application.Current.Windows)
            {
                if (window.Content is Views.Dialogs.UserActionDialogView)
                {
                    ReturnValue = true;
                    window.DialogResult = true;
                    window.Close();
                }
            }
        }
    }
}
