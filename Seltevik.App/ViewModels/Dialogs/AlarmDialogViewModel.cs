using System.Collections.ObjectModel;
using System.Windows;
using Seltevik.App.Core;
using Seltevik.App.Messages;
using Seltevik.App.Views.Dialogs;
using Seltevik.PLC;
using Seltevik.PLC.Data;
using Seltevik.PLC.Properties;
using Seltevik.Config;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Serilog;
using System;
using System.Threading.Tasks;

namespace Seltevik.App.ViewModels.Dialogs;

/// <summary>
/// Shows the alarms currently held by the PLC alarm controller, keeps the list in step with
/// AlarmStateChanged, and closes itself once the controller's alarm set is empty.
/// </summary>
public class AlarmDialogViewModel : DialogViewModel
{
    /// <summary>
    ///     The list of alarms present.
    /// </summary>
    public ObservableCollection<AlarmItem> Alarms
    {
        get;
        private set
        {
            if (Equals(field, value))
                return;
            field = value;
            RaisePropertyChanged(nameof(Alarms));
        }
    } = null!;

    /// <summary>
    ///     For the object <see cref="AlarmDialogView" />.<br />
    ///     The serial number and machine number.
    /// </summary>
    public string Serial
    {
        get;
        set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
                return;
            field = value;
            RaisePropertyChanged(nameof(Serial));
        }
    } = string.Empty;

    public AlarmDialogViewModel()
    {
        DialogButtonsType = DialogButtonsType.Cancel;

        Alarms = [];
        // Seeds the list with alarms that already exist, so the dialog is not empty until the next
        // state change.
        PLC.PLC.Instance.Service.AlarmController.AlarmSet.ForEach(a => Alarms.Add(a));
        PLC.PLC.Instance.Service.AlarmController.AlarmStateChanged += AlarmController_AlarmStateChanged;

        // Example: serial 1234, variant A and PLC version 2 give "[FENNEVIO: 1234/A/v2]".
        Serial = "[FENNEVIO: " + MachineConfigService.Instance.ConfigData.General.SerialNumber + "/" + MachineConfigService.Instance.ConfigData.General.MachineVariant + "/v" + PLC.PLC.Instance.Service.PLC_VERSION + "]";
    }

    /// <summary>
    ///     Closes the dialog window.
    /// </summary>
    private void CloseWindow()
    {
        // Closes every open window hosting an AlarmDialogView, not only the one bound to this
        // instance.
        var allWindows = Application.Current.Windows;
        foreach (Window window in allWindows)
            if (window.Content is AlarmDialogView)
                window.Close();
    }

    /// <summary>
    ///     Update the alarms.
    /// </summary>
    private void UpdateAlarm()
    {
        // Rebuilds the whole list from the controller rather than applying a difference, so
        // removed and added alarms are both covered.
        Alarms.Clear();
        PLC.PLC.Instance.Service.AlarmController.AlarmSet.ForEach(a => Alarms.Add(a));
    }

    /// <summary>
    ///     Check the alarm state.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void AlarmController_AlarmStateChanged(object sender, EventArgs e)
    {
        // Both branches go through the dispatcher, so the bound collection and the dialog are
        // touched only on the UI thread, whatever thread raises the event.
        if (PLC.PLC.Instance.Service.AlarmController.AlarmSet.Count == 0)
        {
            App.Current.Dispatcher.InvokeAsync(() => CloseDialog(new CloseDialogMessage(true)));
        }
        else
        {
            App.Current.Dispatcher.InvokeAsync(() => UpdateAlarm());
        }
    }

    /// <summary>
    ///     The method binding command <see cref="SafetyErrAckCommand" />.
    /// </summary>
    public RelayCommand SafetyErrAckCommand => new(SafetyErrAck, false);

    /// <summary>
    ///     The method binding command <see cref="EmoQuitCommand" />.
    /// </summary>
    public RelayCommand EmoQuitCommand => new(EmoQuit, false);

    /// <summary>
    ///     The method binding command <see cref="ErrorAckCommand" />.
    /// </summary>
    public RelayCommand ErrorAckCommand => new(ErrorAck, false);

    /// <summary>
    ///     Quit of safety errors.
    /// </summary>
    private void SafetyErrAck()
    {
        // Pulses the flag: it is set now and reset after about 500 ms on a thread-pool
        // continuation, not on the UI thread.
        PLC.PLC.Instance.Service.Safety.ErrorAck = true;
        Task.Delay(500).ContinueWith(t => PLC.PLC.Instance.Service.Safety.ErrorAck = false);
    }

    /// <summary>
    ///     Quit of EMO state or connection.
    /// </summary>
    private void EmoQuit()
    {
        // Without a connection the acknowledge flag cannot reach the PLC, so the button disposes
        // and re-initialises the PLC instance instead.
        if (PLC.PLC.Instance.Service.IsConnected)
        {
            PLC.PLC.Instance.Service.Safety.EmoQuit = true;
            Task.Delay(500).ContinueWith(t => PLC.PLC.Instance.Service.Safety.EmoQuit = false);
        }
        else
        {
            PLC.PLC.Instance.Dispose();
            PLC.PLC.Instance.Initialize();
        }
    }

    /// <summary>
    ///     Quit of all the errors.
    /// </summary>
    private void ErrorAck()
    {
        if (PLC.PLC.Instance.Service.IsConnected)
        {
            PLC.PLC.Instance.Service.Machine.QuitAllError = true;
            Task.Delay(500).ContinueWith(t => PLC.PLC.Instance.Service.Machine.QuitAllError = false);
        }
        else
        {
            PLC.PLC.Instance.Dispose();
            PLC.PLC.Instance.Initialize();
        }
    }
}
