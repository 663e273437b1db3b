/*
 * Holds the "Gripper" module's settings as typed properties: a gripper count, ten numbered
 * positions and enable flags, ten numbered switch flags, and segment, pressure and strength
 * options. Each property reads and writes the Settings entry whose key equals its own name through
 * the inherited getter and SetValue helpers. AddSettings registers every such entry with its
 * default. A property's C# type must match the SettingsValue subclass registered for its key,
 * because the getters cast to that subclass.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Seltevik.Config.DataItems;

namespace Seltevik.Config.Config
{
    public class GripperConfigData : ModuleConfigData
    {
        /// <summary>
        /// Read through GetInt, so the entry must be an IntegerSettingsValue, which is how
        /// AddSettings registers it.
        /// </summary>
        public int NumberOfGrippers
        {
            get => GetInt();
            set => SetValue(value);
        }

        /// <summary>
        /// Positions are separate properties rather than an array. An eleventh gripper would need a
        /// new property plus an AddSettings entry spelled identically.
        /// </summary>
        public double PositionGripper1
        {
            get => GetDouble();
            set => SetValue(value);
        }

        public double PositionGripper2
        {
            get => GetDouble();
            set => SetValue(value);
        }

        public double PositionGripper3
        {
            get => GetDouble();
            set => SetValue(value);
        }

        public double PositionGripper4
        {
            get => GetDouble();
            set => SetValue(value);
        }

        public double PositionGripper5
        {
            get => GetDouble();
            set => SetValue(value);
        }

        public double PositionGripper6
        {
            get => GetDouble();
            set => SetValue(value);
        }

        public double PositionGripper7
        {
            get => GetDouble();
            set => SetValue(value);
        }

        public double PositionGripper8
        {
            get => GetDouble();
            set => SetValue(value);
        }

        public double PositionGripper9
        {
            get => GetDouble();
            set => SetValue(value);
        }

        public double PositionGripper10
        {
            get => GetDouble();
            set => SetValue(value);
        }

        /// <summary>
        /// Renaming one of these properties without renaming its AddSettings key leaves the getter
        /// with no matching entry. It also turns the setter into a no-op, since SetValue skips
        /// unknown keys.
        /// </summary>
        public bool EnableGripper1
        {
            get => GetBool();
            set => SetValue(value);
        }

        public bool EnableGripper2
        {
            get => GetBool();
            set => SetValue(value);
        }

        public bool EnableGripper3
        {
            get => GetBool();
            set => SetValue(value);
        }

        public bool EnableGripper4
        {
            get => GetBool();
            set => SetValue(value);
        }

        public bool EnableGripper5
        {
            get => GetBool();
            set => SetValue(value);
        }

        public bool EnableGripper6
        {
            get => GetBool();
            set => SetValue(value);
        }

        public bool EnableGripper7
        {
            get => GetBool();
            set => SetValue(value);
        }

        public bool EnableGripper8
        {
            get => GetBool();
            set => SetValue(value);
        }

        public bool EnableGripper9
        {
            get => GetBool();
            set => SetValue(value);
        }

        public bool EnableGripper10
        {
            get => GetBool();
            set => SetValue(value);
        }

        /// <summary>
        /// IsSegmentedGripper and NumberOfGrippersSeg1 are stored independently. Nothing in this
        /// class ties the segment count to the flag or to NumberOfGrippers.
        /// </summary>
        public bool IsSegmentedGripper
        {
            get => GetBool();
            set => SetValue(value);
        }

        public int NumberOfGrippersSeg1
        {
            get => GetInt();
            set => SetValue(value);
        }

        /// <summary>
        /// An integer like NumberOfGrippers, but registered without the two extra numbers the other
        /// integer entries receive.
        /// </summary>
        public int GripperOpenPressure
        {
            get => GetInt();
            set => SetValue(value);
        }

        /// <summary>
        /// Switch flags use the same one-to-ten numbering as the gripper properties, and every one
        /// of them defaults to true.
        /// </summary>
        public bool EnableSwitch1
        {
            get => GetBool();
            set => SetValue(value);
        }

        public bool EnableSwitch2
        {
            get => GetBool();
            set => SetValue(value);
        }

        public bool EnableSwitch3
        {
            get => GetBool();
            set => SetValue(value);
        }

        public bool EnableSwitch4
        {
            get => GetBool();
            set => SetValue(value);
        }

        public bool EnableSwitch5
        {
            get => GetBool();
            set => SetValue(value);
        }

        public bool EnableSwitch6
        {
            get => GetBool();
            set => SetValue(value);
        }

        public bool EnableSwitch7
        {
            get => GetBool();
            set => SetValue(value);
        }

        public bool EnableSwitch8
        {
            get => GetBool();
            set => SetValue(value);
        }

        public bool EnableSwitch9
        {
            get => GetBool();
            set => SetValue(value);
        }

        public bool EnableSwitch10
        {
            get => GetBool();
            set => SetValue(value);
        }

        public bool ForceTipBack
        {
            get => GetBool();
            set => SetValue(value);
        }

        public bool LimitGripperStrength
        {
            get => GetBool();
            set => SetValue(value);
        }


        /// <summary>
        /// Passes "Gripper", the key under which MachineConfigData.Gripper looks this module up.
        /// </summary>
        public GripperConfigData() : base("Gripper")
        {

        }

        /// <summary>
        /// Called by CheckSettings. Because AddSettings(SettingsValue) skips names already present,
        /// running it on loaded data only inserts missing entries and never overwrites stored
        /// values.
        /// </summary>
        protected override void AddSettings()
        {
            // Registered with 5 followed by 5 and 10, and each position entry likewise gets two
            // trailing numbers, 0 and 8000. The SettingsValue classes define what those numbers
            // mean.
            AddSettings(new IntegerSettingsValue("NumberOfGrippers", 5, 5, 10));
            AddSettings(new DoubleSettingsValue("PositionGripper1", 615, 0, 8000));
            AddSettings(new DoubleSettingsValue("PositionGripper2", 1485, 0, 8000));
            AddSettings(new DoubleSettingsValue("PositionGripper3", 2512, 0, 8000));
            AddSettings(new DoubleSettingsValue("PositionGripper4", 3942, 0, 8000));
            // Positions 5 through 10 share the default 5760, so an untouched configuration lists
            // the same position for six grippers.
            AddSettings(new DoubleSettingsValue("PositionGripper5", 5760, 0, 8000));
            AddSettings(new DoubleSettingsValue("PositionGripper6", 5760, 0, 8000));
            AddSettings(new DoubleSettingsValue("PositionGripper7", 5760, 0, 8000));
            AddSettings(new DoubleSettingsValue("PositionGripper8", 5760, 0, 8000));
            AddSettings(new DoubleSettingsValue("PositionGripper9", 5760, 0, 8000));
            AddSettings(new DoubleSettingsValue("PositionGripper10", 5760, 0, 8000));
            // Grippers 1 to 4 and 6 are enabled by default, while 5 and 7 to 10 default to off.
            // The default enabled set is therefore not a contiguous run from gripper 1.
            AddSettings(new BooleanSettingsValue("EnableGripper1", true));
            AddSettings(new BooleanSettingsValue("EnableGripper2", true));
            AddSettings(new BooleanSettingsValue("EnableGripper3", true));
            AddSettings(new BooleanSettingsValue("EnableGripper4", true));
            AddSettings(new BooleanSettingsValue("EnableGripper5", false));
            AddSettings(new BooleanSettingsValue("EnableGripper6", true));
            AddSettings(new BooleanSettingsValue("EnableGripper7", false));
            AddSettings(new BooleanSettingsValue("EnableGripper8", false));
            AddSettings(new BooleanSettingsValue("EnableGripper9", false));
            AddSettings(new BooleanSettingsValue("EnableGripper10", false));
            AddSettings(new BooleanSettingsValue("IsSegmentedGripper", false));
            // Defaults to 6 while NumberOfGrippers defaults to 5, so neither default is derived
            // from the other.
            AddSettings(new IntegerSettingsValue("NumberOfGrippersSeg1", 6, 0, 10));
            AddSettings(new IntegerSettingsValue("GripperOpenPressure", 800));
            AddSettings(new BooleanSettingsValue("EnableSwitch1", true));
            AddSettings(new BooleanSettingsValue("EnableSwitch2", true));
            AddSettings(new BooleanSettingsValue("EnableSwitch3", true));
            AddSettings(new BooleanSettingsValue("EnableSwitch4", true));
            AddSettings(new BooleanSettingsValue("EnableSwitch5", true));
            AddSettings(new BooleanSettingsValue("EnableSwitch6", true));
            AddSettings(new BooleanSettingsValue("EnableSwitch7", true));
            AddSettings(new BooleanSettingsValue("EnableSwitch8", true));
            AddSettings(new BooleanSettingsValue("EnableSwitch9", true));
            AddSettings(new BooleanSettingsValue("EnableSwitch10", true));
            // Any of these 36 entries missing from loaded data makes the count grow during
            // CheckSettings, which flags the module as changed. For example, a stored set lacking
            // only this key goes from 35 to 36 entries.
            AddSettings(new BooleanSettingsValue("ForceTipBack", false));
            AddSettings(new BooleanSettingsValue("LimitGripperStrength", true));
        }

    }
}
