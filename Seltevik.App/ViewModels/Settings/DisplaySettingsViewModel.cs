/*
 * Lets the user choose which screen the application uses. UsePrimaryDisplay reads and writes
 * AppConfig in the MachineConfigService singleton. ActiveDisplay keeps nothing between calls: each
 * read asks through the messenger for the stored display name and matches it against
 * Screen.AllScreens by DeviceName. A write sends the chosen name and its index as two messages.
 * The screen list is taken once in the constructor.
 */
using Seltevik.App.Core;
using Seltevik.App.Messages;
using Seltevik.Config;
using Seltevik.Core.Util;


using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;
using System.Linq;

using System.Windows;


namespace Seltevik.App.ViewModels.Settings
{
    public class DisplaySettingsViewModel : BaseViewModel
    {
        bool _usePrimaryDisplay;
        Screen _activeDisplay;
        public bool UsePrimaryDisplay
        {
            get
            {
                // The cached field is refreshed from config on every read, so the setter's
                // early-return check compares against the last value read, not a value this class
                // stored itself.
                _usePrimaryDisplay = MachineConfigService.Instance.ConfigData.AppConfig.UsePrimaryDisplay;
                return _usePrimaryDisplay;
            }
            set
            {
                if (_usePrimaryDisplay == value) return;
                var oldValue = UsePrimaryDisplay;

                MachineConfigService.Instance.ConfigData.AppConfig.UsePrimaryDisplay = value;
                // Whether the flag is turned on or off, the active display is reset to
                // Screen.PrimaryScreen. That runs the ActiveDisplay setter, which sends the name
                // and index messages.
                ActiveDisplay = Screen.PrimaryScreen;
                
                Set(ref _usePrimaryDisplay, value);
                var newValue = UsePrimaryDisplay;
                RaisePropertyChanged(nameof(UsePrimaryDisplay), oldValue, newValue);
            }
        }





        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        ObservableCollection<Screen> op;

        public Screen ActiveDisplay
        {
            get
            {
                // The stored name comes back in Content.ActiveDisplayName. If no current screen
                // has that DeviceName, FirstOrDefault returns null and the getter yields null.
                string activeDisplayName = GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new ApplicationConfigMessage() { Action = ApplicationConfigMessage.ActionType.Get }).Content.ActiveDisplayName;
                _activeDisplay = Screen.AllScreens.FirstOrDefault(s => s.DeviceName == activeDisplayName);
                return _activeDisplay;
            }
            set
            {
                // Compares against the field the getter last refreshed. Screen equality decides
                // whether the messages are sent.
                if (Equals(_activeDisplay, value)) return;
                var oldValue = ActiveDisplay;
                // A null value sends no messages and leaves the field as it was, but the change
                // event below is still raised.
                if (value != null)
                {
                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new ApplicationConfigMessage() { Action = ApplicationConfigMessage.ActionType.SetActiveDisplayName, ConfigData = new System.Collections.Generic.Dictionary<string, object>() { { "value", value.DeviceName } } });
                    // The index is the position of the value in the current Screen.AllScreens.
                    // Array.IndexOf gives -1 if the value is not found there.
                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new ApplicationConfigMessage() { Action = ApplicationConfigMessage.ActionType.SetActiveDisplayIndex, ConfigData = new System.Collections.Generic.Dictionary<string, object>() { { "value", Array.IndexOf(Screen.AllScreens, value) } } });

                    Set(ref _activeDisplay, value);

                }
                // The new value is read back through the getter, which asks the messenger again,
                // so the event reflects what the config now reports rather than the value just
                // passed in.
                var newValue = ActiveDisplay;
                RaisePropertyChanged(nameof(ActiveDisplay), oldValue, newValue);
            }
        }


        /// <summary>
        /// Backed by the op field. Assigning the same collection instance returns without an event.
        /// </summary>
        public ObservableCollection<Screen> AllScreensList
        {
            get => op;
            set
            {
                if (Equals(op, value)) return;

                var oldValue = AllScreensList;
                op = value;
                var newValue = AllScreensList;

                RaisePropertyChanged(nameof(AllScreensList), oldValue, newValue);
            }
        }


        public DisplaySettingsViewModel()
        {
            // This is a snapshot of the screens present at construction. Monitors added or removed
            // later do not appear in this list.
            AllScreensList = new ObservableCollection<Screen>(Screen.AllScreens);
        }
    }
}
