using Newtonsoft.Json;

namespace Seltevik.Config.DataItems
{
    /// <summary>
    /// Datenobjekt zum Speichern von String-Einstellungswerte
    /// </summary>
    public class StringSettingsValue : SettingsValue
    {
        /// <summary>
        /// Gibt den aktuell gespeicherten Wert der Einstellung zurück und legt diesen fest.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Initialisiert das Datenobjekt mit den übergebenen Werten.
        /// </summary>
        /// <param name="name">Name der Einstellung</param>
        /// <param name="defaultValue">Wert der Einstellung</param>
        [JsonConstructor]
        public StringSettingsValue(string name, string defaultValue) : base(name)
        {
            // No check is made here, so null and empty strings are stored as given.
            Value = defaultValue;
        }
    }
}
