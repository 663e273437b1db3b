/*
 * Exposes the application's require-login flag for binding, reading and writing it directly in the
 * shared machine configuration.
 */
using Seltevik.App.Core;
using Seltevik.Config;

namespace Seltevik.App.ViewModels.Settings
{
    public class LoginSettingsViewModel : BaseViewModel
    {
        private bool _requireLogin;
        public bool RequireLogin
        {
            get
            {
                // The config value is copied into _requireLogin on every read, so the setter
                // compares against the last value read.
                _requireLogin = MachineConfigService.Instance.ConfigData.AppConfig.RequireLogin;
                return _requireLogin;
            }
            set
            {
                if (_requireLogin == value) return;
                var onChanging = RequireLogin;
                MachineConfigService.Instance.ConfigData.AppConfig.RequireLogin = value;
                Set(ref _requireLogin, value);
                var onChanged = RequireLogin;
                RaisePropertyChanged(nameof(RequireLogin), onChanging, onChanged);
            }
        }
    }
}
