/*
 * Aggregates the machine's configuration modules in one ConfigData dictionary keyed by module
 * name, the only member Newtonsoft.Json serializes under opt-in mode. The constructor fills the
 * dictionary with new modules. The typed properties look entries up by fixed key strings and cast
 * them to the expected module class. After deserialization, CheckSettings lets each module add
 * settings it lacks and records in ConfigChanged whether anything was added or an entry was null.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using Seltevik.Config.DataItems;
using Newtonsoft.Json;

namespace Seltevik.Config.Config
{
    [JsonObject(MemberSerialization.OptIn)]
    public class MachineConfigData
    {

        /// <summary>
        /// Each accessor's literal key must equal the ModuleName its module stores. A missing key
        /// throws from the dictionary indexer, and an entry of another type yields null through the
        /// as cast.
        /// </summary>
        public ClampingConfigData Clamping
        {
            get => ConfigData["Clamping"] as ClampingConfigData;
        }

        public GeneralConfigData General
        {
            get => ConfigData["General"] as GeneralConfigData;
        }

        public AppConfigData AppConfig
        {
            get => ConfigData["Seltevik.App"] as AppConfigData;
        }

        public CutterConfigData Cutter
        {
            get => ConfigData["Cutter"] as CutterConfigData;
        }

        public GripperConfigData Gripper
        {
            get => ConfigData["Gripper"] as GripperConfigData;
        }

        public BendingConfigData UpperBending
        {
            get => ConfigData["BendingUpper"] as BendingConfigData;
        }

        public BendingConfigData LowerBending
        {
            get => ConfigData["BendingLower"] as BendingConfigData;
        }

        public GeneralBendingConfigData Bending
        {
            get => ConfigData["Bending"] as GeneralBendingConfigData;
        }

        public SpeedConfigData SpeedSettings
        {
            get => ConfigData["SpeedSettings"] as SpeedConfigData;
        }

        /// <summary>
        /// These accessors find only modules stored under exactly these "AxisParam" keys.
        /// </summary>
        public AxisParamData AxisParamUpperWedge
        {
            get => ConfigData["AxisParamUpperWedge"] as AxisParamData;
        }

        public AxisParamData AxisParamUpperBend
        {
            get => ConfigData["AxisParamUpperBend"] as AxisParamData;
        }

        public AxisParamData AxisParamUpperBendV
        {
            get => ConfigData["AxisParamUpperBendV"] as AxisParamData;
        }

        public AxisParamData AxisParamLowerWedge
        {
            get => ConfigData["AxisParamLowerWedge"] as AxisParamData;
        }

        public AxisParamData AxisParamLowerBend
        {
            get => ConfigData["AxisParamLowerBend"] as AxisParamData;
        }

        public AxisParamData AxisParamLowerBendV
        {
            get => ConfigData["AxisParamLowerBendV"] as AxisParamData;
        }

        public AxisParamData AxisParamGripper
        {
            get => ConfigData["AxisParamGripper"] as AxisParamData;
        }

        public AxisParamData AxisParamSafety
        {
            get => ConfigData["AxisParamSafety"] as AxisParamData;
        }

        public AxisParamData AxisParamTable
        {
            get => ConfigData["AxisParamTable"] as AxisParamData;
        }

        public AxisParamData AxisParamClamping
        {
            get => ConfigData["AxisParamClamping"] as AxisParamData;
        }

        public AxisParamData AxisParamCutting
        {
            get => ConfigData["AxisParamCutting"] as AxisParamData;
        }

        public AxisParamData AxisParamCuttingGap
        {
            get => ConfigData["AxisParamCuttingGap"] as AxisParamData;
        }

        /// <summary>
        /// Not marked JsonProperty, so it is neither saved nor read. CheckSettings sets it after a
        /// load.
        /// </summary>
        public bool ConfigChanged { get; set; }

        [JsonProperty]
        public Dictionary<string, ModuleConfigData> ConfigData { get; set; }



        public MachineConfigData()
        {
            // Created before any module is added, since AddConfigData reads and writes this
            // dictionary.
            ConfigData = new Dictionary<string, ModuleConfigData>();

            AddConfigData(new GeneralConfigData());
            AddConfigData(new ClampingConfigData());
            AddConfigData(new CutterConfigData());
            AddConfigData(new AppConfigData());
            AddConfigData(new GripperConfigData());
            // Adds ten correction modules, five "Upper" and five "Lower" numbered 1 to 5. They
            // have no typed accessor here and are reached through ConfigData.
            for (int i = 1; i <= 5; i++) AddConfigData(new BendCorrectionData("Upper", i));
            for (int i = 1; i <= 5; i++) AddConfigData(new BendCorrectionData("Lower", i));
            AddConfigData(new BendingConfigData(true));
            AddConfigData(new BendingConfigData(false));
            AddConfigData(new GeneralBendingConfigData());

            AddConfigData(new SpeedConfigData());

            // The numeric arguments go to AxisParamData as given, and their meaning is defined
            // there.
            AddConfigData(new AxisParamData("UpperWedge", 85, 85, 130, 130, 400, -113, 38.5, 5d));
            AddConfigData(new AxisParamData("UpperBend", 55, 55, 85, 85, 260, -38, 31, 5d));
            AddConfigData(new AxisParamData("UpperBendV", 180, 180, 100, 100, 100, 0, 325, 5d));
            AddConfigData(new AxisParamData("LowerWedge", 85, 85, 130, 130, 400, -114, 38.5, 5d));
            AddConfigData(new AxisParamData("LowerBend", 55, 55, 85, 85, 260, -38, 31, 5d));
            AddConfigData(new AxisParamData("LowerBendV", 180, 180, 100, 100, 100, 0, 325, 5d));
            AddConfigData(new AxisParamData("Gripper", 200, 200, 685, 685, 2500, 15, 1150, 15d));
            AddConfigData(new AxisParamData("Safety", 150, 150, 300, 1000, 500, 0, 800, 0d));
            AddConfigData(new AxisParamData("Table", 100, 200, 500, 2000, 10000, 0, 410, 0d));
            AddConfigData(new AxisParamData("Clamping", 80, 80, 130, 130, 400, 00, 170, 0d));
            AddConfigData(new AxisParamData("Cutting", 1200, 1200, 2000, 2000, 6000, 00, 6550, 10d));
            AddConfigData(new AxisParamData("CuttingGap", 0.2, 0.2, 0.4, 0.4, 1.2, 00, 0.8, 5d));
        }

        /// <summary>
        /// Replaces any module already stored under the same ModuleName, so when two modules share
        /// a name the one added later wins.
        /// </summary>
        private void AddConfigData(ModuleConfigData data)
        {
            if (ConfigData.ContainsKey(data.ModuleName))
                ConfigData.Remove(data.ModuleName);
            ConfigData.Add(data.ModuleName, data);
        }


        /// <summary>
        /// Newtonsoft.Json invokes this after populating ConfigData, so the loaded Settings already
        /// hold stored values when each module's AddSettings runs.
        /// </summary>
        [System.Runtime.Serialization.OnDeserialized]
        internal void CheckSettings(System.Runtime.Serialization.StreamingContext context)
        {
            bool changed=false;
            foreach (var moduleMachineConfigData in ConfigData.Values)
            {
                // The null test short-circuits, so CheckSettings is never called on a null entry,
                // yet a null entry still counts as a change. The loop never stops early, so every
                // non-null module gets its missing defaults filled.
                if (moduleMachineConfigData == null || moduleMachineConfigData.CheckSettings())
                    changed = true;
            }
            // Overwrites any earlier value, so ConfigChanged reflects only the latest
            // deserialization.
            ConfigChanged = changed;
        }
    }

}
