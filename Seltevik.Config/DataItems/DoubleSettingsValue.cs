using Newtonsoft.Json;

namespace Seltevik.Config.DataItems
{
    /// <summary>
    /// Datenobjekt zum Speichern von Double-Einstellungswerte
    /// </summary>
    public class DoubleSettingsValue : SettingsValue
    {
        /// <summary>
        /// This field is internal. Writing it directly bypasses the range check in the Value
        /// setter.
        /// </summary>
        internal double _value;

        /// <summary>
        /// Zeigt/Legt den kleinsten zulässigen Wert der Einstellung fest.
        /// </summary>
        public double MinValue { get; set; }

        /// <summary>
        /// Zeigt/Legt den größten zulässigen Wert der Einstellung fest.
        /// </summary>
        public double MaxValue { get; set; }

        /// <summary>
        /// Gibt den aktuell gespeicherten Wert der Einstellung zurück und legt diesen fest.
        /// </summary>
        public double Value
        {
            get => _value;
            set
            {
                // Both bounds are inclusive: with the range -2 to 2, the value 2.0 passes and
                // 2.0001 throws. NaN passes, because every comparison with NaN is false.
                if (value < MinValue || value > MaxValue)
                {
                    throw new InvalidValueException(Name);
                }

                // Changing MinValue or MaxValue later does not recheck the value already stored
                // here.
                _value = value;
            }
        }

        /// <summary>
        /// Initialisiert das Datenobjekt mit den übergebenen Werten.
        /// </summary>
        /// <param name="name">Name der Einstellung.</param>
        /// <param name="defaultValue">Wert der Einstellung.</param>
        [JsonConstructor]
        public DoubleSettingsValue(string name, double defaultValue) : base(name)
        {
            // The bounds must be set before Value is assigned. Otherwise both are still 0 and any
            // default other than 0 would throw.
            MinValue = double.MinValue;
            MaxValue = double.MaxValue;

            Value = defaultValue;
        }

        /// <summary>
        /// Initialisiert das Datenobjekt mit den übergebenen Werten.
        /// </summary>
        /// <param name="name">Name der Einstellung.</param>
        /// <param name="defaultValue">Wert der Einstellung.</param>
        /// <param name="min">Kleinster Wert der der Einstellung.</param>
        /// <param name="max">Größter Wert der der Einstellung.</param>
        public DoubleSettingsValue(string name, double defaultValue, double min, double max) : base(name)
        {
            // If min is greater than max, no value passes the check, so this constructor throws
            // for any default.
            MinValue = min;
            MaxValue = max;

            Value = defaultValue;
        }
    }
}
