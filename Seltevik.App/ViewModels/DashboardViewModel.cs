/*
 * Mirrors the PLC's machine, safety, table, alarm and connection state into bindable properties
 * for the dashboard, and moves the user to other views by sending CurrentViewMessage through the
 * default Messenger. The constructor removes recent profiles that fail to load or have no
 * sequence, picks the current Profile, subscribes to the PLC service events and the processing
 * message, and seeds the enable flags. The event handlers then recompute the enable and visibility
 * flags whenever the PLC reports a change. The commands either write signals to the PLC singleton
 * or resolve a view and navigate to it, handing over the current Profile. State is shared through
 * Profile, the PLC singleton, the main window's MainViewModel and
 * GlobalMachineControlViewModel.Instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows;
using Seltevik.App.Core;
using Seltevik.App.Messages;
using Seltevik.App.ProfileServices;
using Seltevik.App.ViewModels.Controls;
using Seltevik.App.ViewModels.Dialogs;
using Seltevik.App.Views;
using Seltevik.App.Views.Dialogs;
using Seltevik.Config;
using Seltevik.PLC;
using Seltevik.PLC.Data;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Application = System.Windows.Application;

namespace Seltevik.App.ViewModels;

/// <summary>
/// Each property setter below returns early when the value is unchanged, so repeated writes of the
/// same value raise no change notification. Otherwise it passes the old and new values to
/// RaisePropertyChanged.
/// </summary>
public class DashboardViewModel : BaseViewModel
{
    #region fields

    /// <summary>
    /// When true, manual mode, automatic mode and switch-off stay enabled even if the machine is
    /// not ready. Manual mode also opens when the PLC refuses the switch to manual.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool _demo;

    /// <summary>
    /// Starts as Failure so the dashboard shows a fault until Safety_SafetyStateChanged, called at
    /// the end of the constructor, reads the real safety inputs.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private SafetyState _safetyState = SafetyState.Failure;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ObservableCollection<FolderItem> _recentProfiles;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool _status;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private PlcState _plcState;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string _machineState;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Visibility _safetyErrorVisible;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Visibility _emoErrorVisible;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Visibility _alarmQuitVisible;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Visibility _switchOnVisible;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Visibility _switchOffVisible;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Visibility _startVisible;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool _is2DScannerEnabled;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool _automaticModeEnabled;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool _startButtonEnabled;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool _plcConnected;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool _manualModeEnabled;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool _switchOffEnabled;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool _enableMoveTable;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string _tableButtonText;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int _progress;

    /// <summary>
    /// Local copy of the machine's global override. The GlobalOverride setter writes it through to
    /// the PLC.
    /// </summary>
    private double _globalOverride;

    #endregion

    #region Properties

    public bool DEMO
    {
        get => _demo;
        set
        {
            if (_demo == value)
            {
                return;
            }

            // Besides DEMO, a change is also raised for ShowManualModeViewCommand. That getter
            // builds a new RelayCommand on every read, so the old and new values passed here are
            // different instances.
            var dEMO = DEMO;
            var showManualModeViewCommand = ShowManualModeViewCommand;
            _demo = value;
            var showManualModeViewCommand2 = ShowManualModeViewCommand;
            RaisePropertyChanged("ShowManualModeViewCommand", showManualModeViewCommand, showManualModeViewCommand2);
            var dEMO2 = DEMO;
            RaisePropertyChanged("DEMO", dEMO, dEMO2);
        }
    }

    public MainViewModel MainViewModel { get; }

    public ObservableCollection<FolderItem> RecentProfiles
    {
        get => _recentProfiles;
        set
        {
            if (Equals(_recentProfiles, value))
            {
                return;
            }

            var recentProfiles = RecentProfiles;
            _recentProfiles = value;
            var recentProfiles2 = RecentProfiles;
            RaisePropertyChanged("RecentProfiles", recentProfiles, recentProfiles2);
        }
    }

    public bool Status
    {
        get => _status;
        set
        {
            if (_status == value)
            {
                return;
            }

            var status = Status;
            _status = value;
            var status2 = Status;
            RaisePropertyChanged("Status", status, status2);
        }
    }

    public PlcState PlcState
    {
        get => _plcState;
        set
        {
            if (_plcState == value)
            {
                return;
            }

            var plcState = PlcState;
            _plcState = value;
            var plcState2 = PlcState;
            RaisePropertyChanged("PlcState", plcState, plcState2);
        }
    }

    public SafetyState SafetyState
    {
        get => _safetyState;
        set
        {
            if (_safetyState == value)
            {
                return;
            }

            var safetyState = SafetyState;
            _safetyState = value;
            var safetyState2 = SafetyState;
            RaisePropertyChanged("SafetyState", safetyState, safetyState2);
        }
    }

    public string MachineState
    {
        get => _machineState;
        set
        {
            if (string.Equals(_machineState, value, StringComparison.Ordinal))
            {
                return;
            }

            var machineState = MachineState;
            _machineState = value;
            var machineState2 = MachineState;
            RaisePropertyChanged("MachineState", machineState, machineState2);
        }
    }

    public Visibility SafetyErrorVisible
    {
        get => _safetyErrorVisible;
        set
        {
            if (_safetyErrorVisible == value)
            {
                return;
            }

            var safetyErrorVisible = SafetyErrorVisible;
            _safetyErrorVisible = value;
            var safetyErrorVisible2 = SafetyErrorVisible;
            RaisePropertyChanged("SafetyErrorVisible", safetyErrorVisible, safetyErrorVisible2);
        }
    }

    public Visibility EmoErrorVisible
    {
        get => _emoErrorVisible;
        set
        {
            if (_emoErrorVisible == value)
            {
                return;
            }

            var emoErrorVisible = EmoErrorVisible;
            _emoErrorVisible = value;
            var emoErrorVisible2 = EmoErrorVisible;
            RaisePropertyChanged("EmoErrorVisible", emoErrorVisible, emoErrorVisible2);
        }
    }

    public Visibility AlarmQuitVisible
    {
        get => _alarmQuitVisible;
        set
        {
            if (_alarmQuitVisible == value)
            {
                return;
            }

            var alarmQuitVisible = AlarmQuitVisible;
            _alarmQuitVisible = value;
            var alarmQuitVisible2 = AlarmQuitVisible;
            RaisePropertyChanged("AlarmQuitVisible", alarmQuitVisible, alarmQuitVisible2);
        }
    }

    public Visibility SwitchOnVisible
    {
        get => _switchOnVisible;
        set
        {
            if (_switchOnVisible == value)
            {
                return;
            }

            var switchOnVisible = SwitchOnVisible;
            _switchOnVisible = value;
            var switchOnVisible2 = SwitchOnVisible;
            RaisePropertyChanged("SwitchOnVisible", switchOnVisible, switchOnVisible2);
        }
    }

    public Visibility SwitchOffVisible
    {
        get => _switchOffVisible;
        set
        {
            if (_switchOffVisible == value)
            {
                return;
            }

            var switchOffVisible = SwitchOffVisible;
            _switchOffVisible = value;
            var switchOffVisible2 = SwitchOffVisible;
            RaisePropertyChanged("SwitchOffVisible", switchOffVisible, switchOffVisible2);
        }
    }

    public Visibility StartVisible
    {
        get => _startVisible;
        set
        {
            if (_startVisible == value)
            {
                return;
            }

            var startVisible = StartVisible;
            _startVisible = value;
            var startVisible2 = StartVisible;
            RaisePropertyChanged("StartVisible", startVisible, startVisible2);
        }
    }

    /// <summary>
    /// Read from the machine configuration on every access. This class raises no change
    /// notification for it, so a binding shows a new config value only when it reads the property
    /// again.
    /// </summary>
    public Visibility Is2DScanner => MachineConfigService.Instance.ConfigData.AppConfig.Is2DScanner ? Visibility.Visible : Visibility.Collapsed;

    public bool Is2DScannerEnabled
    {
        get => _is2DScannerEnabled;
        set
        {
            if (_is2DScannerEnabled == value)
            {
                return;
            }

            var is2DScannerEnabled = Is2DScannerEnabled;
            _is2DScannerEnabled = value;
            var is2DScannerEnabled2 = Is2DScannerEnabled;
            RaisePropertyChanged("Is2DScannerEnabled", is2DScannerEnabled, is2DScannerEnabled2);
        }
    }

    public bool AutomaticModeEnabled
    {
        get => _automaticModeEnabled;
        set
        {
            if (_automaticModeEnabled == value)
            {
                return;
            }

            var automaticModeEnabled = AutomaticModeEnabled;
            _automaticModeEnabled = value;
            var automaticModeEnabled2 = AutomaticModeEnabled;
            RaisePropertyChanged("AutomaticModeEnabled", automaticModeEnabled, automaticModeEnabled2);
        }
    }

    public bool StartButtonEnabled
    {
        get => _startButtonEnabled;
        set
        {
            if (_startButtonEnabled == value)
            {
                return;
            }

            var startButtonEnabled = StartButtonEnabled;
            _startButtonEnabled = value;
            var startButtonEnabled2 = StartButtonEnabled;
            RaisePropertyChanged("StartButtonEnabled", startButtonEnabled, startButtonEnabled2);
        }
    }

    public bool PlcConnected
    {
        get => _plcConnected;
        set
        {
            if (_plcConnected == value)
            {
                return;
            }

            var plcConnected = PlcConnected;
            _plcConnected = value;
            var plcConnected2 = PlcConnected;
            RaisePropertyChanged("PlcConnected", plcConnected, plcConnected2);
        }
    }

    public bool ManualModeEnabled
    {
        get => _manualModeEnabled;
        set
        {
            if (_manualModeEnabled == value)
            {
                return;
            }

            var manualModeEnabled = ManualModeEnabled;
            _manualModeEnabled = value;
            var manualModeEnabled2 = ManualModeEnabled;
            RaisePropertyChanged("ManualModeEnabled", manualModeEnabled, manualModeEnabled2);
        }
    }

    public bool SwitchOffEnabled
    {
        get => _switchOffEnabled;
        set
        {
            if (_switchOffEnabled == value)
            {
                return;
            }

            var switchOffEnabled = SwitchOffEnabled;
            _switchOffEnabled = value;
            var switchOffEnabled2 = SwitchOffEnabled;
            RaisePropertyChanged("SwitchOffEnabled", switchOffEnabled, switchOffEnabled2);
        }
    }

    public bool EnableMoveTable
    {
        get => _enableMoveTable;
        set
        {
            if (_enableMoveTable == value)
            {
                return;
            }

            var enableMoveTable = EnableMoveTable;
            _enableMoveTable = value;
            var enableMoveTable2 = EnableMoveTable;
            RaisePropertyChanged("EnableMoveTable", enableMoveTable, enableMoveTable2);
        }
    }

    public string TableButtonText
    {
        get => _tableButtonText;
        set
        {
            if (string.Equals(_tableButtonText, value, StringComparison.Ordinal))
            {
                return;
            }

            var tableButtonText = TableButtonText;
            _tableButtonText = value;
            var tableButtonText2 = TableButtonText;
            RaisePropertyChanged("TableButtonText", tableButtonText, tableButtonText2);
        }
    }

    public int Progress
    {
        get => _progress;
        set
        {
            if (_progress == value)
            {
                return;
            }

            var progress = Progress;
            _progress = value;
            var progress2 = Progress;
            RaisePropertyChanged("Progress", progress, progress2);
        }
    }

    public double GlobalOverride
    {
        get => _globalOverride;
        set
        {
            if (_globalOverride == value)
            {
                return;
            }

            var globalOverride = GlobalOverride;
            _globalOverride = value;
            var globalOverride2 = GlobalOverride;
            RaisePropertyChanged("GlobalOverride", globalOverride, globalOverride2);
            // Reached only after a real change, because an equal value returns above and writes
            // nothing to the PLC. OnEnterView and Machine_MachineStateChanged read the PLC value
            // back into this property, so those calls write the PLC's own value back only when it
            // differs from the stored one.
            PLC.PLC.Instance.Service.Machine.GlobalOverride = _globalOverride;
        }
    }

    #endregion

    #region relay commands

    /// <summary>
    /// Every read of a command property builds a new RelayCommand around the same private handler.
    /// </summary>
    public RelayCommand ShowAutomaticViewCommand => new(ShowAutomaticView);

    private void ShowAutomaticView()
    {
        // The view is resolved before navigation so that its Model1 and the current Profile are
        // set on the view model before the view is shown and OnEnterView runs.
        var automaticViewModel = ((MainViewModel)Application.Current.MainWindow?.DataContext)?.AutomaticViewModel;
        var automaticView = App.GetViewByType<AutomaticView>(automaticViewModel) as AutomaticView;
        automaticViewModel.SimulationModel = automaticView.Model1;
        automaticViewModel.Profile = Profile;
        Messenger.Default.Send(new CurrentViewMessage(automaticView));
        automaticViewModel.OnEnterView();
    }

    public RelayCommand ShowManualModeViewCommand => new(ShowManualModeView);

    private void ShowManualModeView()
    {
        // SwitchToManual is always called first. The view opens when the PLC accepts the switch or
        // when DEMO is set; in DEMO the PLC's answer does not matter.
        if (!PLC.PLC.Instance.Service.Machine.SwitchToManual() && !DEMO)
        {
            return;
        }

        var manualModeViewModel = ((MainViewModel)Application.Current.MainWindow?.DataContext)?.ManualModeViewModel;
        // The function is written to the PLC before the view is resolved and shown.
        manualModeViewModel.WriteFunctionToPLC();
        var view = App.GetViewByType<ManualModeView>(manualModeViewModel);
        manualModeViewModel.Profile = Profile;
        Messenger.Default.Send(new CurrentViewMessage(view));
        manualModeViewModel.OnEnterView();
    }

    public RelayCommand SettingsCommand => new(ChangeSettings);

    private void ChangeSettings()
    {
        var view = App.GetViewByType<SettingsView>(new SettingsViewModel(Profile));
        Messenger.Default.Send(new CurrentViewMessage(view));
    }

    public RelayCommand NewProfileCommand => new(NewProfile);

    private void NewProfile()
    {
        var draftingView = App.InitDraftingView(ProfileService.Default.Create());
        Messenger.Default.Send(new CurrentViewMessage(draftingView));
    }

    public RelayCommand AllProfilesCommand => new(AllProfiles);

    private void AllProfiles()
    {
        // Reuses the ProfilesViewModel held by the main window's MainViewModel and reapplies its
        // filter. A new one is built for the current Profile only when none is available.
        var profilesViewModel = ((MainViewModel)Application.Current.MainWindow?.DataContext)?.ProfilesViewModel;
        if (profilesViewModel == null)
        {
            profilesViewModel = new ProfilesViewModel(Profile);
        }
        else
        {
            profilesViewModel.ApplyFilter();
        }

        var view = App.GetViewByType<ProfilesView>(profilesViewModel);
        Messenger.Default.Send(new CurrentViewMessage(view));
    }

    public RelayCommand<FolderItem> ProfileOptionsCommand => new(ProfileOptions);

    /// <summary>
    /// Opens the options menu on the chosen recent-profile entry and shows the veil. BackOptions,
    /// RunOptions and EditOptions close both again.
    /// </summary>
    private void ProfileOptions(FolderItem profileRefererence)
    {
        profileRefererence.IsOptionsMenuOpen = true;
        Messenger.Default.Send(new VeilVisibleMessage(true));
    }

    public RelayCommand<FolderItem> BackOptionsCommand => new(BackOptions);

    private void BackOptions(FolderItem profileRefererence)
    {
        profileRefererence.IsOptionsMenuOpen = false;
        Messenger.Default.Send(new VeilVisibleMessage(false));
    }

    public RelayCommand<FolderItem> RunOptionsCommand => new(RunOptions);

    /// <summary>
    /// Unlike ShowAutomaticView, this builds a new AutomaticViewModel for the loaded profile
    /// instead of reusing the MainViewModel's instance.
    /// </summary>
    private void RunOptions(FolderItem profileRefererence)
    {
        profileRefererence.IsOptionsMenuOpen = false;
        Messenger.Default.Send(new VeilVisibleMessage(false));
        // Load can return null. In that case the menu and veil are still closed, but no view is
        // shown.
        var profile = ProfileService.Default.Load(profileRefererence);
        if (profile != null)
        {
            var view = App.GetViewByType<AutomaticView>(new AutomaticViewModel(profile));
            Messenger.Default.Send(new CurrentViewMessage(view));
        }
    }

    public RelayCommand<FolderItem> EditOptionsCommand => new(EditOptions);

    private void EditOptions(FolderItem profileRefererence)
    {
        profileRefererence.IsOptionsMenuOpen = false;
        Messenger.Default.Send(new VeilVisibleMessage(false));
        var profile = ProfileService.Default.Load(profileRefererence);
        if (profile != null)
        {
            var draftingView = App.InitDraftingView(profile);
            Messenger.Default.Send(new CurrentViewMessage(draftingView));
        }
    }

    public RelayCommand SimulateCurrentProfileCommand => new(SimulateCurrentProfile);

    private void SimulateCurrentProfile()
    {
        // A new simulation view model is built on every call, with LastViewModel pointing back to
        // this dashboard.
        var simulationViewModel = new SimulationViewModel(Profile)
        {
            LastViewModel = this
        };
        SimulationView simulationView = App.GetViewByType<SimulationView>(simulationViewModel) as SimulationView;
        // The DataContext is assigned explicitly, and the view's Model1 is handed over before
        // navigation and InitView.
        simulationView.DataContext = simulationViewModel;
        simulationViewModel.SimulationModel = simulationView.Model1;
        Messenger.Default.Send(new CurrentViewMessage(simulationView));
        simulationView?.InitView();
        // The global machine control is given the same profile that is being simulated.
        GlobalMachineControlViewModel.Instance.SetProfile(Profile);
    }

    public RelayCommand EditCurrentProfileCommand => new(EditCurrentProfile);

    private void EditCurrentProfile()
    {
        var draftingView = App.InitDraftingView(Profile);
        Messenger.Default.Send(new CurrentViewMessage(draftingView));
    }

    public RelayCommand SwitchOnCommand => new(SwitchOn);

    private void SwitchOn()
    {
        // Only the PLC flag is written here. The visible result comes back later through
        // Machine_MachineStateChanged.
        PLC.PLC.Instance.Service.Machine.SwitchOn = true;
    }

    public RelayCommand SwitchOffCommand => new(SwitchOff);

    private void SwitchOff()
    {
        PLC.PLC.Instance.Service.Machine.SwitchOn = false;
    }

    public RelayCommand SafetyErrAckCommand => new(SafetyErrAck);

    private void SafetyErrAck()
    {
        // Pulses the acknowledge signal: it is set true now, and a continuation resets it to false
        // after 500 ms. If the button is pressed again within that time, the first continuation
        // may clear the flag before the second 500 ms have passed.
        PLC.PLC.Instance.Service.Safety.ErrorAck = true;
        Task.Delay(500).ContinueWith((Task t) => PLC.PLC.Instance.Service.Safety.ErrorAck = false);
    }

    public RelayCommand EmoQuitCommand => new(EmoQuit);

    private void EmoQuit()
    {
        // Sends the same 500 ms pulse as SafetyErrAck, on the emergency-stop quit signal.
        PLC.PLC.Instance.Service.Safety.EmoQuit = true;
        Task.Delay(500).ContinueWith((Task t) => PLC.PLC.Instance.Service.Safety.EmoQuit = false);
    }

    public RelayCommand ErrorAckCommand => new(ErrorAck);

    private void ErrorAck()
    {
        // Sends the same 500 ms pulse on the machine's quit-all-errors signal.
        PLC.PLC.Instance.Service.Machine.QuitAllError = true;
        Task.Delay(500).ContinueWith((Task t) => PLC.PLC.Instance.Service.Machine.QuitAllError = false);
    }

    public RelayCommand GripperToggleCommand => new(GripperToggle);

    private void GripperToggle()
    {
        // Uses ExecuteCommand with 1000 as its second argument. The other PLC commands in this
        // class use SendCommand instead.
        PLC.PLC.Instance.Service.CommandController.ExecuteCommand(new Seltevik.PLC.CLI.CommandGripperToggle(), 1000);
    }

    public RelayCommand OpenClampingCommand => new(OpenClamping);

    private void OpenClamping()
    {
        // Sends the move only when the clamping position is below 125.0, the same value passed as
        // the move's first argument. For example, position 80.0 sends CommandClampingMove(125.0,
        // 70.0), while position 125.0 or more sends nothing.
        if (PLC.PLC.Instance.Service.Clamping.Position < 125.0)
        {
            PLC.PLC.Instance.Service.CommandController.SendCommand(new Seltevik.PLC.CLI.CommandClampingMove(125.0, 70.0));
        }
    }

    public RelayCommand MoveTableCommand => new(MoveTable);

    private void MoveTable()
    {
        // Does nothing while the table is interlocked. Otherwise it toggles the table: with
        // TableOut false it sends 400.0, and with TableOut true the distance stays 0.0.
        if (!PLC.PLC.Instance.Service.Table.TableInterlocked)
        {
            double distance = 0.0;
            if (!PLC.PLC.Instance.Service.Table.TableOut)
            {
                distance = 400.0;
            }

            PLC.PLC.Instance.Service.CommandController.SendCommand(new Seltevik.PLC.CLI.CommandTableMove(distance));
        }
    }

    public RelayCommand Scan2DCommand => new(Scan2D);

    private void Scan2D()
    {
        ScanProfileDialogViewModel scanProfileDialogViewModel = new ScanProfileDialogViewModel
        {
            Caption = "Profilname"
        };
        var window = DialogService.CreateDialog("Scanner", new ScanProfileDialogView(), scanProfileDialogViewModel, DialogButtonsType.Cancel);
        // ShowDialog blocks until the dialog closes. Only a confirmed selection becomes the
        // service's CurrentProfile and opens in the drafting view; cancelling changes nothing.
        window.ShowDialog();
        if (scanProfileDialogViewModel.IsEnter && scanProfileDialogViewModel.SelectedProfile != null)
        {
            ProfileService.Default.CurrentProfile = scanProfileDialogViewModel.SelectedProfile;
            var draftingView = App.InitDraftingView(scanProfileDialogViewModel.SelectedProfile);
            Messenger.Default.Send(new CurrentViewMessage(draftingView));
        }
    }

    public RelayCommand Copy2DCommand => new(Copy2D);

    private void Copy2D()
    {
        if (Profile != null)
        {
            // Renders the exported profile to a 300 by 300 bitmap and places it on the clipboard.
            // Without a Profile nothing happens.
            Bitmap data = Profile.Export().ToBitmap(300, 300, false);
            Clipboard.SetDataObject(data);
        }
    }

    public RelayCommand Copy3DCommand => new(Copy3D);

    private void Copy3D()
    {
    }

    #endregion

    #region ctor

    public DashboardViewModel(Profile profile)
    {
        // The order matters here: recent profiles are pruned before the fallback profile is
        // chosen. As a result, RecentProfiles[0] is always an entry whose LoadImage returned a
        // profile with a non-empty Sequence.
        MainViewModel = Application.Current.MainWindow?.DataContext as MainViewModel;
        RecentProfiles = ProfileService.Default.RecentProfiles;
        // Entries to drop are collected first and removed afterwards, because removing items from
        // the collection while enumerating it would throw.
        List<FolderItem> list = new List<FolderItem>();
        foreach (var item in RecentProfiles)
        {
            try
            {
                Profile profile2 = item.LoadImage();
                // An entry is dropped when LoadImage throws, returns null, or returns a profile
                // with an empty Sequence.
                if (profile2 == null || profile2.Sequence.Count == 0)
                {
                    list.Add(item);
                }
            }
            catch
            {
                list.Add(item);
            }
        }

        foreach (FolderItem item2 in list)
        {
            // Removed from both the property and the service's collection. If the service returns
            // the same collection instance, the second Remove finds nothing.
            RecentProfiles.Remove(item2);
            ProfileService.Default.RecentProfiles.Remove(item2);
        }

        // An explicit profile always wins. Only a null argument falls back to the most recent
        // entry; with a null argument and an empty list, Profile is set to null.
        if (profile == null && RecentProfiles.Count > 0)
        {
            Profile = ProfileService.Default.Load(RecentProfiles[0]);
        }
        else
        {
            Profile = profile;
        }

        // Subscribes to the PLC singleton's events; from here on these handlers keep the flags and
        // visibilities current.
        PLC.PLC.Instance.Service.ProcessStateChanged += Service_ProcessStateChanged;
        PLC.PLC.Instance.Service.AlarmController.AlarmStateChanged += AlarmController_AlarmStateChanged;
        PLC.PLC.Instance.Service.Safety.SafetyStateChanged += Safety_SafetyStateChanged;
        PLC.PLC.Instance.Service.Machine.MachineStateChanged += Machine_MachineStateChanged;
        PLC.PLC.Instance.Service.Table.TableStateChanged += Table_TableStateChanged;
        PLC.PLC.Instance.Service.Connected += Service_Connected;
        PLC.PLC.Instance.Service.Disconnected += Service_Disconnected;
        // Registration is keyed to this instance. Progress updates arrive through
        // OnProcessingStateChanged.
        Messenger.Default.Register<ProcessingStateChangedMessage>(this, OnProcessingStateChanged);
        AlarmQuitVisible = Visibility.Hidden;
        // Initial flags depend only on DEMO, so automatic mode ignores Profile here, unlike in
        // SetProfile and Machine_MachineStateChanged. They are recomputed on each machine state
        // change.
        ManualModeEnabled = DEMO;
        AutomaticModeEnabled = DEMO;
        SwitchOffEnabled = DEMO;
        // Called directly once so the banners reflect the current safety inputs instead of the
        // Failure default.
        Safety_SafetyStateChanged(this, EventArgs.Empty);
        GlobalMachineControlViewModel.Instance.SetProfile(Profile);
        // The field starts at 0.0, so this always counts as a change and writes 10.0 to the PLC
        // through the setter.
        GlobalOverride = 10.0;
        // Read once here and then kept current by Service_Connected and Service_Disconnected.
        PlcConnected = PLC.PLC.Instance.Service.IsConnected;
    }

    private void Service_Disconnected(object sender, EventArgs e)
    {
        PlcConnected = false;
    }

    private void Service_Connected(object sender, EventArgs e)
    {
        PlcConnected = true;
    }

    private void OnProcessingStateChanged(ProcessingStateChangedMessage m)
    {
        // Copies the progress value carried by the processing message.
        Progress = m.Data.Progress;
    }

    #endregion

    public override void OnEnterView()
    {
        // Reads the PLC's current override back on entry. The setter then writes it to the PLC
        // again only if it differs from the stored value.
        GlobalOverride = PLC.PLC.Instance.Service.Machine.GlobalOverride;
    }

    public void SetProfile(Profile profile)
    {
        Profile = profile;
        // A profile is runnable when BendSetup.CommandSteps is non-null and has at least one step.
        // Automatic mode is also enabled in DEMO.
        AutomaticModeEnabled = (Profile != null && Profile.BendSetup.CommandSteps != null && Profile.BendSetup.CommandSteps.Count > 0) || DEMO;
        // Start additionally needs Machine.Ready, and DEMO does not enable it. For example, with
        // Ready false and 3 steps, AutomaticModeEnabled is true, StartButtonEnabled is false and
        // StartVisible becomes Hidden.
        StartButtonEnabled = PLC.PLC.Instance.Service.Machine.Ready && Profile != null && Profile.BendSetup.CommandSteps != null && Profile.BendSetup.CommandSteps.Count > 0;
        if (StartButtonEnabled)
        {
            StartVisible = Visibility.Visible;
        }
        else
        {
            StartVisible = Visibility.Hidden;
        }

        GlobalMachineControlViewModel.Instance.SetProfile(Profile);
        // Profile is raised by name after all the flags that depend on it have been updated.
        RaisePropertyChanged("Profile");
    }

    private void Table_TableStateChanged(object sender, TableStateChangedEventArgs e)
    {
        // Moving the table needs both a table that is not interlocked and a ready machine.
        EnableMoveTable = !e.TableState.TableInterlocked && PLC.PLC.Instance.Service.Machine.Ready;
        // The caption names the opposite action: with TableOut true the button shows the
        // txt_TableIn text.
        TableButtonText = (e.TableState.TableOut ? App.GetLocString("txt_TableIn") : App.GetLocString("txt_TableOut"));
    }

    private void Machine_MachineStateChanged(object sender, MachineStateChangedEventArgs e)
    {
        // All enable flags are recomputed from the new state before the switch below sets the
        // visibilities.
        ManualModeEnabled = e.StateData.Ready || DEMO;
        // Switch-off also stays enabled while SwitchOn is still commanded, even when the machine
        // is not ready.
        SwitchOffEnabled = e.StateData.Ready || DEMO || PLC.PLC.Instance.Service.Machine.SwitchOn;
        AutomaticModeEnabled = (Profile != null && Profile.BendSetup.CommandSteps != null && Profile.BendSetup.CommandSteps.Count > 0) || DEMO;
        StartButtonEnabled = e.StateData.Ready && Profile != null && Profile.BendSetup.CommandSteps != null && Profile.BendSetup.CommandSteps.Count > 0;
        EnableMoveTable = !PLC.PLC.Instance.Service.Table.TableInterlocked && e.StateData.Ready;
        // The visibilities depend only on the state, not on StartButtonEnabled. In INIT, for
        // example, Start becomes visible even though it may be disabled.
        switch (e.StateData.MachineState)
        {
            case MainMachineState.SETUP:
                SwitchOnVisible = Visibility.Visible;
                SwitchOffVisible = Visibility.Hidden;
                StartVisible = Visibility.Hidden;
                Is2DScannerEnabled = true;
                MachineState = App.GetLocString("txt_waitSwitchOn");
                break;
            case MainMachineState.INIT:
                SwitchOnVisible = Visibility.Hidden;
                SwitchOffVisible = Visibility.Visible;
                StartVisible = Visibility.Visible;
                Is2DScannerEnabled = true;
                MachineState = App.GetLocString("txt_SwitchingOn");
                break;
            case MainMachineState.IDLE:
                SwitchOnVisible = Visibility.Hidden;
                SwitchOffVisible = Visibility.Visible;
                StartVisible = Visibility.Visible;
                Is2DScannerEnabled = true;
                MachineState = App.GetLocString("txt_MachineIdle");
                break;
            case MainMachineState.IDLE_MANUAL:
                SwitchOnVisible = Visibility.Hidden;
                SwitchOffVisible = Visibility.Visible;
                StartVisible = Visibility.Visible;
                Is2DScannerEnabled = true;
                MachineState = App.GetLocString("txt_MachineIdleManual");
                break;
            // This is the only state that disables the 2D scanner.
            case MainMachineState.IDLE_PROCESSING:
                SwitchOnVisible = Visibility.Hidden;
                SwitchOffVisible = Visibility.Visible;
                StartVisible = Visibility.Visible;
                Is2DScannerEnabled = false;
                MachineState = App.GetLocString("txt_MachineIdleAuto");
                break;
            case MainMachineState.IDLE_ENGINEERING:
                SwitchOnVisible = Visibility.Hidden;
                SwitchOffVisible = Visibility.Visible;
                StartVisible = Visibility.Hidden;
                Is2DScannerEnabled = true;
                MachineState = App.GetLocString("txt_MachineIdleEngineering");
                break;
            // SAFETY_HALT and ERROR leave the switch and start visibilities as they were; only the
            // scanner flag and the status text change.
            case MainMachineState.SAFETY_HALT:
                Is2DScannerEnabled = true;
                MachineState = App.GetLocString("txt_MachineSafetyStop");
                break;
            case MainMachineState.ERROR:
                Is2DScannerEnabled = true;
                MachineState = App.GetLocString("txt_MachineGeneralError");
                break;
            default:
                Is2DScannerEnabled = true;
                // Any state not listed above is shown by its enum name, without translation.
                MachineState = e.StateData.MachineState.ToString();
                break;
        }

        // The override is read back from the PLC on every machine state change.
        GlobalOverride = PLC.PLC.Instance.Service.Machine.GlobalOverride;
    }

    private void Safety_SafetyStateChanged(object sender, EventArgs e)
    {
        // SafetyFailure takes priority over the EMO check. A failure shows both the safety and EMO
        // banners, while EMO alone shows only the EMO banner. Both cases hide Start.
        if (PLC.PLC.Instance.Service.Safety.SafetyFailure)
        {
            SafetyErrorVisible = Visibility.Visible;
            EmoErrorVisible = Visibility.Visible;
            StartVisible = Visibility.Hidden;
            SafetyState = SafetyState.Failure;
        }
        else if (!PLC.PLC.Instance.Service.Safety.EmoOK)
        {
            EmoErrorVisible = Visibility.Visible;
            StartVisible = Visibility.Hidden;
            SafetyErrorVisible = Visibility.Hidden;
            SafetyState = SafetyState.EMO;
        }
        else
        {
            // The OK branch leaves StartVisible unchanged, so Start reappears only on the next
            // machine state change or SetProfile call.
            SafetyErrorVisible = Visibility.Hidden;
            EmoErrorVisible = Visibility.Hidden;
            SafetyState = SafetyState.OK;
        }
    }

    private void AlarmController_AlarmStateChanged(object sender, EventArgs e)
    {
        // The quit button is visible while any alarm remains in AlarmSet.
        if (PLC.PLC.Instance.Service.AlarmController.AlarmSet.Count > 0)
        {
            AlarmQuitVisible = Visibility.Visible;
        }
        else
        {
            AlarmQuitVisible = Visibility.Hidden;
        }
    }

    private void Service_ProcessStateChanged(object sender, Seltevik.Core.ProcessStateChangedEventArgs<PLC.PlcState> e)
    {
        // Every PLC process state other than Stopped counts as Online.
        PlcState = ((e.State != PLC.PlcState.Stopped) ? PlcState.Online : PlcState.Offline);
    }
}
