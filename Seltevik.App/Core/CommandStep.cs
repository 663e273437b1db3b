/*
 * Represents one step of a machine program as a bindable model. Each stored field sits behind a
 * property whose setter ignores unchanged values and otherwise raises OnPropertyChanged from
 * BaseInpcProvider. Read-only members derived from StepType, Value, Correction and IsExecuting
 * give WPF bindings flags, Visibility values, unit-aware text and display names. Because of this,
 * the setters of those four properties also raise change events for every derived name that reads
 * them. Lengths are kept in Value in millimetres and converted to inches only for display when
 * AppConfig.IsInch is set. Bend values are angles and are never converted.
 */
using System;
using System.Globalization;
using System.ComponentModel;
using System.Windows;
using Seltevik.Core;
using Seltevik.Config;
using Newtonsoft.Json;

namespace Seltevik.App.Core
{
    /// <summary>
    /// Members marked JsonIgnore are left out of JSON, so derived display values and execution
    /// state are not written with the step.
    /// </summary>
    [Serializable]
    public class CommandStep : BaseInpcProvider
    {
        #region Props
        /// <summary>
        /// Every setter below follows the same rule: return early when the new value equals the
        /// stored one, so bindings only see real changes. For doubles the comparison is exact, and
        /// NaN never equals itself, so assigning NaN always raises a notification.
        /// </summary>
        protected int _number;
        public int Number
        {
            get { return _number; }
            set
            {
                if (_number == value) return;
                _number = value;
                OnPropertyChanged("Number");
            }
        }

        protected CommandStepType _stepType;

        /// <summary>
        /// Changing the type alters every derived flag, visibility, unit and label. That is why
        /// each dependent name is raised here. A new derived member that reads StepType must be
        /// added to this list, or the UI will show stale values.
        /// </summary>
        public CommandStepType StepType
        {
            get { return _stepType; }
            set
            {
                if (_stepType == value) return;
                _stepType = value;
                OnPropertyChanged("IsBendStep");
                OnPropertyChanged("IsBendStepV");
                OnPropertyChanged("DisplayValue");
                OnPropertyChanged("DisplayValueD");
                OnPropertyChanged("Unit");
                OnPropertyChanged("CorrDisplayValue");
                OnPropertyChanged("IsMoveStep");
                OnPropertyChanged("IsCutStep");
                OnPropertyChanged("IsEmbossStep");
                OnPropertyChanged("IsMoveStepV");
                OnPropertyChanged("IsRotateTurn");
                OnPropertyChanged("IsFlipOrRotate");
                OnPropertyChanged("DisplayName");
                OnPropertyChanged("StepType");
            }
        }

        protected double _value;
        /// <summary>
        /// Raises DisplayValue and DisplayValueD as well, because both are computed from Value.
        /// Unit and CorrDisplayValue do not depend on Value, so they are not raised.
        /// </summary>
        public double Value
        {
            get { return _value; }
            set
            {
                if (_value == value) return;
                _value = value;
                OnPropertyChanged("DisplayValue");
                OnPropertyChanged("DisplayValueD");
                OnPropertyChanged("Value");
            }
        }

        protected double _origValue;
        /// <summary>
        /// Set once by the constructor to the initial Value, so later edits to Value leave this
        /// copy unchanged.
        /// </summary>
        public double OrigValue
        {
            get { return _origValue; }
            set
            {
                if (_origValue == value) return;
                _origValue = value;
                OnPropertyChanged("OrigValue");
            }
        }

        protected double _correction;
        /// <summary>
        /// Also raises CorrDisplayValue, which formats this number for bend steps.
        /// </summary>
        public double Correction
        {
            get { return _correction; }
            set
            {
                if (_correction == value) return;
                _correction = value;
                OnPropertyChanged("CorrDisplayValue");
                OnPropertyChanged("Correction");
            }
        }

        protected string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                // Uses an ordinal, case-sensitive comparison, so "bend" and "Bend" count as
                // different and raise a change.
                if( string.Equals(_name, value, StringComparison.Ordinal ) ) return;
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        protected double _length;
        public double Length
        {
            get { return _length; }
            set
            {
                if (_length == value) return;
                _length = value;
                OnPropertyChanged("Length");
            }
        }

        protected bool _flip;
        public bool Flip
        {
            get { return _flip; }
            set
            {
                if (_flip == value) return;
                _flip = value;
                OnPropertyChanged("Flip");
            }
        }

        protected bool _rotate;
        public bool Rotate
        {
            get { return _rotate; }
            set
            {
                if (_rotate == value) return;
                _rotate = value;
                OnPropertyChanged("Rotate");
            }
        }

        protected int _pc;
        public int PC
        {
            get { return _pc; }
            set
            {
                if (_pc == value) return;
                _pc = value;
                OnPropertyChanged("PC");
            }
        }

        protected double _fingerPos;
        public double FingerPos
        {
            get { return _fingerPos; }
            set
            {
                if (_fingerPos == value) return;
                _fingerPos = value;
                OnPropertyChanged("FingerPos");
            }
        }

        protected double _gripperOffset;
        public double GripperOffset
        {
            get { return _gripperOffset; }
            set
            {
                if (_gripperOffset == value) return;
                _gripperOffset = value;
                OnPropertyChanged("GripperOffset");
            }
        }

        protected double _toolRadius;
        public double ToolRadius
        {
            get { return _toolRadius; }
            set
            {
                if (_toolRadius == value) return;
                _toolRadius = value;
                OnPropertyChanged("ToolRadius");
            }
        }

        protected double _h1;
        public double H1
        {
            get { return _h1; }
            set
            {
                if (_h1 == value) return;
                _h1 = value;
                OnPropertyChanged("H1");
            }
        }

        protected double _h2;
        public double H2
        {
            get { return _h2; }
            set
            {
                if (_h2 == value) return;
                _h2 = value;
                OnPropertyChanged("H2");
            }
        }

        protected double _h3;
        public double H3
        {
            get { return _h3; }
            set
            {
                if (_h3 == value) return;
                _h3 = value;
                OnPropertyChanged("H3");
            }
        }

        protected double _h4;
        public double H4
        {
            get { return _h4; }
            set
            {
                if (_h4 == value) return;
                _h4 = value;
                OnPropertyChanged("H4");
            }
        }

        protected double _h5;
        public double H5
        {
            get { return _h5; }
            set
            {
                if (_h5 == value) return;
                _h5 = value;
                OnPropertyChanged("H5");
            }
        }

        protected int _i1;
        public int I1
        {
            get { return _i1; }
            set
            {
                if (_i1 == value) return;
                _i1 = value;
                OnPropertyChanged("I1");
            }
        }

        protected int _i2;
        public int I2
        {
            get { return _i2; }
            set
            {
                if (_i2 == value) return;
                _i2 = value;
                OnPropertyChanged("I2");
            }
        }

        protected int _i3;
        public int I3
        {
            get { return _i3; }
            set
            {
                if (_i3 == value) return;
                _i3 = value;
                OnPropertyChanged("I3");
            }
        }

        protected bool _isManualStep = false;

        public bool IsManualStep
        {
            get { return _isManualStep; }
            set
            {
                if (_isManualStep == value) return;
                _isManualStep = value;
                OnPropertyChanged("IsManualStep");
            }
        }

        /// <summary>
        /// Starts at 1.0 rather than the default 0.
        /// </summary>
        protected double _speedFactor = 1.0;

        public double SpeedFactor
        {
            get { return _speedFactor; }
            set
            {
                if (_speedFactor == value) return;
                _speedFactor = value;
                OnPropertyChanged("SpeedFactor");
            }
        }

        /// <summary>
        /// Starts empty rather than null, so ToString and the ordinal comparison in the setter see
        /// a string.
        /// </summary>
        private string _bowID = string.Empty;
        public string BowID
        {
            get { return _bowID; }
            set
            {
                if (string.Equals( _bowID, value, StringComparison.Ordinal ) ) return;
                _bowID = value;
                OnPropertyChanged("BowID");
            }
        }

        /// <summary>
        /// Runtime flag only; it is excluded from JSON, so a reloaded step starts as not executed.
        /// </summary>
        [JsonIgnore] 
        public bool IsExecuted
        {
            get { return _isExecuted; }
            set
            {
                if (_isExecuted == value) return;
                _isExecuted = value;
                OnPropertyChanged("IsExecuted");
            }
        }
        private bool _isExecuted;

        [JsonIgnore]
        public bool IsExecuting
        {
            get { return _isExecuting; }
            set
            {
                if (_isExecuting == value) return;
                _isExecuting = value;
                // IsEmbossStep reads IsExecuting, so it must be raised along with this property.
                OnPropertyChanged("IsEmbossStep");
                OnPropertyChanged("IsExecuting");
            }
        }
        private bool _isExecuting;

        /// <summary>
        /// Both Bend and SR_Bend count as bend steps. This choice drives the degree unit and the
        /// angle-only handling in DisplayValue, DisplayValueD and Unit.
        /// </summary>
        [JsonIgnore]
        public bool IsBendStep => StepType == CommandStepType.Bend || StepType == CommandStepType.SR_Bend;

        [JsonIgnore]
        public bool IsMoveStep => StepType == CommandStepType.Move;

        [JsonIgnore]
        public bool IsCutStep => StepType == CommandStepType.Cut;

        /// <summary>
        /// Visible only when the step is a RadiusBend and is currently executing. For example, a
        /// RadiusBend that is not executing is Collapsed.
        /// </summary>
        [JsonIgnore]
        public Visibility IsEmbossStep => StepType == CommandStepType.RadiusBend && IsExecuting? Visibility.Visible : Visibility.Collapsed;

        [JsonIgnore]
        public Visibility IsBendStepV
        {
            get { return IsBendStep ? Visibility.Visible : Visibility.Collapsed; }
        }

        [JsonIgnore]
        public Visibility IsMoveStepV
        {
            get { return StepType == CommandStepType.Move ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// Returns Hidden rather than Collapsed for other types. In WPF, Hidden keeps the element's
        /// layout space, so surrounding controls do not shift.
        /// </summary>
        [JsonIgnore]
        public Visibility IsRotateTurn
        {
            get { return (StepType == CommandStepType.Cut || StepType == CommandStepType.Move) ? Visibility.Visible : Visibility.Hidden; }
        }

        [JsonIgnore]
        public bool IsFlipOrRotate => (StepType == CommandStepType.Flip || StepType == CommandStepType.FlipRotate || StepType == CommandStepType.Rotate);
        /// <summary>
        /// Formats Value for the current unit using the current culture. A bend of 90 gives
        /// "90.0°", a length of 12.34 gives "12.3mm", and in inch mode the length goes through
        /// App.ToInch with three decimals plus " inch".
        /// </summary>
        [JsonIgnore]
        public string DisplayValue
        {
            get
            {
                if (IsBendStep) return $"{Value:0.0}°";
                if (MachineConfigService.Instance.ConfigData.AppConfig.IsInch) return $"{App.ToInch(Value):0.000} inch";
                return $"{Value:0.0}mm";
            }
            set
            {
                // Text equal to the currently formatted value is ignored, so re-committing the
                // displayed string does not overwrite the unrounded Value with its rounded form.
                if (string.Equals(DisplayValue, value, StringComparison.Ordinal)) return;
                var text = value.Trim();
                // Strips a trailing unit so both "12.5 mm" and "12.5" are accepted. Trace: " 12.5
                // mm " trims to "12.5 mm", loses "mm", trims to "12.5", and parses to 12.5.
                if (text.EndsWith(Unit, StringComparison.Ordinal)) text = text.Substring(0, text.Length - Unit.Length).Trim();
                // Inch input is turned back into millimetres with App.ToMM before storing, so
                // Value stays in millimetres. double.Parse uses the current culture and throws on
                // text it cannot read, for example "abc".
                if(!IsBendStep && MachineConfigService.Instance.ConfigData.AppConfig.IsInch) Value = App.ToMM(double.Parse(text));
                else Value = double.Parse(text);
                OnPropertyChanged("DisplayValue");
            }
        }

        /// <summary>
        /// Numeric counterpart of DisplayValue for numeric editors, with the same rule: lengths are
        /// shown in inches only in inch mode, and angles are passed through unchanged.
        /// </summary>
        [JsonIgnore]
        public double DisplayValueD
        {
            get
            {
                if (!IsBendStep && MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
                {
                    return App.ToInch(Value);
                }

                return Value;
            }
            set
            {
                // Compares against the converted display number, not Value, so an unchanged inch
                // entry does not trigger a round-trip conversion.
                if (DisplayValueD == value) return;
                if (!IsBendStep && MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
                {
                    Value = App.ToMM(value);
                }
                else Value = value;
                OnPropertyChanged("DisplayValueD");
            }
        }

        /// <summary>
        /// DisplayValue's setter strips this suffix, so it must match the suffix the getter
        /// appends, apart from the leading space used in inch mode, which Trim removes.
        /// </summary>
        [JsonIgnore]
        public string Unit
        {
            get
            {
                if (IsBendStep) return "°";
                if (MachineConfigService.Instance.ConfigData.AppConfig.IsInch) return "inch";
                return "mm";
            }
        }

        /// <summary>
        /// Most types map to localized labels from App.GetLocString. SR_Bend, RadiusBend and
        /// SmartHem use fixed English text.
        /// </summary>
        [JsonIgnore]
        public string DisplayName
        {
            get
            {
                switch ( StepType )
                {
                    case CommandStepType.Bend:          return App.GetLocString("label_Bend");
                    case CommandStepType.Cut:           return App.GetLocString("label_Cut");
                    case CommandStepType.Flip:          return App.GetLocString("label_Flip");
                    case CommandStepType.FlipRotate:    return App.GetLocString("label_FlipRotate");
                    case CommandStepType.ManualPress:   return App.GetLocString("label_ManualPress");
                    case CommandStepType.Move:          return App.GetLocString("label_Move");
                    case CommandStepType.Pinch:         return App.GetLocString("label_PinchHem");
                    case CommandStepType.Press:         return App.GetLocString("label_Press");
                    case CommandStepType.Rotate:        return App.GetLocString("label_Rotate");
                    case CommandStepType.SR_Bend:       return "Smart Bend";
                    case CommandStepType.RadiusBend:    return "Radius";
                    case CommandStepType.SmartHem:      return "Smart Hem";
                    // Any type without a case falls back to its enum name.
                    default:                            return StepType.ToString();
                }
            }
        }

        /// <summary>
        /// Empty for steps that are not bends, since Correction is only displayed as an angle.
        /// </summary>
        [JsonIgnore]
        public string CorrDisplayValue
        {
            get
            {
                if (IsBendStep) return $"{Correction:0.0}°";
                return "";
            }
        }
        #endregion

        /// <summary>
        /// Name starts as the enum name of t. OrigValue receives the same value as Value, so the
        /// starting value is kept even after Value is edited. PC starts at zero.
        /// </summary>
        public CommandStep(CommandStepType t, string bowID, double value, double length, double corr)
        {
            Name = t.ToString();
            StepType = t;
            Value = value;
            Correction = corr;
            Length = length;
            OrigValue = value;
            PC = 0;
            BowID = bowID;
        }

        /// <summary>
        /// Uses the invariant culture so the output does not depend on regional settings. For
        /// example, Name "Bend", Value 90 and BowID "B1" give "BEND: 90.000 (Bow: B1)".
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}: {1:0.000} (Bow: {2})", Name.ToUpper(), Value, BowID);
        }
    }
}
