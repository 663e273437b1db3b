/*
 * Drives a toast that shows a localized message and three pedal captions while a running,
 * non-automatic process waits for pedal input. Each ProcessingStateChanged event from the PLC
 * command controller either hides the toast or passes the status data to SetInfoMessage.
 * SetInfoMessage resets the texts, then picks one case by priority: clamping, then bending,
 * cutting, and finally the process module on pedal 2. It sets the texts and the visibility to
 * match. Setters raise PropertyChanged only when the value actually changes.
 */
using System;
using Seltevik.Localization;
using Seltevik.PLC;
using Seltevik.PLC.CLI;
using Seltevik.PLC.Data;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Windows;

namespace Seltevik.App.ViewModels.Controls
{
    /// <summary>
    /// Hint Command Ready indicator
    /// </summary>
    internal class ProcessInfoMessageToastViewModel : ViewModelBase
    {
        private Visibility isVisible;
        private string infoMessage = "";
        private string pedal1caption = "";
        private string pedal2caption = "";
        private string pedal3caption = "";

        public Visibility IsVisible
        {
            get => isVisible;
            set
            {
                if (isVisible == value)
                    return;

                isVisible = value;
                RaisePropertyChanged(nameof(IsVisible));
            }
        }

        public string InfoMessage
        {
            get => infoMessage;
            set
            {
                if (string.Equals(infoMessage, value, StringComparison.Ordinal))
                    return;

                infoMessage = value;
                RaisePropertyChanged(nameof(InfoMessage));
            }
        }

        public string Pedal1Caption
        {
            get => pedal1caption;
            set
            {
                if (string.Equals(pedal1caption, value, StringComparison.Ordinal))
                    return;

                pedal1caption = value;
                RaisePropertyChanged(nameof(Pedal1Caption));
            }
        }

        public string Pedal2Caption
        {
            get => pedal2caption;
            set
            {
                if (string.Equals(pedal2caption, value, StringComparison.Ordinal))
                    return;

                pedal2caption = value;
                RaisePropertyChanged(nameof(Pedal2Caption));
            }
        }

        public string Pedal3Caption
        {
            get => pedal3caption;
            set
            {
                if (string.Equals(pedal3caption, value, StringComparison.Ordinal))
                    return;

                pedal3caption = value;
                RaisePropertyChanged(nameof(Pedal3Caption));
            }
        }
        /// <summary>
        /// A new RelayCommand is created on every read of this property.
        /// </summary>
        public RelayCommand HideCommand => new RelayCommand(Hide);


        public ProcessInfoMessageToastViewModel()
        {
            // The toast starts hidden until a qualifying processing state arrives.
            IsVisible = Visibility.Hidden;
            PLC.PLC.Instance.Service.CommandController.ProcessingStateChanged += CommandController_ProcessingStateChanged;
        }

        private void CommandController_ProcessingStateChanged(object sender, ProcessingStateChangedEventArgs e)
        {
            // Info is shown only for a running, non-automatic process where some pedal is assigned
            // to a module or safety mode is active; any other state, including a stopped or
            // automatic run, hides the toast.
            if (e.StateData.IsRunning && !e.StateData.IsAutomatic && (e.StateData.ModulPedal1 != MachineModule.module_none || e.StateData.ModulPedal2 != MachineModule.module_none || e.StateData.ModulPedal3 != MachineModule.module_none || e.StateData.IsSafetyMode))
            {
                SetInfoMessage(e.StateData);
            }
            else
            {
                Hide();
            }
        }

        private void Hide()
        {
            IsVisible = Visibility.Hidden;
        }
        private void SetInfoMessage(ProcessStatusData data)
        {
            // Every call starts from no message and "-" on each pedal, so captions from an earlier
            // state never carry over.
            InfoMessage = "";
            Pedal1Caption = "-";
            Pedal2Caption = "-";
            Pedal3Caption = "-";

            // A pending clamping command takes priority over the bending, cutting and pedal-2
            // cases.
            if (data.ClampingCommand != CommandID.nop)
            {
                CommandID cmd = data.ClampingCommand;
                switch (cmd)
                {
                    // Clamping by pedal labels only pedal 2, while close and idle label pedals 1–3
                    // as close, acknowledge and open.
                    case CommandID.clamping_pedal:
                        InfoMessage = App.GetLocString("txt_InfoCloseClamping");
                        Pedal2Caption = App.GetLocString("txt_InfoPedalTap");
                        break;
                    case CommandID.clamping_close:
                    case CommandID.clamping_idle:
                        InfoMessage = App.GetLocString("txt_InfoCloseClamping");
                        Pedal1Caption = App.GetLocString("txt_InfoPedalClose");
                        Pedal2Caption = App.GetLocString("txt_InfoPedalAck");
                        Pedal3Caption = App.GetLocString("txt_InfoPedalOpen");
                        break;

                }

                // Any other clamping command leaves InfoMessage empty, which hides the toast.
                IsVisible = InfoMessage == "" ? Visibility.Hidden : Visibility.Visible;
            }
            else
            {
                // A bend start prompt appears when a lower or upper bend command is set without
                // automatic-start safety mode. It also appears when a lower move-bend waits, the
                // upper safety mode is not automatic and no acknowledgement remains. For example,
                // a set LowerBendingCommand with SafetyModeLowerBend other than safety_auto_start
                // shows the start-bend prompt.
                if ((data.LowerBendingCommand != CommandID.nop && data.SafetyModeLowerBend != SafetyMode.safety_auto_start) || (data.UpperBendingCommand != CommandID.nop && data.SafetyModeUpperBend != SafetyMode.safety_auto_start) || (data.LowerBendingCommand == CommandID.bending_move_bend && data.SafetyModeUpperBend != SafetyMode.safety_auto_start && !data.RemainingAck))
                {
                    InfoMessage = App.GetLocString("txt_InfoStartBendWithPedal");
                    Pedal2Caption = App.GetLocString("txt_InfoPedalStart");
                    IsVisible = Visibility.Visible;
                }
                else if(data.CutterCommand == CommandID.cutter_cut && data.SafetyModeCutting != SafetyMode.safety_auto_start)
                {
                    // The cutting case is reached only when no bending prompt applies: a cut
                    // command without automatic-start safety asks for a pedal start.
                    InfoMessage = App.GetLocString("txt_InfoStartCutWithPedal");
                    Pedal2Caption = App.GetLocString("txt_InfoPedalStart");
                    IsVisible = Visibility.Visible;
                }
                else if(data.ModulPedal2 == MachineModule.module_process)
                {
                    // With pedal 2 on the process module, the pending command selects which of
                    // three messages is shown, and pedal 2 is labelled acknowledge in every case.
                    if (data.PendingCommand == CommandID.clamping_pedal)
                    {
                        InfoMessage = App.GetLocString("txt_InfoTakeSheetByHand");
                    }
                    else if (data.PendingCommand == CommandID.table_move)
                    {
                        InfoMessage = App.GetLocString("txt_InfoRemoveSheetFromGripper");
                    }
                    else
                    {
                        InfoMessage = App.GetLocString("txt_InfoContinueWithPedal");
                    }
                    Pedal2Caption = App.GetLocString("txt_InfoPedalAck");
                    IsVisible = Visibility.Visible;
                }
                else
                {
                    // When no case matches the toast hides, and the captions stay at their reset
                    // "-" values.
                    IsVisible = Visibility.Hidden;
                }
            }
        }
        
    }
}
