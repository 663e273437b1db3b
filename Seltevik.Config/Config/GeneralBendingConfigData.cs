/*
 * Holds the single setting DefaultZeroPoint, default 560 within 0 to 10000, in the section
 * "Bending". This section is separate from the "BendingUpper" and "BendingLower" sections of
 * BendingConfigData.
 */
using Seltevik.Config.DataItems;

namespace Seltevik.Config.Config
{
    public class GeneralBendingConfigData : ModuleConfigData
    {
        public double DefaultZeroPoint
        {
            get => GetDouble(nameof(DefaultZeroPoint));
            set => SetValue(value, nameof(DefaultZeroPoint));
        }

        public GeneralBendingConfigData() : base("Bending") { }

        protected override void AddSettings()
        {
            AddSettings(new DoubleSettingsValue(nameof(DefaultZeroPoint), 560, 0, 10000));
        }
    }
}
