/*
 * Holds the bending settings of the upper or lower side, in the section "BendingUpper" or
 * "BendingLower", and turns three correction values at 60, 90 and 120 into a correction for any
 * angle. GetCorrection builds a MathNet linear interpolation from ToArray once and caches it in
 * splineOverbend. The three Correction setters and SetFromArray clear that cache, so the next call
 * rebuilds it from the current values. The other properties are plain reads and writes of the
 * settings registered in AddSettings under their own property names.
 */
using Seltevik.Config.DataItems;
using MathNet.Numerics.Interpolation;

namespace Seltevik.Config.Config
{
    public class BendingConfigData : ModuleConfigData
    {
        public double Correction_60
        {
            get => GetDouble(nameof(Correction_60));
            // Clearing the cache before storing makes GetCorrection rebuild with the new value;
            // without this step the earlier interpolation would keep being returned.
            set { splineOverbend = null; SetValue(value, nameof(Correction_60)); }
        }
                    
        public double Correction_90
        {
            get => GetDouble(nameof(Correction_90));
            set { splineOverbend = null; SetValue(value, nameof(Correction_90)); }
        }
                    
        public double Correction_120
        {
            get => GetDouble(nameof(Correction_120));
            set { splineOverbend = null; SetValue(value, nameof(Correction_120)); }
        }

        public double AngleOffsetSmartBend
        {
            get => GetDouble(nameof(AngleOffsetSmartBend));
            set => SetValue(value, nameof(AngleOffsetSmartBend));
        }

        public double PinchDistance
        {
            get => GetDouble(nameof(PinchDistance));
            set => SetValue(value, nameof(PinchDistance));
        }

        /// <summary>
        /// Überbiegung Greifer bei Teardrop
        /// </summary>
        public double PinchGripperOffset
        {
            get => GetDouble(nameof(PinchGripperOffset));
            set => SetValue(value, nameof(PinchGripperOffset));
        }

        /// <summary>
        /// Überbiegung des Anfangswinkels bei Teardrop-Biegung
        /// </summary>
        public double PinchClampingOffset
        {
            get => GetDouble(nameof(PinchClampingOffset));
            set => SetValue(value, nameof(PinchClampingOffset));
        }

        /// <summary>
        /// Startposition bei Teardrop-Biegung
        /// </summary>
        public double PinchStartPos
        {
            get => GetDouble(nameof(PinchStartPos));
            set => SetValue(value, nameof(PinchStartPos));
        }

        /// <summary>
        /// Greifer bei Teardrop-Biegung vollständig öffnen
        /// </summary>
        public bool PinchOpenGripper
        {
            get => GetBool(nameof(PinchOpenGripper));
            set => SetValue(value, nameof(PinchOpenGripper));
        }

        /// <summary>
        /// Offset der Gripperposition bei Smart Hem
        /// </summary>
        public double SmartHemGripperOffset
        {
            get => GetDouble(nameof(SmartHemGripperOffset));
            set => SetValue(value, nameof(SmartHemGripperOffset));
        }

        /// <summary>
        /// PrePosition des Niederhalters beim Hemmen
        /// </summary>
        public double SmartHemPrePosition
        {
            get => GetDouble(nameof(SmartHemPrePosition));
            set => SetValue(value, nameof(SmartHemPrePosition));
        }

        /// <summary>
        /// Soll der Greifer während des Hemmens überhaupt rausfahren?
        /// </summary>
        public bool SmartHemDisableGripper
        {
            get => GetBool(nameof(SmartHemDisableGripper));
            set => SetValue(value, nameof(SmartHemDisableGripper));
        }

        /// <summary>
        /// Zul. Lagendifferenz zwischen linker und rechter Achse
        /// </summary>
        public double MaxAxisOffset
        {
            get => GetDouble(nameof(MaxAxisOffset));
            set => SetValue(value, nameof(MaxAxisOffset));
        }

        public double MaxCurrentBend20
        {
            get => GetDouble(nameof(MaxCurrentBend20));
            set => SetValue(value, nameof(MaxCurrentBend20));
        }

        public double MaxCurrentBendPinch
        {
            get => GetDouble(nameof(MaxCurrentBendPinch));
            set => SetValue(value, nameof(MaxCurrentBendPinch));
        }

        public double BendStartPosition
        {
            get => GetDouble(nameof(BendStartPosition));
            set => SetValue(value, nameof(BendStartPosition));
        }

        /// <summary>
        /// Null means the interpolation is not built yet. GetCorrection sets it, and the three
        /// correction setters and SetFromArray clear it.
        /// </summary>
        private IInterpolation splineOverbend = null;

        public BendingConfigData(bool isUpper) : base($"Bending{(isUpper ? "Upper" : "Lower")}")
        {
        }

        protected override void AddSettings()
        {
            // Each default must lie within its own min and max, because DoubleSettingsValue passes
            // the default through its Value setter and throws InvalidValueException otherwise. For
            // example, PinchStartPos defaults to -16 within -20 to -8, and BendStartPosition
            // defaults to 150, the top of 140 to 150.
            AddSettings(new DoubleSettingsValue(nameof(Correction_60), 0, -10, 10));
            AddSettings(new DoubleSettingsValue(nameof(Correction_90), 0, -10, 10));
            AddSettings(new DoubleSettingsValue(nameof(Correction_120), 0, -10, 10));

            AddSettings(new DoubleSettingsValue(nameof(AngleOffsetSmartBend), 5.0, -15, 15));
            AddSettings(new DoubleSettingsValue(nameof(PinchDistance), 1.0, -1, 8));
            AddSettings(new DoubleSettingsValue(nameof(PinchGripperOffset), 0, -10, 10));
            AddSettings(new DoubleSettingsValue(nameof(PinchClampingOffset), 0, -20, 10));
            AddSettings(new DoubleSettingsValue(nameof(PinchStartPos), -16, -20, -8));
            AddSettings(new BooleanSettingsValue(nameof(PinchOpenGripper), true));

            AddSettings(new DoubleSettingsValue(nameof(MaxAxisOffset), 4, 0, 10));
            AddSettings(new DoubleSettingsValue(nameof(MaxCurrentBend20), 8.0, 0, 10));
            AddSettings(new DoubleSettingsValue(nameof(BendStartPosition), 150, 140, 150));
            AddSettings(new DoubleSettingsValue(nameof(MaxCurrentBendPinch), 3.0, 0, 10));

            AddSettings(new DoubleSettingsValue(nameof(SmartHemGripperOffset), -5, -10, 0));
            AddSettings(new DoubleSettingsValue(nameof(SmartHemPrePosition), 320, 300, 330));
            AddSettings(new BooleanSettingsValue(nameof(SmartHemDisableGripper), true));
        }

        /// <summary>
        /// The order 60, 90, 120 must match the x values in GetCorrection, because the two arrays
        /// are paired index by index.
        /// </summary>
        public double[] ToArray()
        {
            return new double[] { Correction_60, Correction_90, Correction_120 };
        }

        /// <summary>
        /// Needs at least three elements, and only a[0] to a[2] are read. A shorter array throws
        /// IndexOutOfRangeException after the earlier elements have already been stored.
        /// </summary>
        public void SetFromArray(double[] a)
        {
            splineOverbend = null;
            Correction_60 = a[0];
            Correction_90 = a[1];
            Correction_120 = a[2];
        }

        /// <summary>
        /// Interpolates linearly between (60, Correction_60), (90, Correction_90) and (120,
        /// Correction_120), then rounds to one decimal using Math.Round's default
        /// round-half-to-even rule. For example, Correction_60 = 2 and Correction_90 = 0 give 1.0
        /// at angle 75, halfway along that segment. A raw result of 1.25 would round to 1.2.
        /// </summary>
        public double GetCorrection(double angle)
        {
            if (splineOverbend is null)
            {
                // Built on the first call after construction or after any change to the three
                // corrections.
                splineOverbend = MathNet.Numerics.Interpolate.Linear(new double[] { 60, 90, 120 }, ToArray());
            }

            return System.Math.Round(splineOverbend.Interpolate(angle), 1);
        }
    }
}
