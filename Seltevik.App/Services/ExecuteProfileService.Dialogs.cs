/*
 * Shows the modal dialogs of an automatic run on the WPF dispatcher and turns their results into
 * machine actions. ShowStartDialog blocks the caller through Invoke, while the other dialogs are
 * queued with InvokeAsync and return at once. When a dialog is not confirmed, the process is
 * stopped. A confirmed safety fault pulses the error acknowledge, and a restart request sends a
 * new execute message. The _startDialogOpen and _alarmDialogOpen flags let the PLC event handlers
 * close the start dialog once the process runs, and keep alarm dialogs from stacking.
 */
using System.Windows;
using Seltevik.App.Core;
using Seltevik.App.Messages;
using Seltevik.App.ViewModels.Dialogs;
using Seltevik.App.Views.Dialogs;
using GalaSoft.MvvmLight.Messaging;

namespace Seltevik.App.Services;

// the dialogs of an automatic run
public partial class ExecuteProfileService
{
    private void ShowStartDialog()
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            var setup = Profile.BendSetup;
            var viewModel = new StartAutomaticDialogViewModel
            {
                ProfileName = Profile.ProfileName,
                SheetSize = $"{Profile.DisplayProfileWidth:0.0} x {Profile.DisplayProfileLength:0.0} {Profile.Unit}",
                SmallImage = Profile.SmallImage,
                GripperState = setup.IsUseGripper ? App.GetLocString("label_On") : App.GetLocString("label_Off"),
                TableState = setup.IsUseTable ? App.GetLocString("label_On") : App.GetLocString("label_Off"),
                CuttingState = setup.IsCutting ? App.GetLocString("label_On") : App.GetLocString("label_Off"),
                ProductionCounter = string.Format(App.GetLocString("txt_Pieces2"), _productionCounter),
                ColorMessage = string.Empty,
                StartEnabled = true
            };
            // The flag stays true while the modal is open, so the processing-state handler knows
            // to close the dialog when the run begins.
            _startDialogOpen = true;
            var result = DialogService.ShowDialog(Profile.ProfileName, new StartAutomaticDialogView(), viewModel, DialogButtonsType.Cancel);
            _startDialogOpen = false;
            // When the dialog closes without true, the process is stopped only if it has not
            // started. If the dialog was closed because the run began, IsRunning is already set
            // and the run goes on.
            if (!Equals(result, true) && !IsRunning)
            {
                logger.Information("Start of profile {0} cancelled", Profile.ProfileName);
                IsStartup = false;
                _service.Machine.StopProcess();
            }
        });
    }

    private void ShowUserActionDialog(int action, bool isEnd)
    {
        Application.Current.Dispatcher.InvokeAsync(() =>
        {
            string text = isEnd ? App.GetLocString("txt_InfoRemoveSheetFromGripper") : App.GetLocString("txt_" + (DisplayStep)action);
            using var viewModel = new UserActionDialogViewModel(text, Profile.BendSetup.IsUseGripper, Profile.BendSetup.IsUseTable);
            viewModel.IsProcessEnd = isEnd;
            viewModel.ProductionCounter = string.Format(App.GetLocString("txt_Pieces2"), _productionCounter);
            var result = DialogService.ShowDialog(Profile.ProfileName, new UserActionDialogView(), viewModel, DialogButtonsType.Cancel);
            // This answers the PLC's waiting user action, with the flag set when the dialog was
            // not confirmed.
            _commandController.CommandFinished(!Equals(result, true));
            if (!Equals(result, true))
                _service.Machine.StopProcess();
            else if (viewModel.IsRestart)
                Messenger.Default.Send(new ProcessExecuteMessage(Profile));
        });
    }

    private void ShowSafetyFaultDialog()
    {
        Application.Current.Dispatcher.InvokeAsync(() =>
        {
            using var viewModel = new SafetyFaultDialogViewModel
            {
                InfoText = App.GetLocString("txt_MachineSafetyStop"),
                Message = Profile.ProfileName
            };
            var window = DialogService.CreateDialog(Profile.ProfileName, new SafetyFaultDialogView(), viewModel, DialogButtonsType.None);
            if (window.ShowDialog() == true)
            {
                // The acknowledge is held for 500 ms and then reset on a continuation, which gives
                // the PLC a pulse.
                _service.Safety.ErrorAck = true;
                Task.Delay(500).ContinueWith(t => _service.Safety.ErrorAck = false);
            }
            else
            {
                _service.Machine.StopProcess();
            }
        });
    }

    private void ShowAlarmDialog()
    {
        // The flag is set before queuing, so alarm events that arrive before the dialog appears do
        // not queue a second one.
        _alarmDialogOpen = true;
        Application.Current.Dispatcher.InvokeAsync(() =>
        {
            var window = DialogService.CreateDialog(App.GetLocString("caption_Alarms"), new AlarmDialogView(), new AlarmDialogViewModel(), DialogButtonsType.Cancel);
            window.ShowDialog();
            // The flag is cleared only after the modal closes.
            _alarmDialogOpen = false;
        });
    }

    private void ShowFinishedDialog()
    {
        Application.Current.Dispatcher.InvokeAsync(() =>
        {
            var viewModel = new AutomaticFinishedDialogViewModel
            {
                IsGripper = Profile.BendSetup.IsUseGripper,
                ButtonContent = App.GetLocString("label_OpenGripper")
            };
            DialogService.ShowDialog(Profile.ProfileName, new AutomaticFinishedDialogView(), viewModel, DialogButtonsType.Cancel);
        });
    }

    private void CloseDialogs()
    {
        // Broadcasts the close request on the UI thread. The run-start handler uses it while the
        // start dialog is open.
        Application.Current.Dispatcher.InvokeAsync(() => Messenger.Default.Send(new CloseDialogMessage(true)));
    }
}
