/*
 * Holds an enable flag and three correction values for one stand, in a section named from the
 * prefix and the stand number; for example, prefix "Upper" and stand 2 give
 * "UpperBendCorrection2".
 */
using Seltevik.Config.DataItems;

namespace Seltevik.Config.Config
{
    public class BendCorrectionData : ModuleConfigData
    {
        public bool Enable
        {
            get => GetBool(nameof(Enable));
            set => SetValue(value, nameof(Enable));
        }

        public double Correction_50
        {
            get => GetDouble(nameof(Correction_50));
            set => SetValue(value, nameof(Correction_50));
        }

        public double Correction_100
        {
            get => GetDouble(nameof(Correction_100));
            set => SetValue(value, nameof(Correction_100));
        }

        public double Correction_150
        {
            get => GetDouble(nameof(Correction_150));
            set => SetValue(value, nameof(Correction_150));
        }

        public BendCorrectionData(string prefix, int stand) :
            base($"{prefix}BendCorrection{stand}")
        {
        }

        /// <summary>
        /// All three corrections default to 0 and are limited to -2.0 through 2.0. A default
        /// outside that range would make the DoubleSettingsValue constructor throw
        /// InvalidValueException, and the flag starts as false.
        /// </summary>
        protected override void AddSettings()
        {
            AddSettings(new BooleanSettingsValue(nameof(Enable), false));
            AddSettings(new DoubleSettingsValue(nameof(Correction_50), 0, -2.0, 2.0));
            AddSettings(new DoubleSettingsValue(nameof(Correction_100), 0, -2.0, 2.0));
            AddSettings(new DoubleSettingsValue(nameof(Correction_150), 0, -2.0, 2.0));
        }
    }
}
