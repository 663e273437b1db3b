/*
 * Holds the motion defaults of one axis group as eight double settings in a section named
 * "AxisParam" plus the group, so group "Z" gives "AxisParamZ". The constructor keeps the caller's
 * defaults in private fields. AddSettings turns each field into a DoubleSettingsValue under the
 * matching property name. Every property then reads or writes through GetDouble and SetValue with
 * that same name, so the name string is the only link between a property and its stored value.
 */
using Seltevik.Config.DataItems;

namespace Seltevik.Config.Config
{
    public class AxisParamData : ModuleConfigData
    {
        /// <summary>
        /// These eight fields are read only by AddSettings; the properties never use them and go
        /// through GetDouble and SetValue instead.
        /// </summary>
        private double _defaultSpeedForward;
        private double _defaultSpeedBackward;
        private double _defaultAcceleration;
        private double _defaultDeceleration;
        private double _defaultJerk;
        private double _defaultSWLimitPos;
        private double _defaultSWLimitNeg;
        private double _defaultMaxPositionLag;

        public double DefaultSpeedForward
        {
            get => GetDouble(nameof(DefaultSpeedForward));
            set => SetValue(value, nameof(DefaultSpeedForward));
        }

        public double DefaultSpeedBackward
        {
            get => GetDouble(nameof(DefaultSpeedBackward));
            set => SetValue(value, nameof(DefaultSpeedBackward));
        }

        public double DefaultAcceleration
        {
            get => GetDouble(nameof(DefaultAcceleration));
            set => SetValue(value, nameof(DefaultAcceleration));
        }

        public double DefaultDeceleration
        {
            get => GetDouble(nameof(DefaultDeceleration));
            set => SetValue(value, nameof(DefaultDeceleration));
        }

        public double DefaultJerk
        {
            get => GetDouble(nameof(DefaultJerk));
            set => SetValue(value, nameof(DefaultJerk));
        }

        /// <summary>
        /// The key is "SWLimitPos", not "DefaultSWLimitPos" as the field name suggests. AddSettings
        /// and both accessors use nameof, so renaming the property also renames the stored key.
        /// </summary>
        public double SWLimitPos
        {
            get => GetDouble(nameof(SWLimitPos));
            set => SetValue(value, nameof(SWLimitPos));
        }
        
        public double SWLimitNeg
        {
            get => GetDouble(nameof(SWLimitNeg));
            set => SetValue(value, nameof(SWLimitNeg));
        }

        public double MaxPositionLag
        {
            get => GetDouble(nameof(MaxPositionLag));
            set => SetValue(value, nameof(MaxPositionLag));
        }

        /// <summary>
        /// The base constructor runs first with the section name, and the eight defaults are stored
        /// afterwards. They take effect only when AddSettings reads them.
        /// </summary>
        public AxisParamData(string group, double speedForward, double speedBackward, double acc, double dec, double jerk, double limitPos, double limitNeg, double maxLag) : base($"AxisParam{group}")
        {            
            _defaultSpeedForward = speedForward;
            _defaultSpeedBackward = speedBackward;
            _defaultAcceleration = acc;
            _defaultDeceleration = dec;
            _defaultJerk = jerk;
            _defaultSWLimitPos = limitPos;
            _defaultSWLimitNeg = limitNeg;
            _defaultMaxPositionLag = maxLag;
        }

        /// <summary>
        /// Uses the two-argument DoubleSettingsValue, whose range runs from double.MinValue to
        /// double.MaxValue, so these axis values get no range check, unlike the ranged settings in
        /// the other config classes.
        /// </summary>
        protected override void AddSettings()
        {
            AddSettings(new DoubleSettingsValue(nameof(DefaultSpeedForward), _defaultSpeedForward));
            AddSettings(new DoubleSettingsValue(nameof(DefaultSpeedBackward), _defaultSpeedBackward));
            AddSettings(new DoubleSettingsValue(nameof(DefaultAcceleration), _defaultAcceleration));
            AddSettings(new DoubleSettingsValue(nameof(DefaultDeceleration), _defaultDeceleration));
            AddSettings(new DoubleSettingsValue(nameof(DefaultJerk), _defaultJerk));
            AddSettings(new DoubleSettingsValue(nameof(SWLimitPos), _defaultSWLimitPos));
            AddSettings(new DoubleSettingsValue(nameof(SWLimitNeg), _defaultSWLimitNeg));
            AddSettings(new DoubleSettingsValue(nameof(MaxPositionLag), _defaultMaxPositionLag));
        }
    }
}
