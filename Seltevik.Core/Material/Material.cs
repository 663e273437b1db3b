/*
 * Describes a sheet material persisted as JSON. Bend radius and overbend are looked up from its
 * bend tables, and OnLoaded restores the ID and nested objects that a loaded file may leave empty.
 */
using Newtonsoft.Json;

namespace Seltevik.Core.Material
{
    // a sheet material, stored as JSON in a *.material file
    public class Material
    {
        /// <summary>
        /// A single shared instance, so any change to its properties is seen by every user of it.
        /// </summary>
        public static Material NoMaterial { get; } = new Material(string.Empty);

        public Guid ID { get; set; } = Guid.NewGuid();
        public string Name { get; set; }
        [JsonIgnore]
        public string FileName { get; set; }
        public double Thickness { get; set; }
        public string RawMaterial { get; set; } = string.Empty;
        public double MassDensity { get; set; }
        public bool IsReadonly { get; set; }
        public List<string> Tags { get; set; } = [];
        public MaterialBendInfo MaterialBendInfo { get; set; } = new();

        public Material(string name)
        {
            Name = name;
        }

        /// <summary>
        /// The sign of the angle is ignored and the value is interpolated from the bend table.
        /// </summary>
        public double GetBendRadius(double angle)
        {
            return MaterialBendInfo.GetBendRadius(angle);
        }

        public double GetOverbend(double angle)
        {
            return MaterialBendInfo.GetOverbend(angle);
        }

        // completes the data after loading and before saving
        public void OnLoaded()
        {
            // An empty ID is replaced with a new one, so materials never share Guid.Empty.
            if (ID == Guid.Empty) ID = Guid.NewGuid();
            // Null collections and radius settings get defaults, so later lookups need no null
            // checks.
            Tags ??= [];
            MaterialBendInfo ??= new();
            MaterialBendInfo.RadiusCoarse ??= new();
            MaterialBendInfo.RadiusMiddle ??= new();
            MaterialBendInfo.RadiusFine ??= new();
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
