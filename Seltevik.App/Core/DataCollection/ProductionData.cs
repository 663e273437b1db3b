namespace Seltevik.App.Core.DataCollection
{
    // one produced part, written to the Production table
    public class ProductionData
    {
        /// <summary>
        /// Stored into NOT NULL columns of the Production table.
        /// </summary>
        public string ProfileName { get; set; }
        public long Seconds { get; set; }
        public string MaterialName { get; set; }
        public double Width { get; set; }
        public double Length { get; set; }
    }
}
