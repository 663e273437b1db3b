using System;

namespace Seltevik.Config.Config
{
    /// <summary>
    /// Exception für das Ändern bzw. Speichern von Einstellungswerten
    /// </summary>
    public class ConfigChangedException : Exception
    {
        /// <summary>
        /// Initialisiert die Klasse
        /// </summary>
        public ConfigChangedException()
        {
        }
    }
}
