/*
 * Holds the settings of one bending setup as a change-notifying object. These cover machine flags,
 * three reference points, clamp and sheet sizes, an array of bows, and a map of custom properties
 * keyed by bow id. Raw values are stored as set; each Display property passes them through
 * App.ToInch or App.ToMM when the machine config's IsInch flag is on, and changes raise events for
 * both forms. The gripper and table flag setters rewrite one another so that only compatible
 * combinations remain. Bow lookup accepts an id or its reversed pair; VerifyBendSetup uses it to
 * drop properties of missing bows, and ToString flattens the setup into culture-independent text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Seltevik.App.Core.Properties;
using Seltevik.Config;
using Seltevik.Core;
using Seltevik.PLC;
using Seltevik.PLC.CLI;
using Seltevik.Simulation;
using Newtonsoft.Json;

namespace Seltevik.App.Core
{
    /// <summary>
    /// Every setter returns early when the new value equals the old one. A change event therefore
    /// fires only on a real change, and the flag setters that set each other stop after one round.
    /// </summary>
    [Serializable]
    public class
        BendSetup : BaseInpcProvider, ICloneable
    {
        /// <summary>
        /// Starts a bending setup with the gripper on, a maximum bend angle of 150 and a clamping
        /// open end of 6.
        /// </summary>
        public BendSetup()
        {
            SetupType = SetupType.Bending;
            CommandSteps = [];
            ManualCommandSteps = [];
            UpsideDown = false;
            IsUseGripper = true;
            MaxBendAngle = 150;
            IsCollision = false;
            ClampingOpenEnd = 6;
            // The config's DefaultZeroPoint is read once, here, and copied into all three
            // reference points, so later config changes do not move them.
            ReferencePoint = MachineConfigService.Instance.ConfigData.Bending.DefaultZeroPoint;
            ReferencePoint2 = ReferencePoint;
            ReferencePoint3 = ReferencePoint;
        }

        /// <summary>
        /// Builds a setup from another one, or gives the default values when orig is null.
        /// </summary>
        public BendSetup(BendSetup orig)
        {
            // A copy always starts with empty command step lists and no collision. BendPos,
            // Checksum, RawSheetSize, BowIndex, StartShortPartInside, IsBendCutSeq,
            // UseSegmentedGripper, IsColorUp and UserDefinedToolRadius are not taken from the
            // source.
            CommandSteps = [];
            ManualCommandSteps = [];
            IsCollision = false;
            if (orig != null)
            {
                SetupType = orig.SetupType;
                UpsideDown = orig.UpsideDown;
                IsCutting = orig.IsCutting;
                // The gripper and table flags are assigned in this order, with IsUseTable last,
                // because each setter can rewrite the others. If the source has the table on, its
                // setter then forces the gripper on and both gripper-off flags off.
                IsUseGripper = orig.IsUseGripper;
                IsNotUseGripper = orig.IsNotUseGripper;
                IsGripperOff = orig.IsGripperOff;
                IsUseTable = orig.IsUseTable;
                MaxBendAngle = orig.MaxBendAngle;
                ClampingOpenEnd = orig.ClampingOpenEnd;
                PlcVersion = orig.PlcVersion;
                ReferencePoint = orig.ReferencePoint;
                ReferencePoint2 = orig.ReferencePoint2;
                ReferencePoint3 = orig.ReferencePoint3;
                ClampOpenLoading = orig.ClampOpenLoading;
                OverlapGap = orig.OverlapGap;
                RawSheetWidth = orig.RawSheetWidth;
                ProfileMaterialSettings = orig.ProfileMaterialSettings;
                // The outer map and every inner map are rebuilt, so adding or removing entries on
                // the copy leaves the source's maps untouched; the BowPropertyValue entries
                // themselves are carried over as they are.
                CustomProperties = orig.CustomProperties.ToDictionary(kv => kv.Key, kv => new Dictionary<BowProperty, BowPropertyValue>(kv.Value));
            }
            else
            {
                // Same values as the parameterless constructor.
                SetupType = SetupType.Bending;
                UpsideDown = false;
                IsUseGripper = true;
                MaxBendAngle = 150;
                ClampingOpenEnd = 6;
                ReferencePoint = MachineConfigService.Instance.ConfigData.Bending.DefaultZeroPoint;
                ReferencePoint2 = ReferencePoint;
                ReferencePoint3 = ReferencePoint;
            }
        }

        public string PlcVersion
        {
            get => _plcVersion;
            set
            {
                // Ordinal comparison, so a change in letter case alone counts as a change and
                // raises an event.
                if (string.Equals(_plcVersion, value, StringComparison.Ordinal))
                    return;
                _plcVersion = value;
                OnPropertyChanged();
            }
        }
        private string _plcVersion = "xxx";

        public string Checksum
        {
            get => _checksum;
            set
            {
                if (string.Equals(_checksum, value, StringComparison.Ordinal))
                    return;
                _checksum = value;
                OnPropertyChanged();
            }
        }

        private string _checksum;

        public ObservableCollection<CommandStep> CommandSteps
        {
            get => _commandSteps;
            set
            {
                // ObservableCollection does not override Equals, so this compares references.
                // Assigning a new collection raises a change even with the same items, while
                // adding or removing items in the current one does not pass through here.
                if (Equals(_commandSteps, value))
                    return;
                _commandSteps = value;
                OnPropertyChanged();
            }
        }

        private ObservableCollection<CommandStep> _commandSteps;

        public ObservableCollection<CommandStep> ManualCommandSteps
        {
            get => _manualCommandSteps;
            set
            {
                if (Equals(_manualCommandSteps, value))
                    return;
                _manualCommandSteps = value;
                OnPropertyChanged();
            }
        }

        private ObservableCollection<CommandStep> _manualCommandSteps;

        public bool UpsideDown
        {
            get => _upsideDown;
            set
            {
                if (_upsideDown == value)
                    return;
                _upsideDown = value;
                OnPropertyChanged();
            }
        }

        private bool _upsideDown;

        public bool StartShortPartInside
        {
            get => _startShortPartInside;
            set
            {
                if (_startShortPartInside == value)
                    return;
                _startShortPartInside = value;
                OnPropertyChanged();
            }
        }

        private bool _startShortPartInside;

        public int BowIndex
        {
            get => _bowIndex;
            set
            {
                if (_bowIndex == value)
                    return;
                _bowIndex = value;
                OnPropertyChanged();
            }
        }

        private int _bowIndex;

        public bool IsCutting
        {
            get => _isCutting;
            set
            {
                if (_isCutting == value)
                    return;
                _isCutting = value;
                OnPropertyChanged();
            }
        }

        private bool _isCutting;

        public double RawSheetSize
        {
            get => _rawSheetSize;
            set
            {
                if (_rawSheetSize == value)
                    return;
                _rawSheetSize = value;
                // DisplayRawSheetSize is derived from this value, so views bound to the converted
                // form are told to re-read it before the raw property's own event.
                OnPropertyChanged(nameof(DisplayRawSheetSize));
                OnPropertyChanged();
            }
        }

        private double _rawSheetSize;

        [JsonIgnore]
        public double DisplayRawSheetSize
        {
            // Nothing is cached: each read checks IsInch, so switching that flag changes what is
            // shown without touching the stored value.
            get
            {
                if (MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
                    return App.ToInch(RawSheetSize);
                return RawSheetSize;
            }
            set
            {
                // The guard compares in display units, so re-entering the value already shown does
                // nothing.
                if (DisplayRawSheetSize == value)
                    return;
                if (MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
                    RawSheetSize = App.ToMM(value);
                else
                    RawSheetSize = value;
                OnPropertyChanged();
            }
        }


        [JsonIgnore] private bool _useGripper;

        /// <summary>
        /// Turning the gripper off also turns the table off; turning it on changes no other flag.
        /// </summary>
        public bool IsUseGripper
        {
            get => _useGripper;
            set
            {
                if (_useGripper == value)
                    return;
                _useGripper = value;
                OnPropertyChanged();

                if (!_useGripper)
                {
                    IsUseTable = false;
                }
            }
        }
        
        
        [JsonIgnore] private bool _notUseGripper;

        /// <summary>
        /// Turning this on clears the table, the gripper and IsGripperOff; turning it off leaves
        /// them as they are.
        /// </summary>
        public bool IsNotUseGripper
        {
            get => _notUseGripper;
            set
            {
                if (_notUseGripper == value)
                    return;
                _notUseGripper = value;
                OnPropertyChanged();
                if (_notUseGripper)
                {
                    IsUseTable = false;
                    IsUseGripper = false;
                    IsGripperOff = false;
                }
            }
        }
        
        [JsonIgnore] private bool _gripperOff;

        /// <summary>
        /// Example: with table and gripper on, setting this true sets IsUseTable false, which does
        /// nothing further when going false. IsUseGripper false then finds the table already off,
        /// and IsNotUseGripper is cleared, so only this flag stays on.
        /// </summary>
        public bool IsGripperOff
        {
            get => _gripperOff;
            set
            {
                if (_gripperOff == value)
                    return;
                _gripperOff = value;
                OnPropertyChanged();
                if (_gripperOff)
                {
                    IsUseTable = false;
                    IsUseGripper = false;
                    IsNotUseGripper = false;
                }
            }
        }
        
        [JsonIgnore] private bool _usetable;

        /// <summary>
        /// The table needs the gripper, so switching it on forces IsUseGripper on and both
        /// off-style flags off. Switching it off leaves the gripper flags unchanged.
        /// </summary>
        public bool IsUseTable
        {
            get => _usetable;
            set
            {
                if (_usetable == value)
                    return;
                _usetable = value;
                OnPropertyChanged();

                if (IsUseTable)
                {
                    IsUseGripper = true;
                    IsNotUseGripper = false;
                    IsGripperOff = false;
                }
            }
        }

        public double ClampOpenLoading
        {
            get => _clampOpenLoading;
            set
            {
                if (_clampOpenLoading == value)
                    return;
                _clampOpenLoading = value;
                OnPropertyChanged(nameof(DisplayClampOpenLoading));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts at 7, the lower bound that DisplayClampOpenLoading enforces.
        /// </summary>
        private double _clampOpenLoading = 7;

        [JsonIgnore]
        public double DisplayClampOpenLoading
        {
            get
            {
                if (MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
                    return App.ToInch(ClampOpenLoading);
                return ClampOpenLoading;
            }
            set
            {
                if (DisplayClampOpenLoading == value)
                    return;
                var tmpValue = value;
                if (MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
                    tmpValue = App.ToMM(value);
                // The limits are applied after conversion, so 7 and 140 are in stored units. In
                // metric, entering 200 stores 140 and entering 3 stores 7. Setting
                // ClampOpenLoading directly skips these limits.
                if (tmpValue < 7)
                    tmpValue = 7;
                if (tmpValue > 140)
                    tmpValue = 140;
                ClampOpenLoading = tmpValue;
                // Raised again because a clamped entry can leave ClampOpenLoading unchanged, for
                // example 200 typed while 140 is stored. That setter then raises nothing, and
                // without this event the view would keep showing 200.
                OnPropertyChanged(nameof(DisplayClampOpenLoading));
            }
        }

        public bool IsBendCutSeq
        {
            get => _isBendCutSeq;
            set
            {
                if (_isBendCutSeq == value)
                    return;
                _isBendCutSeq = value;
                OnPropertyChanged();
            }
        }

        private bool _isBendCutSeq;

        public bool UseSegmentedGripper
        {
            get => _useSegmentedGripper;
            set
            {
                if (_useSegmentedGripper == value)
                    return;
                _useSegmentedGripper = value;
                OnPropertyChanged();
            }
        }

        private bool _useSegmentedGripper;

        public double RawSheetWidth
        {
            get => _rawSheetWidth;
            set
            {
                if (_rawSheetWidth == value)
                    return;
                _rawSheetWidth = value;
                OnPropertyChanged(nameof(DisplayRawSheetWidth));
                OnPropertyChanged();
            }
        }

        private double _rawSheetWidth = 1150;

        [JsonIgnore]
        public double DisplayRawSheetWidth
        {
            get
            {
                if (MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
                    return App.ToInch(RawSheetWidth);
                return RawSheetWidth;
            }
            set
            {
                if (DisplayRawSheetWidth == value)
                    return;
                if (MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
                    RawSheetWidth = App.ToMM(value);
                else
                    RawSheetWidth = value;
                // Raised here as well as by RawSheetWidth, so the converted form refreshes even
                // when the stored value did not change.
                OnPropertyChanged(nameof(DisplayRawSheetWidth));
            }
        }

        public SetupType SetupType
        {
            get => _setupType;
            set
            {
                if (_setupType == value)
                    return;
                _setupType = value;
                OnPropertyChanged();
            }
        }

        private SetupType _setupType;

        public Bow[] BendPos
        {
            get => _bendPos;
            set
            {
                // Arrays compare by reference, so only a new array raises a change. Edits to the
                // bows inside it, such as those made by Reset and CopyFlipRotate, raise none.
                if (Equals(_bendPos, value))
                    return;
                _bendPos = value;
                OnPropertyChanged();
            }
        }

        private Bow[] _bendPos;

        public bool IsColorUp
        {
            get => _isColorUp;
            set
            {
                if (_isColorUp == value)
                    return;
                _isColorUp = value;
                OnPropertyChanged();
            }
        }

        private bool _isColorUp;

        public double UserDefinedToolRadius
        {
            get => _userDefinedToolRadius;
            set
            {
                if (_userDefinedToolRadius == value)
                    return;
                _userDefinedToolRadius = value;
                OnPropertyChanged();
            }
        }

        private double _userDefinedToolRadius;

        public double MaxBendAngle
        {
            get => _maxBendAngle;
            set
            {
                if (_maxBendAngle == value)
                    return;
                _maxBendAngle = value;
                OnPropertyChanged();
            }
        }

        private double _maxBendAngle;

        public bool IsCollision
        {
            get => _isCollision;
            set
            {
                if (_isCollision == value)
                    return;
                _isCollision = value;
                OnPropertyChanged();
            }
        }

        private bool _isCollision;

        public double ClampingOpenEnd
        {
            get => _clampingOpenEnd;
            set
            {
                if (_clampingOpenEnd == value)
                    return;
                _clampingOpenEnd = value;
                OnPropertyChanged();
            }
        }

        private double _clampingOpenEnd;

        /// <summary>
        /// Each of the three reference points notifies its Display counterpart before itself, so
        /// bound views of either form stay in step.
        /// </summary>
        public double ReferencePoint
        {
            get => _referencePoint;
            set
            {
                if (_referencePoint == value)
                    return;
                _referencePoint = value;
                OnPropertyChanged(nameof(DisplayReferencePoint));
                OnPropertyChanged();
            }
        }

        private double _referencePoint;

        public double ReferencePoint2
        {
            get => _referencePoint2;
            set
            {
                if (_referencePoint2 == value)
                    return;
                _referencePoint2 = value;
                OnPropertyChanged(nameof(DisplayReferencePoint2));
                OnPropertyChanged();
            }
        }

        private double _referencePoint2;

        public double ReferencePoint3
        {
            get => _referencePoint3;
            set
            {
                if (_referencePoint3 == value)
                    return;
                _referencePoint3 = value;
                OnPropertyChanged(nameof(DisplayReferencePoint3));
                OnPropertyChanged();
            }
        }

        private double _referencePoint3;

        public double OverlapGap
        {
            get => _overlapGap;
            set
            {
                if (_overlapGap == value)
                    return;
                _overlapGap = value;
                OnPropertyChanged();
            }
        }

        private double _overlapGap = 0.1;

        public ProfileMaterialSettings ProfileMaterialSettings
        {
            get => _profileMaterialSettings;
            set
            {
                if (Equals(_profileMaterialSettings, value))
                    return;
                _profileMaterialSettings = value;
                OnPropertyChanged();
            }
        }

        private ProfileMaterialSettings _profileMaterialSettings;

        /// <summary>
        /// Maps a bow id to that bow's property values. As a public field rather than a property,
        /// replacing it or editing it raises no change event. Entries come from SetProperty or
        /// InitProperty and are pruned by VerifyBendSetup.
        /// </summary>
        public Dictionary<string, Dictionary<BowProperty, BowPropertyValue>> CustomProperties = new();

        [JsonIgnore]
        public double DisplayReferencePoint
        {
            get
            {
                if (MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
                    return App.ToInch(ReferencePoint);
                return ReferencePoint;
            }
            set
            {
                // Compares in display units, then converts back through App.ToMM when IsInch is on
                // before storing; the same pattern holds for the other two reference points.
                if (DisplayReferencePoint == value)
                    return;
                if (MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
                    ReferencePoint = App.ToMM(value);
                else
                    ReferencePoint = value;
                OnPropertyChanged(nameof(DisplayReferencePoint));
            }
        }

        [JsonIgnore]
        public double DisplayReferencePoint2
        {
            get
            {
                if (MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
                    return App.ToInch(ReferencePoint2);
                return ReferencePoint2;
            }
            set
            {
                if (DisplayReferencePoint2 == value)
                    return;
                if (MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
                    ReferencePoint2 = App.ToMM(value);
                else
                    ReferencePoint2 = value;
                OnPropertyChanged(nameof(DisplayReferencePoint2));
            }
        }

        [JsonIgnore]
        public double DisplayReferencePoint3
        {
            get
            {
                if (MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
                    return App.ToInch(ReferencePoint3);
                return ReferencePoint3;
            }
            set
            {
                if (DisplayReferencePoint3 == value)
                    return;
                if (MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
                    ReferencePoint3 = App.ToMM(value);
                else
                    ReferencePoint3 = value;
                OnPropertyChanged(nameof(DisplayReferencePoint3));
            }
        }

        /// <summary>
        /// Matches bows by array position, not by ID, and stops at the shorter array. With 5 source
        /// bows and 3 here, only the first 3 receive Flip and Rotate; if either array is null,
        /// nothing happens.
        /// </summary>
        public void CopyFlipRotate(Bow[] orig)
        {
            if (orig != null && BendPos != null)
            {
                for (int i = 0; i < orig.Length && i < BendPos.Length; i++)
                {
                    BendPos[i].Flip = orig[i].Flip;
                    BendPos[i].Rotate = orig[i].Rotate;
                }
            }
        }

        /// <summary>
        /// The reverse of CopyFlipRotate: it writes into dest by position and also carries
        /// DefaultIsSmartBend, which CopyFlipRotate does not read back.
        /// </summary>
        public void CopyToFlipRotate(Bow[]? dest)
        {
            if (dest != null && BendPos != null)
            {
                for (int i = 0; i < dest.Length && i < BendPos.Length; i++)
                {
                    dest[i].Flip = BendPos[i].Flip;
                    dest[i].Rotate = BendPos[i].Rotate;
                    dest[i].DefaultIsSmartBend = BendPos[i].DefaultIsSmartBend;
                }
            }
        }


        /// <summary>
        /// Restores every bow's Pos from its OrigPos; a null BendPos is left alone and nothing else
        /// is reset.
        /// </summary>
        public void Reset()
        {
            if (BendPos != null)
            {
                for (int i = 0; i < BendPos.Length; i++)
                {
                    BendPos[i].Pos = BendPos[i].OrigPos;
                }
            }
        }
        
        /// <summary>
        /// Finds the first bow whose ID equals the given id or its reversed pair, and returns null
        /// when none matches or BendPos is null.
        /// </summary>
        public Bow GetBow(string id)
        {
            if (BendPos != null)
            {
                var inverseid = "";
                if (id.Length > 2)
                {
                    // The first and last characters are dropped and the rest is split on commas,
                    // with the first two parts swapped. For "(3,7)", tmp is "3,7" and inverseid
                    // becomes "(7,3)", so a bow stored either way is found. Ids of two characters
                    // or fewer get no reversed form.
                    var tmp = id.Substring(1, id.Length - 2);
                    var tmpdata = tmp.Split(',');
                    inverseid = string.Format("({0},{1})", tmpdata[1], tmpdata[0]);
                }

                for (int i = 0; i < BendPos.Length; i++)
                {
                    if (BendPos[i].ID == id || BendPos[i].ID == inverseid)
                        return BendPos[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Concatenates the scalar settings with no separators, booleans as True or False and
        /// numbers with two decimals. Through the invariant culture the separator is always a dot,
        /// so a ReferencePoint of 5 gives 5.00 on any locale. Then come one line per bow, one per
        /// manual command step and one key:value line per custom property, and last the profile
        /// material settings or the word null. CommandSteps, Checksum and the display values are
        /// not included.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(SetupType);
            sb.Append(PlcVersion);
            sb.Append(UpsideDown);
            sb.Append(string.Format(CultureInfo.InvariantCulture, "{0:0.00}", ReferencePoint));
            sb.Append(string.Format(CultureInfo.InvariantCulture, "{0:0.00}", ReferencePoint2));
            sb.Append(string.Format(CultureInfo.InvariantCulture, "{0:0.00}", ReferencePoint3));
            sb.Append(string.Format(CultureInfo.InvariantCulture, "{0:0.00}", OverlapGap));
            sb.Append(string.Format(CultureInfo.InvariantCulture, "{0:0.00}", ClampOpenLoading));
            sb.Append(IsCutting);
            sb.Append(IsUseTable);
            sb.Append(IsUseGripper);
            sb.Append(IsGripperOff);
            sb.Append(string.Format(CultureInfo.InvariantCulture, "{0:0.00}", ClampingOpenEnd));
            sb.Append(IsBendCutSeq);
            sb.Append(UseSegmentedGripper);
            sb.Append(string.Format(CultureInfo.InvariantCulture, "{0:0.00}", RawSheetWidth));

            if (BendPos != null)
            {
                for (int i = 0; i < BendPos.Length; i++)
                {
                    sb.AppendLine(BendPos[i].ToString());
                }
            }

            for (int i = 0; i < ManualCommandSteps.Count; i++)
            {
                sb.AppendLine(ManualCommandSteps[i].ToString());
            }

            foreach (var p in CustomProperties)
            {
                foreach (var v in p.Value)
                    sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0}:{1}", v.Key, v.Value.ToString()));
            }
            
            if (ProfileMaterialSettings != null)
                sb.Append(ProfileMaterialSettings.ToString());
            else
                sb.Append("null");

            return sb.ToString();
        }

        /// <summary>
        /// Overwrites: any existing value for p under this id is removed before the new double
        /// value is added. The id's inner map is created on first use.
        /// </summary>
        public void SetProperty(string id, BowProperty p, double value)
        {
            if (!CustomProperties.ContainsKey(id))
                CustomProperties[id] = new Dictionary<BowProperty, BowPropertyValue>();
            if (CustomProperties.ContainsKey(id))
            {
                if (CustomProperties[id].ContainsKey(p))
                    CustomProperties[id].Remove(p);
            }

            CustomProperties[id].Add(p, new BowPropertyDoubleValue(value));
        }

        /// <summary>
        /// Same overwrite rule as the double overload, but a boolean value is stored; the kind
        /// stored decides which getter reads it.
        /// </summary>
        public void SetProperty(string id, BowProperty p, bool value)
        {
            if (!CustomProperties.ContainsKey(id))
                CustomProperties[id] = new Dictionary<BowProperty, BowPropertyValue>();
            if (CustomProperties.ContainsKey(id))
            {
                if (CustomProperties[id].ContainsKey(p))
                    CustomProperties[id].Remove(p);
            }

            CustomProperties[id].Add(p, new BowPropertyBooleanValue(value));
        }

        /// <summary>
        /// Sets a default only: if the id already holds a value for p, that value is kept. The
        /// inner map is still created for a new id.
        /// </summary>
        public void InitProperty(string id, BowProperty p, double value)
        {
            if (!CustomProperties.ContainsKey(id))
                CustomProperties[id] = new Dictionary<BowProperty, BowPropertyValue>();
            if (CustomProperties.ContainsKey(id))
            {
                if (CustomProperties[id].ContainsKey(p))
                    return;
            }

            CustomProperties[id].Add(p, new BowPropertyDoubleValue(value));
        }

        /// <summary>
        /// Removes one entry. The id's inner map stays even when it becomes empty, so the id is
        /// still listed in CustomProperties and still checked by VerifyBendSetup.
        /// </summary>
        public void RemoveProperty(string id, BowProperty p)
        {
            if (CustomProperties.ContainsKey(id))
            {
                if (CustomProperties[id].ContainsKey(p))
                    CustomProperties[id].Remove(p);
            }
        }

        /// <summary>
        /// The null test comes first because Dictionary.ContainsKey throws on a null key.
        /// </summary>
        public bool HasProperty(string id, BowProperty p)
        {
            return (id != null && CustomProperties.ContainsKey(id) && CustomProperties[id].ContainsKey(p));
        }

        /// <summary>
        /// Returns 0 when the id is null or has no value for p, so a missing value and a stored 0
        /// look the same to callers.
        /// </summary>
        public double GetDoubleProperty(string id, BowProperty p)
        {
            if (id != null && CustomProperties.ContainsKey(id) && CustomProperties[id].ContainsKey(p))
            {
                return (CustomProperties[id][p] as BowPropertyDoubleValue).Value;
            }

            return 0;
        }

        /// <summary>
        /// Returns false when the id is null or the value is absent, just as GetDoubleProperty
        /// returns 0.
        /// </summary>
        public bool GetBooleanProperty(string id, BowProperty p)
        {
            if (id != null && CustomProperties.ContainsKey(id) && CustomProperties[id].ContainsKey(p))
            {
                return (CustomProperties[id][p] as BowPropertyBooleanValue).Value;
            }

            return false;
        }

        /// <summary>
        /// Drops custom properties whose id matches no bow, either directly or reversed through
        /// GetBow. When BendPos is null, GetBow finds nothing and every entry is removed.
        /// </summary>
        public void VerifyBendSetup()
        {
            List<string> ids = [];
            foreach (var cp in CustomProperties)
            {
                string id = cp.Key;
                var bow = GetBow(id);
                if (bow == null)
                {
                    ids.Add(id);
                }
            }

            // Ids are collected first and removed afterwards, because removing from a Dictionary
            // while enumerating it throws InvalidOperationException.
            foreach (var id in ids)
                CustomProperties.Remove(id);
        }

        /// <summary>
        /// Shallow copy: unlike the copy constructor, the clone shares the CommandSteps and
        /// ManualCommandSteps collections, the BendPos array and the CustomProperties dictionary
        /// with the original, so edits inside them show in both. No setters run, so no change
        /// events fire.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
