using Newtonsoft.Json;

namespace Seltevik.Config.DataItems
{
    /// <summary>
    /// Datenobjekt zum Speichern von Integer-Einstellungswerte
    /// </summary>
    public class IntegerSettingsValue : SettingsValue
    {
        /// <summary>
        /// Code in this assembly can write the field directly and skip the range check in Value.
        /// </summary>
        internal int _value;

        /// <summary>
        /// Zeigt den kleinsten zulässigen Wert der Einstellung.
        /// </summary>
        [JsonProperty]
        public int MinValue { get; private set; }

        /// <summary>
        /// Zeigt den größten zulässigen Wert der Einstellung.
        /// </summary>
        [JsonProperty]
        public int MaxValue { get; private set; }

        /// <summary>
        /// Gibt den aktuell gespeicherten Wert der Einstellung zurück und legt diesen fest.
        /// </summary>
        public int Value
        {
            get => _value;
            set
            {
                // Both bounds are inclusive: with min 0 and max 10, the values 0 and 10 pass and
                // 11 throws.
                if (value < MinValue || value > MaxValue)
                {
                    throw new InvalidValueException(Name);
                }

                _value = value;
            }
        }

        /// <summary>
        /// Initialisiert das Datenobjekt mit den übergebenen Werten.
        /// </summary>
        /// <param name="name">Name der Einstellung</param>
        /// <param name="defaultValue">Wert der Einstellung</param>
        [JsonConstructor]
        public IntegerSettingsValue(string name, int defaultValue) : base(name)
        {
            // With the full int range as bounds, any default passes the check in Value.
            MinValue = int.MinValue;
            MaxValue = int.MaxValue;

            Value = defaultValue;
        }

        /// <summary>
        /// Initialisiert das Datenobjekt mit den übergebenen Werten.
        /// </summary>
        /// <param name="name">Name der Einstellung</param>
        /// <param name="defaultValue">Wert der Einstellung</param>
        /// <param name="min">Kleinster Wert der der Einstellung</param>
        /// <param name="max">Größter Wert der der Einstellung</param>
        public IntegerSettingsValue(string name, int defaultValue, int min, int max) : base(name)
        {
            MinValue = min;
            MaxValue = max;

            // The bounds must be set before Value, because the check reads MinValue and MaxValue.
            // Until then both are 0, so a default of 5 would throw.
            Value = defaultValue;
        }
    }
}
