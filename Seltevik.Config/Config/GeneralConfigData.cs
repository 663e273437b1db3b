/*
 * Holds the "General" module's settings as typed properties layered on the inherited Settings
 * dictionary. Each property reads and writes the entry whose key equals its own name. AddSettings
 * supplies those entries with their defaults.
 */
using System;
using Seltevik.Config.DataItems;

namespace Seltevik.Config.Config
{
    public class GeneralConfigData : ModuleConfigData
    {
        /// <summary>
        /// Customer
        /// </summary>
        public string Customer
        {
            // Both accessors pass the property name as the key, so the AddSettings entry must be
            // spelled exactly "Customer".
            get => GetString();
            set => SetValue(value);
        }

        /// <summary>
        /// Serial number
        /// </summary>
        public string SerialNumber
        {
            get => GetString();
            set => SetValue(value);
        }

        /// <summary>
        /// Mech data
        /// </summary>
        public string MechData
        {
            // The key differs from the property name, so the entry is addressed explicitly. This
            // setter writes directly and, unlike SetValue, makes no InvalidateConfig call.
            get => (Settings["MachineMechData"] as StringSettingsValue).Value;
            set => (Settings["MachineMechData"] as StringSettingsValue).Value = value;
        }

        public string MachineVariant
        {
            get => GetString();
            set => SetValue(value);
        }

        public double MachineWidth
        {
            get => GetDouble();
            set => SetValue(value);
        }

        public bool ShowToolingSupervisor
        {
            get => GetBool();
            set => SetValue(value);
        }


        public GeneralConfigData() : base("General")
        {

        }

        protected override void AddSettings()
        {
            AddSettings(new StringSettingsValue("MachineMechData", "fennevio_6m_v2.config"));
            // The reference and current tool entries and Version have no typed property here and
            // are reached only through Settings by key.
            AddSettings(new StringSettingsValue("UpperReferenceTool", "WZ000001"));
            AddSettings(new StringSettingsValue("LowerReferenceTool", "WZ000002"));
            AddSettings(new StringSettingsValue("UpperCurrentTool", "WZ000001"));
            AddSettings(new StringSettingsValue("LowerCurrentTool", "WZ000002"));
            AddSettings(new StringSettingsValue("Version", "1"));
            AddSettings(new BooleanSettingsValue("ShowToolingSupervisor", false));
            AddSettings(new StringSettingsValue("Customer", ""));
            AddSettings(new StringSettingsValue("SerialNumber", ""));
            AddSettings(new StringSettingsValue("MachineVariant", ""));
            AddSettings(new DoubleSettingsValue("MachineWidth", 6000));
        }
    }
}
