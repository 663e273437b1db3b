namespace Seltevik.Config.DataItems
{
    /// <summary>
    /// Basis der Datenobjekte zum Speichern von Einstellungswerten
    /// </summary>
    public abstract class SettingsValue
    {
        /// <summary>
        /// Name der Einstellung
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Initialisiert das Datenobjekt mit dem Namen der Einstellung.
        /// </summary>
        /// <param name="name">Name der Einstellung</param>
        protected SettingsValue(string name)
        {
            // The name is fixed at construction and is passed to InvalidValueException when a
            // value is out of range.
            Name = name;
        }
    }
}
