/*
 * Holds the clamping settings in the section "Clamping": speed, opening limits, a hem offset per
 * hem type and a flag for the clamping beam radius. Each property reads or writes the setting
 * registered in AddSettings under the same name.
 */
using Seltevik.Config.DataItems;

namespace Seltevik.Config.Config
{
    public class ClampingConfigData : ModuleConfigData
    {
        public double Speed
        {
            get => GetDouble(nameof(Speed));
            set => SetValue(value, nameof(Speed));
        }

        /// <summary>
        /// Max. Öffnen
        /// </summary>
        public double CLAMPING_MAX
        {
            get => GetDouble(nameof(CLAMPING_MAX));
            set => SetValue(value, nameof(CLAMPING_MAX));
        }
        
        /// <summary>
        /// Freigabe manueller Klemmbetrieb
        /// </summary>
        public double CLAMPING_MANUAL_MIN
        {
            get => GetDouble(nameof(CLAMPING_MANUAL_MIN));
            set => SetValue(value, nameof(CLAMPING_MANUAL_MIN));
        }
        
        /// <summary>
        /// Sicheres Öffnen
        /// </summary>
        public double CLAMPING_SAFE_STOP
        {
            get => GetDouble(nameof(CLAMPING_SAFE_STOP));
            set => SetValue(value, nameof(CLAMPING_SAFE_STOP));
        }

        public double HemOffsetClosed
        {
            get => GetDouble(nameof(HemOffsetClosed));
            set => SetValue(value, nameof(HemOffsetClosed));
        }

        public double HemOffsetOpen
        {
            get => GetDouble(nameof(HemOffsetOpen));
            set => SetValue(value, nameof(HemOffsetOpen));
        }
        public double HemOffsetTeardrop
        {
            get => GetDouble(nameof(HemOffsetTeardrop));
            set => SetValue(value, nameof(HemOffsetTeardrop));
        }

        public double HemOffsetPinch
        {
            get => GetDouble(nameof(HemOffsetPinch));
            set => SetValue(value, nameof(HemOffsetPinch));
        }

        public bool RadiusClampingBeam_2mm
        {
            get => GetBool(nameof(RadiusClampingBeam_2mm));
            set => SetValue(value, nameof(RadiusClampingBeam_2mm));
        }

        public ClampingConfigData() : base("Clamping") {}

        protected override void AddSettings()
        {
            AddSettings(new DoubleSettingsValue(nameof(Speed), 50, 30, 100));
            // Acceleration and Deceleration are registered under literal names, and this class has
            // no property for them. Any reader must therefore use these exact strings.
            AddSettings(new DoubleSettingsValue("Acceleration", 285, 100, 300));
            AddSettings(new DoubleSettingsValue("Deceleration", 285, 100, 300));

            // CLAMPING_MAX defaults to 190, the top of its 170 to 190 range. CLAMPING_SAFE_STOP
            // defaults to 89, within 80 to 100.
            AddSettings(new DoubleSettingsValue(nameof(CLAMPING_MAX), 190, 170, 190));
            AddSettings(new DoubleSettingsValue(nameof(CLAMPING_MANUAL_MIN), 40, 0, 50));
            AddSettings(new DoubleSettingsValue(nameof(CLAMPING_SAFE_STOP), 89, 80, 100));

            AddSettings(new DoubleSettingsValue(nameof(HemOffsetClosed), 0, -10, 10));
            AddSettings(new DoubleSettingsValue(nameof(HemOffsetOpen), 0, -10, 10));
            AddSettings(new DoubleSettingsValue(nameof(HemOffsetTeardrop), 0, -10, 10));
            // HemOffsetPinch is the only hem offset with a non-zero default, 1.0; all four hem
            // offsets are limited to -10 through 10.
            AddSettings(new DoubleSettingsValue(nameof(HemOffsetPinch), 1.0, -10, 10));
            AddSettings(new BooleanSettingsValue(nameof(RadiusClampingBeam_2mm), false));
        }
    }
}
