/*
 * Holds the cutter settings in the section "Cutter": a distance, three enable flags, a thickness
 * limit for cut-bend and a maximum length. Each property maps to the setting registered in
 * AddSettings under its own name.
 */
using Seltevik.Config.DataItems;

namespace Seltevik.Config.Config
{
    public class CutterConfigData : ModuleConfigData
    {
        public double Distance
        {
            get => GetDouble(nameof(Distance));
            set => SetValue(value, nameof(Distance));
        }

        public bool EnableCutBend
        {
            get => GetBool(nameof(EnableCutBend));
            set => SetValue(value, nameof(EnableCutBend));
        }

        public bool EnableCutter
        {
            get => GetBool(nameof(EnableCutter));
            set => SetValue(value, nameof(EnableCutter));
        }
        
        public bool EnableCuttingGap
        {            
            get => GetBool(nameof(EnableCuttingGap));
            set => SetValue(value, nameof(EnableCuttingGap));
        }

        public double MaxThicknessCutBend
        {
            get => GetDouble(nameof(MaxThicknessCutBend));
            set => SetValue(value, nameof(MaxThicknessCutBend));
        }

        public double MaxLength
        {
            get => GetDouble(nameof(MaxLength));
            set => SetValue(value, nameof(MaxLength));
        }

        public CutterConfigData() : base("Cutter") {}

        protected override void AddSettings()
        {
            // Ranges and defaults are: Distance 39.5 within 35 to 45, MaxThicknessCutBend 0.5
            // within 0 to 1, and MaxLength 3000 within 0 to 8200. EnableCutBend starts off, and
            // both other flags start on.
            AddSettings(new DoubleSettingsValue(nameof(Distance), 39.5d, 35, 45));
            AddSettings(new BooleanSettingsValue(nameof(EnableCutBend), false));
            AddSettings(new DoubleSettingsValue(nameof(MaxThicknessCutBend), 0.5d, 0, 1));
            AddSettings(new BooleanSettingsValue(nameof(EnableCutter), true));
            AddSettings(new BooleanSettingsValue(nameof(EnableCuttingGap), true));
            AddSettings(new DoubleSettingsValue(nameof(MaxLength), 3000, 0, 8200));
        }
    } 
}
