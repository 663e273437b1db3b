/*
 * Application settings with one thread-synchronized shared instance.
 */
using System.Configuration;

namespace Seltevik.App.Properties
{
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());
    }
}
