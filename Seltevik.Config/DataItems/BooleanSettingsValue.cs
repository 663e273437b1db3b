using Newtonsoft.Json;

namespace Seltevik.Config.DataItems
{
    /// <summary>
    /// Datenobjekt zum Speichern von Boolean-Einstellungswerte
    /// </summary>
    public class BooleanSettingsValue : SettingsValue
    {
        /// <summary>
        /// Gibt den aktuell gespeicherten Wert der Einstellung zurück und legt diesen fest.
        /// </summary>
        public bool Value { get; set; }

        /// <summary>
        /// Initialisiert das Datenobjekt mit dem übergebenen Wert.
        /// </summary>
        /// <param name="name">Name der Einstellung</param>
        /// <param name="defaultValue">Wert der Einstellung</param>
        [JsonConstructor]
        public BooleanSettingsValue(string name, bool defaultValue) : base(name)
        {
            // Json.NET fills constructor parameters by matching their names to JSON properties.
            // Properties the constructor does not take, such as Value, are assigned through their
            // setters afterwards.
            Value = defaultValue;
        }
    }
}
