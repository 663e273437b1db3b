using System;
using System.Windows;
using Seltevik.App.Core;
using Seltevik.App.Messages;
using Seltevik.App.Views.Dialogs;
using Seltevik.PLC;
using Seltevik.PLC.CLI;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Serilog;

namespace Seltevik.App.ViewModels.Dialogs;

public class AutomaticFinishedDialogViewModel : DialogViewModel
{
    /// <summary>
    ///     The button text.
    /// </summary>
    public string ButtonContent
    {
        get;
        set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
                return;
            field = value;
            RaisePropertyChanged(nameof(ButtonContent));
        }
    } = string.Empty;

    /// <summary>
    ///     To control the reset command of the gripper only with the gripper.<br />
    ///     With the finger is automatically moved to the reference position.
    /// </summary>
    public bool IsGripper
    {
        get;
        set
        {
            if (field == value)
                return;
            field = value;
            // Bindings re-read the command after the mode changes.
            RaisePropertyChanged(nameof(OpenGripperCommand));
            RaisePropertyChanged(nameof(IsGripper));
        }
    }

    public AutomaticFinishedDialogViewModel()
    {
        DialogButtonsType = DialogButtonsType.Cancel;
    }

    /// <summary>
    ///     The method binding command <see cref="OpenGripperCommand" />.
    /// </summary>
    public RelayCommand OpenGripperCommand
        => new(OpenGripper, keepTargetAlive: false);

    /// <summary>
    ///     Reset gripper finger in reference position.
    /// </summary>
    private void OpenGripper()
    {
        // Without a gripper, the same button closes the dialog instead of sending a command.
        if (IsGripper)
            PLC.PLC.Instance.Service.CommandController.ExecuteCommand(new CommandGripperOpen(), 1000);

        else
            CloseWindow();
    }

    /// <summary>
    ///     Closes the window for the automatic bending is finished.
    /// </summary>
    private void CloseWindow()
    {
        var allWindows = Application.Current.Windows;
        // Every open window hosting this view is closed, not only the one bound to this view
        // model.
        foreach (Window window in allWindows)
            if (window.Content is AutomaticFinishedDialogView)
                window.Close();
    }
}
