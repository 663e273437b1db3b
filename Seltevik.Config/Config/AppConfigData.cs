using Seltevik.Core.Data;
using Seltevik.Core.Util;
using Seltevik.Config.DataItems;

namespace Seltevik.Config.Config
{
    /// <summary>
    /// Application settings stored under the group name "Seltevik.App". Each property reads and
    /// writes the setting whose key is its own name via nameof, so renaming a property also renames
    /// its stored key.
    /// </summary>
    public class AppConfigData : ModuleConfigData
    {
        public string DefaultMaterial
        {
            get => GetString(nameof(DefaultMaterial));
            set => SetValue(value, nameof(DefaultMaterial));
        }

        public double DefaultSheetLength
        {
            get => GetDouble(nameof(DefaultSheetLength));
            set => SetValue(value, nameof(DefaultSheetLength));
        }

        public string LocalProfilesFolderPath
        {
            get => GetString(nameof(LocalProfilesFolderPath));
            set => SetValue(value, nameof(LocalProfilesFolderPath));
        }

        public string NetworkProfilesFolderPath
        {
            get => GetString(nameof(NetworkProfilesFolderPath));
            set => SetValue(value, nameof(NetworkProfilesFolderPath));
        }

        public bool StartBorderlessMaximized
        {
            get => GetBool(nameof(StartBorderlessMaximized));
            set => SetValue(value, nameof(StartBorderlessMaximized));
        }

        public bool IgnoreHighDpi
        {
            get => GetBool(nameof(IgnoreHighDpi));
            set => SetValue(value, nameof(IgnoreHighDpi));
        }

        public bool RequireLogin
        {
            get => GetBool(nameof(RequireLogin));
            set => SetValue(value, nameof(RequireLogin));
        }

        public bool UserIsLoggedIn
        {
            get => GetBool(nameof(UserIsLoggedIn));
            set => SetValue(value, nameof(UserIsLoggedIn));
        }

        public bool UsePrimaryDisplay
        {
            get => GetBool(nameof(UsePrimaryDisplay));
            set => SetValue(value, nameof(UsePrimaryDisplay));
        }

        public int ActiveDisplayIndex
        {
            get => GetInt(nameof(ActiveDisplayIndex));
            set => SetValue(value, nameof(ActiveDisplayIndex));
        }

        public string UserName
        {
            get => GetString(nameof(UserName));
            set => SetValue(value, nameof(UserName));
        }

        public string UserPassword
        {
            get => GetString(nameof(UserPassword));
            set => SetValue(value, nameof(UserPassword));
        }

        public string UserEmail
        {
            get => GetString(nameof(UserEmail));
            set => SetValue(value, nameof(UserEmail));
        }

        public string ActiveDisplayName
        {
            get => GetString(nameof(ActiveDisplayName));
            set => SetValue(value, nameof(ActiveDisplayName));
        }

        public string MachineConfigFile
        {
            get => GetString(nameof(MachineConfigFile));
            set => SetValue(value, nameof(MachineConfigFile));
        }

        public int SoftwareLevel
        {
            get => GetInt(nameof(SoftwareLevel));
            set => SetValue(value, nameof(SoftwareLevel));
        }

        public string LanguageCode
        {
            get => GetString(nameof(LanguageCode));
            set => SetValue(value, nameof(LanguageCode));
        }
        
        public bool IsInch
        {
            get => GetBool(nameof(IsInch));
            set => SetValue(value, nameof(IsInch));
        }

        public bool IsFractional
        {
            get => GetBool(nameof(IsFractional));
            set => SetValue(value, nameof(IsFractional));
        }

        public bool IsHsOption
        {
            get => GetBool(nameof(IsHsOption));
            set => SetValue(value, nameof(IsHsOption));
        }
        
        public bool IsSmartReverseBend
        {
            get => GetBool(nameof(IsSmartReverseBend));
            set => SetValue(value, nameof(IsSmartReverseBend));
        }

        public bool IsSmartHem
        {
            get => GetBool(nameof(IsSmartHem));
            set => SetValue(value, nameof(IsSmartHem));
        }

        public bool IsSplitTable
        {
            get => GetBool(nameof(IsSplitTable));
            set => SetValue(value, nameof(IsSplitTable));
        }

        public bool Is2DScanner
        {
            get => GetBool(nameof(Is2DScanner));
            set => SetValue(value, nameof(Is2DScanner));
        }

        public bool IsAutoFence
        {
            get => GetBool(nameof(IsAutoFence));
            set => SetValue(value, nameof(IsAutoFence));
        }

        public bool IsSecondLightBarrier
        {
            get => GetBool(nameof(IsSecondLightBarrier));
            set => SetValue(value, nameof(IsSecondLightBarrier));
        }

        public bool IsFingerSensor
        {
            get => GetBool(nameof(IsFingerSensor));
            set => SetValue(value, nameof(IsFingerSensor));
        }

        /// <summary>
        /// The enum is stored as its integer value, so renumbering the DimReference members changes
        /// what already stored values mean. DefaultAngleType works the same way with AngleType.
        /// </summary>
        public DimReference DefaultDimensioning
        {
            get => (DimReference)GetInt(nameof(DefaultDimensioning));
            set => SetValue((int)value, nameof(DefaultDimensioning));
        }

        public AngleType DefaultAngleType
        {
            get => (AngleType)GetInt(nameof(DefaultAngleType));
            set => SetValue((int)value, nameof(DefaultAngleType));
        }

        public AppConfigData() : base("Seltevik.App")
        {
            AddSettings();
        }

        /// <summary>
        /// Every property above reads a key registered here. A new property needs a matching entry
        /// whose value type fits its getter, for example BooleanSettingsValue for GetBool and
        /// IntegerSettingsValue for GetInt.
        /// </summary>
        protected override void AddSettings()
        {
            AddSettings(new StringSettingsValue(nameof(DefaultMaterial), ""));
            // The default is an absolute local folder, while NetworkProfilesFolderPath defaults to
            // an empty string.
            AddSettings(new StringSettingsValue(nameof(LocalProfilesFolderPath), @"C:\Profile"));
            AddSettings(new StringSettingsValue(nameof(NetworkProfilesFolderPath), ""));
            AddSettings(new BooleanSettingsValue(nameof(StartBorderlessMaximized), true));
            AddSettings(new BooleanSettingsValue(nameof(IgnoreHighDpi), false));
            AddSettings(new BooleanSettingsValue(nameof(RequireLogin), false));
            AddSettings(new BooleanSettingsValue(nameof(UserIsLoggedIn), false));
            AddSettings(new BooleanSettingsValue(nameof(UsePrimaryDisplay), true));
            AddSettings(new IntegerSettingsValue(nameof(ActiveDisplayIndex), 0));
            AddSettings(new StringSettingsValue(nameof(UserName), ""));
            AddSettings(new StringSettingsValue(nameof(UserPassword), ""));
            AddSettings(new StringSettingsValue(nameof(UserEmail), ""));
            AddSettings(new StringSettingsValue(nameof(ActiveDisplayName), ""));
            // The default is a bare file name with no folder part.
            AddSettings(new StringSettingsValue(nameof(MachineConfigFile), "machine.config"));
            AddSettings(new IntegerSettingsValue(nameof(SoftwareLevel), 0));
            // German is the default language code.
            AddSettings(new StringSettingsValue(nameof(LanguageCode), "de"));
            AddSettings(new BooleanSettingsValue(nameof(IsInch), false));
            AddSettings(new BooleanSettingsValue(nameof(IsFractional), false));
            AddSettings(new BooleanSettingsValue(nameof(IsHsOption), false));
            AddSettings(new BooleanSettingsValue(nameof(IsSmartReverseBend), false));
            // The two-argument constructor sets no range, so the bounds stay at double.MinValue
            // and double.MaxValue and any value is accepted.
            AddSettings(new DoubleSettingsValue(nameof(DefaultSheetLength), 6000));
            // Enum defaults are registered as int, which matches the casts in the
            // DefaultDimensioning and DefaultAngleType properties.
            AddSettings(new IntegerSettingsValue(nameof(DefaultDimensioning), (int)DimReference.Center));
            AddSettings(new IntegerSettingsValue(nameof(DefaultAngleType), (int)AngleType.Z));
            AddSettings(new BooleanSettingsValue(nameof(IsSmartHem), false));
            AddSettings(new BooleanSettingsValue(nameof(Is2DScanner), false));
            AddSettings(new BooleanSettingsValue(nameof(IsAutoFence), false));
            AddSettings(new BooleanSettingsValue(nameof(IsSecondLightBarrier), false));
            // Of the Is... option flags, only IsFingerSensor defaults to true.
            AddSettings(new BooleanSettingsValue(nameof(IsFingerSensor), true));
            AddSettings(new BooleanSettingsValue(nameof(IsSplitTable), false));
        }
    }
}
