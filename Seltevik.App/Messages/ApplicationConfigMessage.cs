/*
 * A message that reads the application configuration or sets its active display by name or by
 * index. A static constructor registers one handler on the default messenger. That handler applies
 * the change to the shared machine configuration and stores the configuration in Content.
 */
using System.Collections.Generic;
using GalaSoft.MvvmLight.Messaging;
using Seltevik.Config;
using Seltevik.Config.Config;

namespace Seltevik.App.Messages
{
    /// <summary>
    /// Reads or changes the application configuration; Content holds it after sending
    /// </summary>
    public class ApplicationConfigMessage
    {
        public enum ActionType
        {
            Get,
            SetActiveDisplayName,
            SetActiveDisplayIndex
        }

        public ActionType Action { get; set; }

        public Dictionary<string, object> ConfigData { get; set; }

        public AppConfigData Content { get; set; }

        /// <summary>
        /// The static constructor runs before the first instance is created, so the handler is
        /// registered before any message of this type can be sent. The Type object acts as the
        /// recipient.
        /// </summary>
        static ApplicationConfigMessage()
        {
            Messenger.Default.Register<ApplicationConfigMessage>(typeof(ApplicationConfigMessage), Handle);
        }

        private static void Handle(ApplicationConfigMessage message)
        {
            var appConfig = MachineConfigService.Instance.ConfigData.AppConfig;
            // Get changes nothing. The setters need a "value" entry of the matching type in
            // ConfigData; otherwise the lookup or the cast throws.
            if (message.Action == ActionType.SetActiveDisplayName)
                appConfig.ActiveDisplayName = (string)message.ConfigData["value"];
            else if (message.Action == ActionType.SetActiveDisplayIndex)
                appConfig.ActiveDisplayIndex = (int)message.ConfigData["value"];
            message.Content = appConfig;
        }
    }
}
