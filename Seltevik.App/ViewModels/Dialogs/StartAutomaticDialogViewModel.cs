/*
 * Backs the dialog that prepares and starts automatic operation. Most members are text and flag
 * properties that callers set with machine status, each notifying only on a change, and the
 * constructor seeds the status texts with German defaults. BendCorrection moves in whole steps
 * between -5 and 5 through the Add and Sub commands. GlobalOverride is the one property tied to
 * the PLC: setting it writes through to the machine service, while the constructor and Refresh
 * pull the machine's value into the backing field without writing it back, so Refresh is what
 * picks up changes made elsewhere.
 */
using Seltevik.App.Core;
using Seltevik.App.Services;
using Seltevik.Config;
using Seltevik.PLC;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Windows;

namespace Seltevik.App.ViewModels.Dialogs
{
    public class StartAutomaticDialogViewModel : DialogViewModel
    {
        /// <summary>
        /// String fields start as null. The constructor fills the status texts, while sheetSize,
        /// smallImage, colorMessage and productionCounter stay null until something assigns them.
        /// </summary>
        private string? clampingState;
        private string? fingerState;
        private string? gripperState;
        private string? tableState;
        private string? msg;
        private string? cuttingState;
        private string? gripperCaption;
        private string? profileName;
        private string? sheetSize;
        private string? smallImage;
        private bool startEnabled;
        private bool isError;
        private string? colorMessage;
        private string? productionCounter;
        /// <summary>
        /// Defaults to Visibility.Visible, the enum's zero value, until something assigns it.
        /// </summary>
        private Visibility bendCorrectionVisible;
        private double bendCorrection;

        /// <summary>
        /// Status der Spannung als Text.
        /// </summary>
        public string? ClampingState
        {
            get => clampingState;
            set
            {
                // Ordinal comparison, so a difference in case counts as a change; two nulls
                // compare equal, so assigning null again raises nothing.
                if (string.Equals(clampingState, value, StringComparison.Ordinal))
                    return;
                clampingState = value;
                RaisePropertyChanged(nameof(ClampingState));
            }
        }

        /// <summary>
        /// Status der Finger als Text.
        /// </summary>
        public string? FingerState
        {
            get => fingerState;
            set
            {
                if (string.Equals(fingerState, value, StringComparison.Ordinal))
                    return;
                fingerState = value;
                RaisePropertyChanged(nameof(FingerState));
            }
        }

        /// <summary>
        /// Status des Greifers als Text.
        /// </summary>
        public string? GripperState
        {
            get => gripperState;
            set
            {
                if (string.Equals(gripperState, value, StringComparison.Ordinal))
                    return;
                gripperState = value;
                RaisePropertyChanged(nameof(GripperState));
            }
        }

        /// <summary>
        /// Status der Aufnahme von dem Kipptisch als Text.
        /// </summary>
        public string? TableState
        {
            get => tableState;
            set
            {
                if (string.Equals(tableState, value, StringComparison.Ordinal))
                    return;
                tableState = value;
                RaisePropertyChanged(nameof(TableState));
            }
        }

        /// <summary>
        /// Aktuelle Nachricht
        /// </summary>
        public string? Message
        {
            get => msg;
            set
            {
                if (string.Equals(msg, value, StringComparison.Ordinal))
                    return;
                msg = value;
                RaisePropertyChanged(nameof(Message));
            }
        }

        /// <summary>
        /// Status des Schnitts als Text.
        /// </summary>
        public string? CuttingState
        {
            get => cuttingState;
            set
            {
                if (string.Equals(cuttingState, value, StringComparison.Ordinal))
                    return;
                cuttingState = value;
                RaisePropertyChanged(nameof(CuttingState));
            }
        }

        public string? GripperCaption
        {
            get => gripperCaption;
            set
            {
                if (string.Equals(gripperCaption, value, StringComparison.Ordinal))
                    return;
                gripperCaption = value;
                RaisePropertyChanged(nameof(GripperCaption));
            }
        }

        /// <summary>
        /// Profilname wird angezeigt.
        /// </summary>
        public string? ProfileName
        {
            get => profileName;
            set
            {
                if (string.Equals(profileName, value, StringComparison.Ordinal))
                    return;
                profileName = value;
                RaisePropertyChanged(nameof(ProfileName));
            }
        }

        /// <summary>
        /// Größe des Bleches
        /// </summary>
        public string? SheetSize
        {
            get => sheetSize;
            set
            {
                if (string.Equals(sheetSize, value, StringComparison.Ordinal))
                    return;
                sheetSize = value;
                RaisePropertyChanged(nameof(SheetSize));
            }
        }

        /// <summary>
        /// Kleine Bild des Profils.
        /// </summary>
        public string? SmallImage
        {
            get => smallImage;
            set
            {
                if (string.Equals(smallImage, value, StringComparison.Ordinal))
                    return;
                smallImage = value;
                RaisePropertyChanged(nameof(SmallImage));
            }
        }

        /// <summary>
        /// Startknopf wird Aktiviert.
        /// </summary>
        public bool StartEnabled
        {
            get => startEnabled;

            set
            {
                if (startEnabled == value)
                    return;
                startEnabled = value;
                RaisePropertyChanged(nameof(StartEnabled));
            }

        }

        /// <summary>
        /// Wenn, es Probleme gibt, wird es angeziegt.
        /// </summary>
        public bool IsError
        {
            get => isError;
            set
            {
                if (isError == value)
                    return;
                isError = value;
                RaisePropertyChanged(nameof(IsError));
            }
        }

        public string? ColorMessage
        {
            get => colorMessage;
            set
            {
                if (string.Equals(colorMessage, value, StringComparison.Ordinal))
                    return;
                colorMessage = value;
                // ColorMessageVisible is derived from this value, so it is notified alongside it.
                RaisePropertyChanged(nameof(ColorMessageVisible));
                RaisePropertyChanged(nameof(ColorMessage));
            }
        }

        /// <summary>
        /// Die Anzeige der Wartung wird angezeigt.
        /// </summary>
        public Visibility ColorMessageVisible
        {
            get
            {
                // Only the empty string hides the message: null, which is the starting value,
                // yields Visible, just as "x" does.
                return ColorMessage == string.Empty ? Visibility.Hidden : Visibility.Visible;
            }
        }

        /// <summary>
        /// Sichtbarkeit des Schneiders.
        /// </summary>
        public Visibility EnableCutter
        {
            // Read from the shared configuration on every get. Nothing in this class raises
            // PropertyChanged for it, so a bound view keeps the value it last read.
            get => MachineConfigService.Instance.ConfigData.Cutter.EnableCutter ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Produktions Zähler als Text.
        /// </summary>
        public string? ProductionCounter
        {
            get => productionCounter;
            set
            {
                if (string.Equals(productionCounter, value, StringComparison.Ordinal))
                    return;
                productionCounter = value;
                RaisePropertyChanged(nameof(ProductionCounter));
            }
        }

        /// <summary>
        /// Sichtbarkeit der Schwungkorrektur.
        /// </summary>
        public Visibility BendCorrectionVisible
        {
            get => bendCorrectionVisible;
            set
            {
                if (bendCorrectionVisible == value)
                    return;
                bendCorrectionVisible = value;
                RaisePropertyChanged(nameof(BendCorrectionVisible));
            }
        }

        /// <summary>
        /// Die Schwungkorrektur für alle Schwünge.
        /// </summary>
        public double BendCorrection
        {
            get => bendCorrection;
            set
            {
                // Exact double comparison. Assigning the current value, such as the constructor's
                // 0 over the default 0, returns here without any notification.
                if (bendCorrection == value)
                    return;
                bendCorrection = value;
                // Notifying the command properties makes bindings read them again, which returns
                // fresh RelayCommand instances because both are built on every get.
                RaisePropertyChanged(nameof(AddCommand));
                RaisePropertyChanged(nameof(SubCommand));
                RaisePropertyChanged(nameof(BendCorrection));
            }
        }

        /// <summary>
        /// Mirror of the machine's override value. The constructor and Refresh write it directly,
        /// so syncing from the PLC does not send the value back.
        /// </summary>
        private double _globalOverride;

        public double GlobalOverride
        {
            get => _globalOverride;
            set
            {
                if (_globalOverride == value)
                    return;

                _globalOverride = value;
                RaisePropertyChanged(nameof(GlobalOverride));

                // The PLC is updated after the notification and only when the value differs, so
                // setting the same override again never reaches the machine.
                var machine = PLC.PLC.Instance.Service.Machine;

                machine.GlobalOverride = _globalOverride;
            }
        }

        public StartAutomaticDialogViewModel()
        {
            // These defaults are literal German strings rather than localized lookups, unlike the
            // counter text set by ClearCounterCommand.
            GripperCaption = "Greifer";
            CuttingState = "nicht aktiviert";
            ClampingState = "unbekannt";
            FingerState = "unbekannt";
            TableState = "unbekannt";
            GripperState = "unbekannt";
            Message = "Blech laden";
            ProfileName = "unbekannt";

            DialogButtonsType = DialogButtonsType.Cancel;

            BendCorrection = 0;

            // Bypasses the setter so the value just read from the machine is not written back to
            // it; the manual notification then updates bound views.
            _globalOverride = PLC.PLC.Instance.Service.Machine.GlobalOverride;
            RaisePropertyChanged(nameof(GlobalOverride));  // ViewModel Aktualisiert.
        }

        /// <summary>
        /// Re-reads the machine's override into the mirror and notifies, without writing to the
        /// PLC. It is needed whenever the override may have changed outside this dialog, because no
        /// PLC event is subscribed here.
        /// </summary>
        public void Refresh()
        {
            _globalOverride = PLC.PLC.Instance.Service.Machine.GlobalOverride;
            RaisePropertyChanged(nameof(GlobalOverride));  // ViewModel Aktualisiert.
        }

        public RelayCommand AddCommand => new(Add);

        /// <summary>
        /// Raises the correction by one while it is below 5: from 4 it goes to 5, and at 5 the call
        /// does nothing.
        /// </summary>
        private void Add()
        {
            if (BendCorrection < 5)
                BendCorrection += 1;
        }

        public RelayCommand SubCommand => new(Sub);
        /// <summary>
        /// Mirror of Add: from -4 it goes to -5, and at -5 nothing changes, which keeps integer
        /// steps within -5..5.
        /// </summary>
        private void Sub()
        {
            if (BendCorrection > -5)
                BendCorrection -= 1;
        }

        /// <summary>
        /// Clears the counter through the profile service, then sets the shown text locally instead
        /// of reading it back, passing 0 as the first argument of the localized template.
        /// </summary>
        public RelayCommand ClearCounterCommand => new(
            () =>
            {
                ExecuteProfileService.Default.ClearProductionCounter();
                ProductionCounter = string.Format(App.GetLocString("txt_Pieces2"), 0);
            });
    }
}
