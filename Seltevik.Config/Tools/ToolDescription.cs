namespace Seltevik.Config.Tools
{
    /// <summary>
    /// Beschreibung eines Werkzeugs der Werkzeugliste
    /// </summary>
    public class ToolDescription
    {
        public ToolData Data { get; set; }
    }

    /// <summary>
    /// Artikelnummer, Name und Versatz eines Werkzeugs für die obere und untere Biegewange
    /// </summary>
    public class ToolData
    {
        /// <summary>
        /// The part number is the ToolList key and the prefix of the .dxf and .png resource names,
        /// so it must be unique.
        /// </summary>
        public string PartNumber { get; set; }
        public string Name { get; set; }
        public double XOffsetUpper { get; set; }
        public double YOffsetUpper { get; set; }
        public double XOffsetLower { get; set; }
        public double YOffsetLower { get; set; }
    }
}
