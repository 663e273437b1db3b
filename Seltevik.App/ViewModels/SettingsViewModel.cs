/*
 * Builds one child view model per settings page in the constructor and exposes each as a get-only
 * property for the view to bind to. The axis parameter pages are not fixed: they are derived from
 * the machine configuration already loaded into MachineConfigService. Each SettingsViewModel
 * therefore owns its own set of child view models. The login command shows a login dialog, then
 * reads the resulting role from AccessService and broadcasts it over the MVVM Light messenger.
 */
using System.Collections.Generic;
using System.Linq;
using Seltevik.App.Core;
using Seltevik.App.Messages;
using Seltevik.App.Services;
using Seltevik.App.ViewModels.Dialogs;
using Seltevik.App.ViewModels.Settings;
using Seltevik.App.Views.Dialogs;
using Seltevik.Config;
using Seltevik.Config.Config;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

namespace Seltevik.App.ViewModels
{
    /// <summary>
    /// Settings screen: hosts the settings pages; the machine configuration is saved on navigating back
    /// </summary>
    public class SettingsViewModel : BaseViewModel
    {
        public StartupSettingsViewModel StartupSettings { get; }
        public DisplaySettingsViewModel DisplaySettings { get; }
        public LoginSettingsViewModel LoginSettings { get; }
        public BendingSettingsViewModel BendingSettings { get; }
        public ClampingSettingsViewModel ClampingSettings { get; }
        public CutterSettingsViewModel CutterSettings { get; }
        public GripperSettingsViewModel GripperSettings { get; }
        public Dictionary<string, AxisParamViewModel> AxisParams { get; }
        public BendCorrectionSettingsViewModel BendCorrectionSettings { get; }
        public ToolingSetupViewModel ToolingSetup { get; }
        public MachineSettingsViewModel MachineSettings { get; }
        public MachineSetupViewModel MachineSetup { get; }
        public BaseViewModel MachineConfig { get; }
        public BaseViewModel EtherCAT_Data { get; }
        public BaseViewModel Statistics { get; }
        public MachineDiagnosticViewModel MachineDiagnostic { get; }
        public CloudSettingsViewModel CloudSettings { get; }
        public NetworkSettingsViewModel NetworkSettings { get; }

        public SettingsViewModel(Profile profile)
        {
            Profile = profile;
            StartupSettings = new StartupSettingsViewModel();
            DisplaySettings = new DisplaySettingsViewModel();
            LoginSettings = new LoginSettingsViewModel();
            BendingSettings = new BendingSettingsViewModel();
            ClampingSettings = new ClampingSettingsViewModel();
            CutterSettings = new CutterSettingsViewModel();
            GripperSettings = new GripperSettingsViewModel();
            // Keeps only the configuration entries whose value is an AxisParamData and wraps each
            // in an AxisParamViewModel under the same key. ConfigData stays null until
            // MachineConfigService.LoadConfigurationFiles has run, so this constructor must run
            // after that call.
            AxisParams = MachineConfigService.Instance.ConfigData.ConfigData
                .Where(c => c.Value is AxisParamData)
                .ToDictionary(c => c.Key, c => new AxisParamViewModel((AxisParamData)c.Value));
            BendCorrectionSettings = new BendCorrectionSettingsViewModel();
            ToolingSetup = new ToolingSetupViewModel();
            MachineSettings = new MachineSettingsViewModel();
            MachineSetup = new MachineSetupViewModel();
            MachineConfig = new MachineConfigViewModel();
            EtherCAT_Data = new EtherCAT_DataViewModel();
            Statistics = new StatisticViewModel();
            MachineDiagnostic = new MachineDiagnosticViewModel();
            CloudSettings = new CloudSettingsViewModel();
            NetworkSettings = new NetworkSettingsViewModel();
        }

        /// <summary>
        /// Each read of this property builds a new RelayCommand around Login.
        /// </summary>
        public RelayCommand LoginCommand => new RelayCommand(Login);

        /// <summary>
        /// Supervisor or administrator login; the screen is rebuilt for the new role
        /// </summary>
        private void Login()
        {
            // The dialog view model is disposed when the using block ends, which is after
            // ShowDialog returns.
            using (var viewModel = new LoginDialogViewModel())
            {
                DialogService.ShowDialog(App.GetLocString("lbl_Login"), new LoginDialogView(), viewModel, DialogButtonsType.Cancel);
            }
            // The result comes from the role comparison alone, not from the dialog. The message is
            // sent even after Cancel, with both arguments set to that result.
            var isLoggedIn = AccessService.Default.Role > UserRole.Operator;
            Messenger.Default.Send(new LoginCompleteMessage(isLoggedIn, isLoggedIn));
        }
    }
}
