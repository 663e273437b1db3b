using System.IO;
using Seltevik.App.Core;
using Seltevik.Config;

namespace Seltevik.App.ViewModels.Settings
{
    /// <summary>
    /// Network locations searched for profiles (encrypted file in the user configuration)
    /// </summary>
    public class NetworkSettingsViewModel : BaseViewModel
    {
        /// <summary>
        /// Built on every read, so changes to PathSettings.UserConfigPath apply at the next access.
        /// </summary>
        public static string FileName => Path.Combine(PathSettings.UserConfigPath, "network.dat");

        // the key of the network locations file is not part of the source
        public static string Password => "<NETWORK_PASSWORD>";
    }
}
