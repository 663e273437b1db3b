/*
 * Holds one sheet-metal profile as a bindable model: name, material, sheet sizes, the ordered edge
 * sequence, the bend setup and optional length variants. Each setter raises change notifications
 * for itself and for the derived display values that read it. Edges are added or removed at either
 * end through AddSequenceLine, AddSequenceCurve and RemoveSequenceStep, which take IDs from one
 * shared counter and turn bends steeper than 150 degrees into hems. Angle IDs of the form "(a,b)"
 * name the bend between two neighbouring edges and link sequence steps to bend setup entries.
 * CalculateSheetWidth derives the flat width, CalculateChecksum hashes the editable state, Export
 * and FromProfex convert to and from Profex, and the variant methods overwrite step values in
 * place, so the Original variant has to be re-applied before variants are dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Seltevik.Core;
using Seltevik.Core.Data;
using Seltevik.Core.Material;
using Seltevik.Core.Util;
using Seltevik.App.Services;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight.Ioc;
using Seltevik.Config;
using Seltevik.Core.Data.profex;
using Seltevik.Localization;
using Newtonsoft.Json;
using Formatting = Newtonsoft.Json.Formatting;
using Image = System.Drawing.Image;
using MessageBox = System.Windows.MessageBox;
using System.Diagnostics;
using System.IO;
using System.Text;
using Seltevik.PLC;
using Seltevik.Simulation;
using Path = System.IO.Path;
using System.Globalization;
using Newtonsoft.Json.Linq;
using Seltevik.App.Core.Variants;

namespace Seltevik.App.Core
{
    [Serializable]
    public partial class Profile : BaseInpcProvider, ICloneable
    {
        private string _profileName;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _material;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _length;

        /// <summary>
        /// Marked NonSerialized, so this image string is left out of field-based serialization of
        /// this [Serializable] class; FromProfex fills it with a base64-encoded bitmap.
        /// </summary>
        [NonSerialized]
        private string _smallImage;

        [NonSerialized]
        private string _largeImage;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DateTime _lastRun;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _profileWidth;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _profileWidth2;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _profileLength;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _flatSheetSize;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _angleCorrection;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private uint _numberOfPieces;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _colorSide;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _color = string.Empty;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _currentBackGaugeLeft;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _requestedBackGaugeLeft;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _currentBackGaugeRight;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _requestedBackGaugeRight;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _currentBendingAngle;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _requestedBendingAngle;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _currentClampingBeamWidth;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _requestedClampingBeamWidth;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isRunning;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isPaused;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _checksum;

        /// <summary>
        /// Set together with _checksum in UpdateChecksum; unlike Checksum, its property carries
        /// JsonIgnore, so only Checksum is written to JSON.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _filechecksum;

        /// <summary>
        /// Ordered edges of the profile; the first step's Angle is the drawing orientation
        /// (DrawingAngle), and each later step's Angle is the bend between it and the step before
        /// it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ObservableCollection<SequenceStep> _sequence;

        /// <summary>
        /// Counter behind GetNextEdgeId; it only grows, so removing steps never frees an ID for
        /// reuse, and its property is not JsonIgnored, so numbering continues after a reload.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _nextSeqNumber = 0;

        /// <summary>
        /// Reset to true at the start of each CheckSequenceNumber pass and cleared when that pass
        /// had to assign a missing step ID.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _validSequence;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private BendSetup _bendSetup;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _editField;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isImport = false;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isStickTogether = false;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _changeInsideOut = false;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DimReference _dimReference = DimReference.Inner;

        /// <summary>
        /// Name of the variant whose values were last copied into the sequence by ActivateVariant;
        /// "Original" for the snapshot variant and empty after RemoveAllVariants.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _currentVariant = string.Empty;

        /// <summary>
        /// Filled by CreateMultiPartFromConical with one "Original" snapshot followed by pieces
        /// named "1", "2", and so on.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<ProfileVariant> _variants = new List<ProfileVariant>();


        public string ProfileName
        {
            get { return _profileName; }
            set
            {
                if (String.Equals(_profileName, value, StringComparison.Ordinal))
                    return;
                _profileName = value;
                OnPropertyChanged();
            }
        }

        public string Material
        {
            get { return _material; }
            // Mass, Thickness and ToolRadius all read MaterialData, which is looked up from this
            // ID, so they are re-announced here along with MaterialData itself.
            set
            {
                if (String.Equals(_material, value, StringComparison.Ordinal))
                    return;
                _material = value;
                OnPropertyChanged(nameof(MaterialData));
                OnPropertyChanged(nameof(Mass));
                OnPropertyChanged(nameof(MassString));
                OnPropertyChanged(nameof(Thickness));
                OnPropertyChanged(nameof(ToolRadius));
                OnPropertyChanged();
            }
        }

        [JsonIgnore]
        public Material MaterialData
        {
            // The getter has a side effect: when the stored ID matches no material, it falls back
            // to the configured default material and writes that ID back through the Material
            // setter, which raises change notifications. It returns null only if the default
            // cannot be found either.
            get
            {
                Material material = MaterialService.Default.GetMaterialById(Material);

                if (material == null)
                {
                    material = MaterialService.Default.GetMaterialById(MachineConfigService.Instance.ConfigData.AppConfig.DefaultMaterial);
                    if (material != null)
                        this.Material = material.ID.ToString();
                }
                return material;
            }
        }

        [JsonIgnore]
        public double Mass
        {
            // Multiplies length, width, thickness and density, then divides by 1000 twice to scale
            // the product down, and rounds to two decimals. In inch mode the result is also
            // divided by 0.453592, matching the "lbs" label that MassString uses; for example, 2
            // kg becomes 4.41.
            get
            {
                if (MaterialData == null)
                    return 0;
                if (MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
                    return Math.Round(ProfileLength * ProfileWidth * MaterialData.Thickness * MaterialData.MassDensity / 1000 / 1000 / 0.453592, 2);
                else
                    return Math.Round(ProfileLength * ProfileWidth * MaterialData.Thickness * MaterialData.MassDensity / 1000 / 1000, 2);
            }
        }

        [JsonIgnore]
        public string MassString
        {
            // Appends the unit suffix to Mass; with no material it returns a zero string in the
            // configured unit instead of reading Mass.
            get
            {
                if (MaterialData == null)
                {
                    if (MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
                        return "0 lbs";
                    else
                        return "0 kg";
                }
                if (MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
                    return $"{Mass} lbs";
                else
                    return $"{Mass} kg";
            }
        }

        public double Length
        {
            get { return _length; }
            set
            {
                if (_length == value)
                    return;
                _length = value;
                OnPropertyChanged();
            }
        }

        public string SmallImage
        {
            get { return _smallImage; }
            set
            {
                if (String.Equals(_smallImage, value, StringComparison.Ordinal))
                    return;
                _smallImage = value;
                OnPropertyChanged();
            }
        }

        public string LargeImage
        {
            get { return _largeImage; }
            set
            {
                if (String.Equals(_largeImage, value, StringComparison.Ordinal))
                    return;
                _largeImage = value;
                OnPropertyChanged();
            }
        }

        [JsonIgnore]
        public double DrawingAngle
        {
            // Stored nowhere of its own: it reads and writes the first step's Angle. With an empty
            // sequence the getter returns 0 and the setter stores nothing but still raises the
            // notification.
            get
            {
                if (Sequence.Count > 0)
                    return Sequence[0].Angle;
                else
                    return 0;
            }
            set
            {
                if (this.DrawingAngle == value)
                    return;
                if (Sequence.Count > 0)
                    Sequence[0].Angle = value;
                OnPropertyChanged();
            }
        }

        public DateTime LastRun
        {
            get { return _lastRun; }
            set
            {
                if (DateTime.Equals(_lastRun, value))
                    return;
                _lastRun = value;
                OnPropertyChanged();
            }
        }

        public double ProfileWidth
        {
            get { return _profileWidth; }
            // Mass, MassString and DisplayProfileWidth are computed from this value, so the setter
            // notifies them as well.
            set
            {
                if (_profileWidth == value)
                    return;
                _profileWidth = value;
                OnPropertyChanged(nameof(Mass));
                OnPropertyChanged(nameof(MassString));
                OnPropertyChanged(nameof(DisplayProfileWidth));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// JsonIgnore, so this second width exists only at run time; DisplayProfileWidth2 is its
        /// display counterpart.
        /// </summary>
        [JsonIgnore]
        public double ProfileWidth2
        {
            get { return _profileWidth2; }
            set
            {
                if (_profileWidth2 == value)
                    return;
                _profileWidth2 = value;
                OnPropertyChanged(nameof(DisplayProfileWidth2));
                OnPropertyChanged();
            }
        }

        public double ProfileLength
        {
            get { return _profileLength; }
            set
            {
                if (_profileLength == value)
                    return;
                _profileLength = value;
                OnPropertyChanged(nameof(Mass));
                OnPropertyChanged(nameof(MassString));
                OnPropertyChanged(nameof(DisplayProfileLength));
                OnPropertyChanged();
            }
        }

        public double FlatSheetSize
        {
            get { return _flatSheetSize; }
            set
            {
                if (_flatSheetSize == value)
                    return;
                _flatSheetSize = value;
                OnPropertyChanged(nameof(DisplayFlatSheetSize));
                OnPropertyChanged();
            }
        }

        public double AngleCorrection
        {
            get { return _angleCorrection; }
            set
            {
                if (_angleCorrection == value)
                    return;
                _angleCorrection = value;
                OnPropertyChanged();
            }
        }

        public uint NumberOfPieces
        {
            get { return _numberOfPieces; }
            set
            {
                if (_numberOfPieces == value)
                    return;
                _numberOfPieces = value;
                OnPropertyChanged();
            }
        }

        public int ColorSide
        {
            get { return _colorSide; }
            set
            {
                if (_colorSide == value)
                    return;
                _colorSide = value;
                OnPropertyChanged();
            }
        }

        public string Color
        {
            get { return _color; }
            set
            {
                if (String.Equals(_color, value, StringComparison.Ordinal))
                    return;
                _color = value;
                OnPropertyChanged();
            }
        }

        [JsonIgnore]
        public double DisplayProfileLength
        {
            // Storage is always ProfileLength in millimetres; in inch mode the getter converts on
            // the way out and the setter converts back with App.ToMM before storing.
            get
            {
                if (MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
                {
                    return App.ToInch(this.ProfileLength);
                }
                else
                    return this.ProfileLength;
            }
            set
            {
                // The comparison is done in display units, so entering the value that is already
                // shown changes nothing, even if the stored millimetre value would round
                // differently.
                if (this.DisplayProfileLength == value)
                    return;
                if (MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
                {
                    this.ProfileLength = App.ToMM(value);
                }
                else
                    this.ProfileLength = value;
                OnPropertyChanged(nameof(DisplayProfileLength));
            }
        }

        [JsonIgnore]
        public double DisplayProfileWidth
        {
            // Unlike DisplayProfileLength, the metric branch rounds to two decimals; the inch
            // branch returns App.ToInch unchanged.
            get
            {
                if (MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
                {
                    return App.ToInch(this.ProfileWidth);
                }
                else
                    return Math.Round(this.ProfileWidth, 2);
            }
            set
            {
                if (this.DisplayProfileWidth == value)
                    return;
                if (MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
                {
                    this.ProfileWidth = App.ToMM(value);
                }
                else
                    this.ProfileWidth = value;
                OnPropertyChanged(nameof(DisplayProfileWidth));
            }
        }

        [JsonIgnore]
        public double DisplayProfileWidth2
        {
            get
            {
                if (MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
                {
                    return App.ToInch(this.ProfileWidth2);
                }
                else
                    return Math.Round(this.ProfileWidth2, 2);
            }
        }

        [JsonIgnore]
        public double DisplayFlatSheetSize
        {
            // FromProfex fills FlatSheetSize as width times length divided by 1,000,000. In inch
            // mode the value is multiplied by 10.7639 to go with the "sq ft" unit from UnitArea,
            // so 2.5 becomes 26.91.
            get
            {
                if (MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
                {
                    return Math.Round(this.FlatSheetSize * 10.7639, 2);
                }
                else
                    return Math.Round(this.FlatSheetSize, 2);
            }
        }

        [JsonIgnore]
        public string UnitArea
        {
            get
            {
                if (MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
                    return "sq ft";
                return "m²";
            }
        }

        [JsonIgnore]
        public string Unit
        {
            get
            {
                if (MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
                    return "inch";
                return "mm";
            }
        }

        [JsonIgnore]
        public string Thickness
        {
            // Reads MaterialData, so the getter may also trigger the default-material fallback
            // described on MaterialData.
            get
            {
                if (MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
                {
                    return $"{App.ToInch(MaterialData.Thickness)} inch";
                }
                else
                    return $"{Math.Round(MaterialData.Thickness, 2)} mm";
            }
        }


        /// <summary>
        /// The current and requested gauge, angle and clamping-beam values below are all
        /// JsonIgnore: they hold run-time state only and are never saved with the profile.
        /// </summary>
        [JsonIgnore]
        public double CurrentBackGaugeLeft
        {
            get { return _currentBackGaugeLeft; }
            set
            {
                if (_currentBackGaugeLeft == value)
                    return;
                _currentBackGaugeLeft = value;
                OnPropertyChanged();
            }
        }

        [JsonIgnore]
        public double RequestedBackGaugeLeft
        {
            get { return _requestedBackGaugeLeft; }
            set
            {
                if (_requestedBackGaugeLeft == value)
                    return;
                _requestedBackGaugeLeft = value;
                OnPropertyChanged();
            }
        }

        [JsonIgnore]
        public double CurrentBackGaugeRight
        {
            get { return _currentBackGaugeRight; }
            set
            {
                if (_currentBackGaugeRight == value)
                    return;
                _currentBackGaugeRight = value;
                OnPropertyChanged();
            }
        }

        [JsonIgnore]
        public double RequestedBackGaugeRight
        {
            get { return _requestedBackGaugeRight; }
            set
            {
                if (_requestedBackGaugeRight == value)
                    return;
                _requestedBackGaugeRight = value;
                OnPropertyChanged();
            }
        }

        [JsonIgnore]
        public double CurrentBendingAngle
        {
            get { return _currentBendingAngle; }
            set
            {
                if (_currentBendingAngle == value)
                    return;
                _currentBendingAngle = value;
                OnPropertyChanged();
            }
        }

        [JsonIgnore]
        public double RequestedBendingAngle
        {
            get { return _requestedBendingAngle; }
            set
            {
                if (_requestedBendingAngle == value)
                    return;
                _requestedBendingAngle = value;
                OnPropertyChanged();
            }
        }

        [JsonIgnore]
        public double CurrentClampingBeam
        {
            get { return _currentClampingBeamWidth; }
            set
            {
                if (_currentClampingBeamWidth == value)
                    return;
                _currentClampingBeamWidth = value;
                OnPropertyChanged();
            }
        }

        [JsonIgnore]
        public double RequestedClampingBeam
        {
            get { return _requestedClampingBeamWidth; }
            set
            {
                if (_requestedClampingBeamWidth == value)
                    return;
                _requestedClampingBeamWidth = value;
                OnPropertyChanged();
            }
        }

        [JsonIgnore]
        public bool IsRunning
        {
            // IsStopped and IsNotStopped are computed from this flag, so the setter announces both
            // before announcing itself.
            get { return _isRunning; }
            set
            {
                if (_isRunning == value)
                    return;
                _isRunning = value;
                OnPropertyChanged(nameof(IsStopped));
                OnPropertyChanged(nameof(IsNotStopped));
                OnPropertyChanged(nameof(IsRunning));
            }
        }

        [JsonIgnore]
        public bool IsPaused
        {
            get { return _isPaused; }
            set
            {
                if (_isPaused == value)
                    return;
                _isPaused = value;
                OnPropertyChanged(nameof(IsNotStopped));
                OnPropertyChanged(nameof(IsPaused));
            }
        }

        /// <summary>
        /// These two differ: IsStopped looks only at IsRunning, while IsNotStopped is also true
        /// while paused. So a paused, not-running profile is both IsStopped and IsNotStopped.
        /// </summary>
        [JsonIgnore]
        public bool IsStopped => !IsRunning;

        [JsonIgnore]
        public bool IsNotStopped => IsRunning || IsPaused;

        /// <summary>
        /// Written by UpdateChecksum from CalculateChecksum; it is serialized with the profile,
        /// unlike FileChecksum.
        /// </summary>
        public string Checksum
        {
            get { return _checksum; }
            set
            {
                if (String.Equals(_checksum, value, StringComparison.Ordinal))
                    return;
                _checksum = value;
                OnPropertyChanged();
            }
        }

        [JsonIgnore]
        public string FileChecksum
        {
            get { return _filechecksum; }
            set
            {
                if (String.Equals(_filechecksum, value, StringComparison.Ordinal))
                    return;
                _filechecksum = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<SequenceStep> Sequence
        {
            get { return _sequence; }
            set
            {
                // Equals here compares collection references, so assigning the same collection
                // again raises nothing; DrawingAngle is re-announced because it reads the new
                // first step.
                if (Equals(_sequence, value))
                    return;
                _sequence = value;
                OnPropertyChanged(nameof(DrawingAngle));
                OnPropertyChanged();
            }
        }

        public int NextSeqNumber
        {
            get { return _nextSeqNumber; }
            set
            {
                if (_nextSeqNumber == value)
                    return;
                _nextSeqNumber = value;
                OnPropertyChanged();
            }
        }

        [JsonIgnore]
        public bool ValidSequence
        {
            get { return _validSequence; }
            // Private setter: only CheckSequenceNumber changes this flag.
            private set
            {
                if (_validSequence == value)
                    return;
                _validSequence = value;
                OnPropertyChanged();
            }
        }

        public BendSetup BendSetup
        {
            get { return _bendSetup; }
            set
            {
                if (Equals(_bendSetup, value))
                    return;
                _bendSetup = value;
                OnPropertyChanged(nameof(ToolRadius));
                OnPropertyChanged();
            }
        }

        [JsonIgnore]
        public double EditField
        {
            get { return _editField; }
            set
            {
                if (_editField == value)
                    return;
                _editField = value;
                OnPropertyChanged();
            }
        }

        [JsonIgnore]
        public double ToolRadius
        {
            // A non-zero UserDefinedToolRadius in the bend setup takes precedence; only a value of
            // exactly 0 falls back to the material's bend info.
            get
            {
                double toolRad;
                var setup = BendSetup;
                if (setup.UserDefinedToolRadius != 0)
                {
                    toolRad = setup.UserDefinedToolRadius;
                }
                else
                {
                    toolRad = MaterialData.MaterialBendInfo.ToolRadius;
                }
                return toolRad;
            }
        }

        [JsonIgnore]
        public bool IsImport
        {
            get { return _isImport; }
            set
            {
                if (_isImport == value)
                    return;
                _isImport = value;
                OnPropertyChanged();
            }
        }

        public bool IsStickTogether
        {
            get { return _isStickTogether; }
            set
            {
                if (_isStickTogether == value)
                    return;
                _isStickTogether = value;
                OnPropertyChanged();
            }
        }

        public bool ChangeInsideOut
        {
            get { return _changeInsideOut; }
            set
            {
                if (_changeInsideOut == value)
                    return;
                _changeInsideOut = value;
                OnPropertyChanged();
            }
        }

        public DimReference DimReference
        {
            get { return _dimReference; }
            set
            {
                if (_dimReference == value)
                    return;
                _dimReference = value;
                OnPropertyChanged();
            }
        }


        public string CurrentVariant
        {
            get { return _currentVariant; }
            set
            {
                if (String.Equals(_currentVariant, value, StringComparison.Ordinal))
                    return;
                _currentVariant = value;
                OnPropertyChanged(nameof(IsVariant));
                OnPropertyChanged();
            }
        }

        public List<ProfileVariant> Variants
        {
            get { return _variants; }
            set
            {
                if (Equals(_variants, value))
                    return;
                _variants = value;
                OnPropertyChanged(nameof(IsVariant));
                OnPropertyChanged();
            }
        }

        [JsonIgnore]
        public bool IsVariant
        {
            // Returns false when there are no variants or when the Original variant is the current
            // one. It returns true when another variant is current, and also when variants exist
            // but none is marked original.
            get
            {
                if (this.Variants.Count == 0)
                    return false;
                var original = Variants.Where(x => x.IsOriginal).FirstOrDefault();
                if (original != null)
                {
                    if(original.Name == CurrentVariant) 
                        return false;
                    else
                        return true;
                }
                return true;
            }
        }


        /// <summary>
        /// Sets Length rather than ProfileLength, and the dimension reference comes from
        /// configuration. The property setters run in sequence, so each assignment raises its own
        /// notifications.
        /// </summary>
        public Profile(string profileName, string material, double thickness, double length)
        {
            this.ProfileName = profileName;
            this.Material = material;
            this.Length = length;
            this.LastRun = DateTime.Now;
            this.LargeImage = null;
            this.SmallImage = null;
            this.Sequence = new ObservableCollection<SequenceStep>();
            this.BendSetup = new BendSetup();
            this.IsStickTogether = false;
            this.ChangeInsideOut = false;
            this.DimReference = MachineConfigService.Instance.ConfigData.AppConfig.DefaultDimensioning;
        }

        /// <summary>
        /// Parameterless form used by FromProfex and by deserialization paths. Material starts as
        /// the ID "Steel", and if that does not resolve, MaterialData falls back to the configured
        /// default. ColorSide -1 matches neither side that IsColorUp tests for.
        /// </summary>
        public Profile()
        {
            this.ProfileName = "";
            this.Material = "Steel";
            this.ProfileLength = MachineConfigService.Instance.ConfigData.AppConfig.DefaultSheetLength;
            this.DimReference = MachineConfigService.Instance.ConfigData.AppConfig.DefaultDimensioning;
            this.LastRun = DateTime.Now;
            this.BendSetup = new BendSetup();
            this.IsStickTogether = false;
            this.ChangeInsideOut = false;
            this.Sequence = new ObservableCollection<SequenceStep>();
            this.ColorSide = -1;
        }

        /// <summary>
        /// Same defaults as the parameterless constructor, with only the name supplied.
        /// </summary>
        public Profile(string name)
        {
            this.ProfileName = name;
            this.Material = "Steel";
            this.ProfileLength = MachineConfigService.Instance.ConfigData.AppConfig.DefaultSheetLength;
            this.LastRun = DateTime.Now;
            this.BendSetup = new BendSetup();
            this.IsStickTogether = false;
            this.ChangeInsideOut = false;
            this.Sequence = new ObservableCollection<SequenceStep>();
            this.ColorSide = -1;
            this.DimReference = MachineConfigService.Instance.ConfigData.AppConfig.DefaultDimensioning;
        }

        /// <summary>
        /// Stores the same fresh hash in both properties, so the two match right after this call.
        /// </summary>
        public void UpdateChecksum()
        {
            this.Checksum = CalculateChecksum();
            this.FileChecksum = this.Checksum;
        }

        public string CalculateChecksum()
        {
            // Builds one text from the name, every step's ToString, the bend setup's ToString and
            // the remaining editable fields, then hashes it. Fields not appended (images, LastRun,
            // ColorSide, NumberOfPieces, AngleCorrection, ChangeInsideOut, ProfileWidth2) do not
            // affect the result.
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(ProfileName);
            for (int i = 0; i < Sequence.Count; i++)
                sb.AppendLine(Sequence[i].ToString());

            if (BendSetup != null)
            {
                sb.AppendLine(BendSetup.ToString());
            }
            sb.Append(this.IsStickTogether);
            sb.Append(this.Material);
            sb.Append(this.Color);
            // Invariant culture with "0.00" keeps the text the same under any locale: 1200.5
            // becomes "1200.50" everywhere. Differences below the second decimal do not change the
            // hash.
            sb.Append(String.Format(CultureInfo.InvariantCulture, "{0:0.00}", Length));
            sb.Append(String.Format(CultureInfo.InvariantCulture, "{0:0.00}", ProfileWidth));
            sb.Append(String.Format(CultureInfo.InvariantCulture, "{0:0.00}", ProfileLength));
            sb.Append(String.Format(CultureInfo.InvariantCulture, "{0:0.00}", FlatSheetSize));
            sb.Append(DimReference.ToString());
            sb.Append(CurrentVariant);
            for (int i = 0; i < this.Variants.Count; i++)
                sb.Append(this.Variants[i].ToString());
            var checksum = "";
            // BitConverter.ToString gives dash-separated uppercase hex pairs; removing the dashes
            // leaves a 32-character hex string for the 16-byte MD5 digest.
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                checksum = BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(sb.ToString()))).Replace("-", string.Empty);
            }
            return checksum;
        }

        public void VerifyProfile()
        {
            if (BendSetup != null)
            {
                BendSetup.VerifyBendSetup();
            }
        }

        public object Clone()
        {
            // MemberwiseClone copies every field by reference, so the mutable members are replaced
            // next to keep the copy independent of the source.
            Profile profile = (Profile)this.MemberwiseClone();
            profile.BendSetup = (BendSetup)profile.BendSetup.Clone();
            profile.Sequence = new ObservableCollection<SequenceStep>(Sequence.Select(s => (SequenceStep)s.Clone()));
            // The cloned steps still point at the source profile until they are re-parented here.
            foreach (var step in profile.Sequence) step.Profile = profile;
            // The list is new, but the ProfileVariant objects in it are shared with the source
            // profile.
            profile.Variants = new List<ProfileVariant>(Variants);
            return profile;
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, which is why setters can call
        /// OnPropertyChanged() without an argument.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string name = "")
        {
            base.OnPropertyChanged(name);
        }

        private string GetEdgeId(int nbr)
        {
            // Builds a letter ID from a number using 'a' (code 97) as digit zero. Worked examples:
            // 0 gives "a", 25 gives "z", 26 gives "aa", 51 gives "az", 52 gives "ba".
            var res = "";
            var num = nbr;
            while (num / 26 > 0)
            {
                var num2 = num / 26 - 1;
                var character = Convert.ToChar(97 + num2);
                res = character.ToString();
                num /= 26;
            }
            res = res + Convert.ToChar(97 + nbr % 26);
            return res;
        }

        public string GetNextEdgeId()
        {
            // Returns the ID for the current counter value and then advances it, so consecutive
            // calls yield "a", "b", "c", and so on.
            var id = GetEdgeId(this.NextSeqNumber);
            this.NextSeqNumber++;
            return id;
        }

        public static string GetAngleId(string edgeId1, string edgeId2)
        {
            // Both IDs are trimmed, so " a" and "b " give "(a,b)".
            return "(" + edgeId1.Trim() + "," + edgeId2.Trim() + ")";
        }

        public static string[] ExtractEdgeId(string angleId)
        {
            // Drops the first and last characters and splits on the comma, so "(a,b)" gives
            // ["a","b"]. Input that is null, empty or does not start with '(' yields two empty
            // strings.
            var res = new string[2];
            res[0] = string.Empty;
            res[1] = string.Empty;
            if (angleId != null && angleId.Length > 0 && angleId[0] == '(')
            {
                var split = angleId.Substring(1, angleId.Length - 2).Split(',');
                res[0] = split[0];
                res[1] = split[1];
            }
            return res;
        }

        public void CheckSequenceNumber()
        {
            // Re-links every step and bend position to this profile, which deserialized or cloned
            // objects may lack. It also gives any step without an ID a fresh one, and reports that
            // through ValidSequence.
            this.ValidSequence = true;
            for (int i = 0; i < Sequence.Count; i++)
            {
                this.Sequence[i].Profile = this;
                if (Sequence[i].ID == null || Sequence[i].ID == string.Empty)
                {
                    this.ValidSequence = false;
                    Sequence[i].ID = GetNextEdgeId();
                }
            }
            
            if (this.BendSetup != null && this.BendSetup.BendPos != null)
            {
                for (int i = 0; i < this.BendSetup.BendPos.Length; i++)
                {
                    this.BendSetup.BendPos[i].Profile = this;
                }
            }
        }
        public SequenceStep AddSequenceCurve(double width, double height, double length, double angleInDegree, double lineAngle, bool flip, bool begin=false)
        {
            // With begin set, the angle is negated and Flip inverted before AddSequenceStep runs.
            // AddSequenceStep then overwrites Angle whenever the sequence is not empty, so the
            // negated value survives only as the very first step.
            var step = new SequenceCurve(this)
            {
                ID = GetNextEdgeId(),
                Length = Math.Round(length, 3),
                Conicity = 0,
                Angle = begin ? -Math.Round(angleInDegree, 1) : Math.Round(angleInDegree, 1),
                CurveBaseAngle = Math.Round(lineAngle, 1),
                CurveHeight = height,
                CurveWidth = width,
                Flip = begin ? !flip : flip
            };
            return AddSequenceStep(step, length, angleInDegree, lineAngle, begin);
        }

        public SequenceStep AddSequenceLine(double length, double angleInDegree, double lineAngle, bool begin = false)
        {
            // Length is rounded to three decimals and angle to one. AddSequenceStep may still
            // replace Angle with the hem-adjusted value or, at the start, with lineAngle.
            var step = new SequenceStep(this)
            {
                ID = GetNextEdgeId(),
                Length = Math.Round(length, 3),
                Conicity = 0,
                Angle = Math.Round(angleInDegree, 1)
            };
            return AddSequenceStep(step, length, angleInDegree, lineAngle, begin);
        }

        private SequenceStep AddSequenceStep(SequenceStep step,double length, double angleInDegree, double lineAngle, bool begin = false)
        {
            var com = 0.0;
            var type = ArcType.Normal;
            var angleInDegree2 = angleInDegree;

            // A bend steeper than 150 degrees in either direction is treated as a hem. The shorter
            // of the new leg and the neighbouring end leg (first step at the start, last step
            // otherwise) sets the geometry.
            if (Sequence.Count > 0 && Math.Abs(angleInDegree) > 150)
            {
                var lastL = 0.0;
                if (begin)
                    lastL = this.Sequence[0].Length;
                else
                    lastL = this.Sequence[Sequence.Count - 1].Length;
                com = this.CalcHemOpening(Math.Min(length, lastL), angleInDegree, true);

                // A computed opening of zero or less means the hem is closed, and the opening is
                // clamped to 0.
                if (com <= 0)
                {
                    com = 0;
                    type = ArcType.HemClosed;
                }
                else
                {
                    type = ArcType.HemOpen;
                }
                
                // The hem angle from CalcHemAngle is mapped back to the input's sign. For a
                // positive input with h = 2 the step gets 178; for a negative input it gets 2 -
                // 180 = -178.
                angleInDegree2 = Math.Round(CalcHemAngle(Math.Min(length, lastL), com, false), 1);
                if (angleInDegree < 0)
                    angleInDegree2 -= 180;
                else
                    angleInDegree2 = 180 - angleInDegree2;
            }
            if (begin)
            {
                // When prepending, the bend belongs to the old first step, since a step's angle
                // describes the bend to its predecessor. So the old first step takes the bend
                // angle and hem type, and the new first step takes lineAngle as the drawing
                // orientation.
                step.IsFirst = true;
                if (Sequence.Count > 0)
                {
                    Sequence[0].IsFirst = false;
                    Sequence[0].Angle = Math.Round(angleInDegree2, 1);
                    Sequence[0].SetHemType(type, com);
                    step.Angle = Math.Round(lineAngle, 1);
                }
                Sequence.Insert(0, step);
                this.DrawingAngle = Sequence[0].Angle;
            }
            else
            {
                // When appending, the new step carries the bend to the previous last step,
                // together with its hem type and opening.
                step.Angle = (angleInDegree2);
                step.SetHemType(type, com);
                Sequence.Add(step);
            }
            return step;
        }

        public void RemoveSequenceStep(bool begin = false)
        {
            // A single remaining step is never removed, so the sequence keeps at least one edge
            // once it has one.
            if (Sequence.Count > 1)
            {
                
                if (begin)
                {
                    // The new first step's bend angle is combined with the removed step's
                    // orientation so the drawing keeps its direction. For example, an orientation
                    // of 30 and a bend of 90 give a new DrawingAngle of 120.
                    var oldAngle = this.Sequence[0].Angle;
                    this.Sequence.RemoveAt(0);
                    this.Sequence[0].IsFirst = true;
                    this.DrawingAngle = this.Sequence[0].Angle + oldAngle;
                }
                else
                {
                    this.Sequence.RemoveAt(this.Sequence.Count - 1);
                }
            }
        }

        public string GetAngleId(SequenceStep step)
        {
            // For a step at index 1 or later, the result names the bend to its predecessor:
            // "(prev,step)".
            for (int i = 1; i < Sequence.Count; i++)
            {
                if (Sequence[i].ID == step.ID)
                {
                    return GetAngleId(Sequence[i - 1].ID, step.ID);
                }
            }
            // The first step has no predecessor, so it gets the ID of the bend to the second step,
            // the same ID the second step returns. With a single step, or an unknown one, the
            // result is "".
            if (Sequence.Count > 1 && Sequence[0].ID == step.ID)
                return GetAngleId(step.ID, Sequence[1].ID);

            return "";
        }

        public SequenceStep GetStepByAngleId(string id)
        {
            // Builds each neighbour pair's angle ID and returns the later step of the first exact
            // match, or null when nothing matches or there are fewer than two steps.
            if (Sequence.Count > 1)
            {
                for (int i = 1; i < Sequence.Count; i++)
                {
                    string angleId = GetAngleId(Sequence[i - 1].ID, Sequence[i].ID);
                    if (angleId == id)
                        return Sequence[i];
                }
            }
            return null;
        }
        public SequenceStep GetStepById(string id)
        {
            // Linear search returning the first step whose ID matches, or null.
            for (int i = 0; i < Sequence.Count; i++)
            {
                if(Sequence[i].ID == id)
                    return Sequence[i];
            }
            return null;
        }

        public double CalculateSheetWidth()
        {
            // Tracks two edges of the sheet: sum1 uses the nominal leg lengths, and sum2 adds each
            // step's Conicity. The wider of the two is returned, so a conical profile gives the
            // flat width at its wider end. No steps gives 0, and one step gives max(length, length
            // + conicity).
            var toolRadiusDetla = 0.1;
            var sum1 = 0.0;
            var sum2 = 0.0;

            if (Sequence.Count > 0)
            {
                sum1 = Sequence[0].Length;
                sum2 = sum1 + Sequence[0].Conicity;
                for (int i = 1; i < Sequence.Count; i++)
                {
                    var radianAngle = MathUtil.Deg2Rad(Sequence[i].Angle);
                    var backRadius = MaterialData.GetBendRadius(Sequence[i].Angle);
                    var frontRadius = backRadius;
                    // For each bend, the line offset for the outer radius (bend radius plus
                    // thickness) is subtracted from both legs meeting at it, and the arc length at
                    // mid-thickness is added.
                    var line1 = ProfileHelper.GetLineOffset(radianAngle, backRadius + MaterialData.Thickness, false);
                    var line2 = line1;
                    // In stick-together mode the edge tracked by sum2 gets separate geometry. For
                    // bends towards the side chosen by the angle sign (flipped by
                    // ChangeInsideOut), beyond 90 degrees its radius shrinks by thickness plus 0.1
                    // and its offset grows by thickness plus 0.1. At 90 degrees or less, a second
                    // offset is added or, for the other side, subtracted.
                    if (IsStickTogether)
                    {
                        if ((Sequence[i].Angle < 0 && !ChangeInsideOut) || (Sequence[i].Angle > 0 && ChangeInsideOut))
                        {
                            if (Math.Abs(Sequence[i].Angle) > 90)
                            {
                                frontRadius = backRadius - toolRadiusDetla - MaterialData.Thickness;
                                line2 = line1 + MaterialData.Thickness + toolRadiusDetla;
                            }
                            else
                                line2 = line1 + ProfileHelper.GetLineOffset(radianAngle, MaterialData.Thickness + toolRadiusDetla, false);
                        }
                        else
                        {
                            if (Math.Abs(Sequence[i].Angle) > 90)
                            {
                                line2 = line1 + MaterialData.Thickness + toolRadiusDetla;
                            }
                            else
                            {
                                line2 = line1 - ProfileHelper.GetLineOffset(radianAngle, MaterialData.Thickness + toolRadiusDetla, false);
                            }
                        }
                    }
                    // The 0.1 floor applies only to the arc lengths below; line1 and line2 were
                    // already computed from the unclamped radius.
                    if (backRadius < 0.1)
                        backRadius = 0.1;
                    if (frontRadius < 0.1)
                        frontRadius = 0.1;
                    var backArcA = ProfileHelper.ArcLength(radianAngle, backRadius + MaterialData.Thickness / 2, false);
                    var frontArcA = ProfileHelper.ArcLength(radianAngle, frontRadius + MaterialData.Thickness / 2, false);
                    sum1 -= line1;
                    sum1 += backArcA;
                    sum1 += Sequence[i].Length;
                    sum1 -= line1;
                    sum2 -= line2;
                    sum2 += frontArcA;
                    sum2 = sum2 + Sequence[i].Length + Sequence[i].Conicity;
                    sum2 -= line2;
                }
            }
            return Math.Max(sum1, sum2);
        }
        public double CalcHemAngle(double len, double opening, bool isDrafting = true)
        {
            var hemRadius = 1.5;
            if (!isDrafting) 
                hemRadius = MaterialData.GetBendRadius(150);

            // Worked example: len 20, radius 1.5, opening 1.5 gives l ≈ 18.56, t = asin(1.5/18.5)
            // ≈ 4.65°, and h = 0 - 4.65 ≈ -4.65°. Math.Asin returns NaN when its argument falls
            // outside [-1, 1], for example when len is below twice the radius.
            var l = Math.Sqrt((len- hemRadius) * (len - hemRadius) + hemRadius * hemRadius);
            var t = Math.Asin(hemRadius / (len - hemRadius));
            var h = MathUtil.Rad2Deg(Math.Asin((opening - hemRadius) / l) - t);
            return h;
        }

        public bool IsColorUp(int bowNumber = 0)
        {
            // Bow number 0 is treated as 1. The first bend position whose Order1 or Order2 equals
            // the number is the bend examined.
            Bow sel = null;
            if (bowNumber == 0)
                bowNumber = 1;
            for (int i = 0; i < BendSetup.BendPos.Length; i++)
            {
                if (BendSetup.BendPos[i].Order1 == bowNumber || BendSetup.BendPos[i].Order2 == bowNumber)
                {
                    sel = BendSetup.BendPos[i];
                    break;
                }
            }
            if (sel != null && Sequence.Count > 1)
            {
                var step = GetStepByAngleId(sel.ID);
                if (step != null)
                {
                    // When the sequence step's bend points towards the colour side (negative with
                    // ColorSide 0, positive with ColorSide 1), colour is up for a negative bow
                    // angle; otherwise it is up for a positive one. With no matching bow, a single
                    // step or no matching step, the result is false.
                    if ((step.Angle < 0 && ColorSide == 0) || (step.Angle > 0 && ColorSide == 1))
                        return sel.Angle < 0;
                    else
                        return sel.Angle > 0;
                }

            }
            return false;
        }

        public void SetProfileName(string name)
        {
            // Writes the field directly, so unlike the ProfileName setter it raises no change
            // notification.
            _profileName = name;
        }

        public (int, int) GetBendOrderById(string id)
        {
            // Returns the two order numbers of the bend position with this ID, or (0,0) when none
            // matches.
            for (int i = 0; i < this.BendSetup.BendPos.Length; i++)
            {
                if (this.BendSetup.BendPos[i].ID == id)
                    return (this.BendSetup.BendPos[i].Order1, this.BendSetup.BendPos[i].Order2);
            }
            return (0,0);
        }

        public Profex Export()
        {
            // Thickness comes from the resolved MaterialData and length from ProfileLength. Each
            // edge's radius is the material bend radius for that edge's angle, and hem type and
            // distance come from the step.
            var profex = new Profex();
            profex.Name = ProfileName;
            profex.Material = Material;
            profex.Thickness = MaterialData.Thickness;
            profex.Length = this.ProfileLength;
            
            for (int i = 0; i < Sequence.Count; i++)
            {
                var s = Sequence[i];
                var e = new ProfexEdge(s.Angle, s.Length);
                e.Name = s.ID;
                e.Conicity = s.Conicity;
                e.Radius = MaterialData.GetBendRadius(e.Angle);
                e.HemType = (int)s.GetArcType();
                e.Distance = s.GetHemDistance();
                profex.Edges.Add(e);
            }

            return profex;
        }

        public static Profile FromProfex(Profex p)
        {
            // A default profile is created first so that MaterialData resolves. Its raw material
            // is then combined with the file's thickness to choose the actual material ID.
            var profile = new Profile();
            profile.ProfileName = FileNameHelper.SanitizeFileName(p.Name);
            profile.Material = MaterialService.Default.FindMaterialByRawMaterialAndThickness(profile.MaterialData.RawMaterial, p.Thickness).ID.ToString();
            for (int i = 0; i < p.Edges.Count; i++)
            {
                // Only angle and length are copied. The steps are built without an owner or ID,
                // and CheckSequenceNumber at the end supplies both, which also leaves
                // ValidSequence false whenever there are edges.
                profile.Sequence.Add(new SequenceStep() { Angle = p.Edges[i].Angle, Length = p.Edges[i].Length });
                if (i == 0)
                    profile.Sequence[0].IsFirst = true;
            }
            // The Profex drawing is rendered at 500 by 500, converted to a byte array through
            // ImageConverter and stored base64-encoded as the small image.
            System.Drawing.Bitmap b = p.ToBitmap(500, 500, false);
            System.Drawing.ImageConverter converter = new System.Drawing.ImageConverter();
            profile.SmallImage = Convert.ToBase64String((byte[])converter.ConvertTo(b, typeof(byte[])));
            

            profile.ProfileLength = p.Length;
            profile.ProfileWidth = profile.CalculateSheetWidth();
            // Width and length are in the same unit; dividing their product by 1,000,000 gives the
            // area figure, so 1250 by 2000 gives 2.5.
            profile.FlatSheetSize = profile.ProfileWidth * profile.ProfileLength / 1000000;
            profile.CheckSequenceNumber();

            return profile;
        }

        public void CreateMultiPartFromConical()
        {
            // Clearing first restores the Original values into the sequence, so the pieces below
            // are computed from the unsplit edges.
            this.RemoveAllVariants();
            var conicalSeq = this.Sequence.Where(x => x.Conicity > 0).ToList();
            // Splitting happens only when at least one edge has positive Conicity and more than
            // one piece is requested. Otherwise the profile is left without variants.
            if (conicalSeq.Count > 0 && this.NumberOfPieces > 1)
            {
                var originalVariant = new ProfileVariant();
                originalVariant.Name = "Original";
                originalVariant.IsOriginal = true;
                originalVariant.Length = this.ProfileLength;
                for (int j = 0; j < conicalSeq.Count; j++)
                {
                    VariantEdge edge = new VariantEdge();
                    edge.ID = conicalSeq[j].ID;
                    edge.Angle = conicalSeq[j].Angle;
                    edge.Length = conicalSeq[j].Length;
                    edge.Conicity = conicalSeq[j].Conicity;
                    originalVariant.Edges.Add(edge);
                }
                this.Variants.Add(originalVariant);
                for (int i = 0; i < this.NumberOfPieces; i++)
                {
                    var variant = new ProfileVariant();
                    variant.Name = (i + 1).ToString();
                    variant.IsOriginal = false;
                    // Worked example: length 3000 in 3 pieces, edge length 100 and conicity 30.
                    // Each piece is 1000 long with conicity 10, and its edge lengths are 100, 110
                    // and 120, so each piece starts where the previous one ends.
                    variant.Length = Math.Round(this.ProfileLength / this.NumberOfPieces, 1);

                    for (int j = 0; j < conicalSeq.Count; j++)
                    {
                        VariantEdge edge = new VariantEdge();
                        edge.ID = conicalSeq[j].ID;
                        edge.Angle = conicalSeq[j].Angle;
                        edge.Length = Math.Round(conicalSeq[j].Length + (conicalSeq[j].Conicity / this.NumberOfPieces) * i, 1);
                        edge.Conicity = Math.Round(conicalSeq[j].Conicity / this.NumberOfPieces, 1);
                        variant.Edges.Add(edge);
                    }
                    this.Variants.Add(variant);
                }
                // Re-applies the Original snapshot, which matches the current values, and marks
                // "Original" as current.
                this.ActivateVariant(0);
            }
        }

        public void RemoveAllVariants()
        {
            // The Original values must be copied back before the list is cleared; otherwise the
            // sequence would keep whichever piece was last active. Without an Original variant
            // this call changes nothing.
            this.ActivateVariant(0);
            this.Variants.Clear();
            this.CurrentVariant = string.Empty;
        }

        public void ActivateVariant(int name)
        {
            // 0 selects "Original" and any other number selects the variant named by that number,
            // such as 2 selecting "2". An unknown name leaves the sequence, ProfileLength and
            // CurrentVariant unchanged.
            var id = name == 0 ? "Original" : name.ToString();
            var variant = this.Variants.Where(x => x.Name == id).FirstOrDefault();
            if (variant != null)
            {
                // Edges are matched to steps by ID. Steps not listed in the variant keep their
                // values, and variant edges with no matching step are skipped.
                for (int i = 0; i < variant.Edges.Count; i++)
                {
                    var seq = this.Sequence.Where(s => s.ID == variant.Edges[i].ID).FirstOrDefault();
                    if (seq != null)
                    {
                        seq.Angle = variant.Edges[i].Angle;
                        seq.Length = variant.Edges[i].Length;
                        seq.Conicity = variant.Edges[i].Conicity;
                    }
                }
                this.ProfileLength = variant.Length;
                this.CurrentVariant = id;
                
            }
        }
    }
}
