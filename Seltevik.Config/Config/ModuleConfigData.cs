/*
 * Base for one configuration module: a name plus SettingsValue entries keyed by setting name, both
 * serialized by Newtonsoft.Json. Subclasses override AddSettings to register defaults. Their
 * properties pass their own name, via CallerMemberName, as the dictionary key. CheckSettings runs
 * AddSettings and reports whether any entry was added.
 */
using System.Collections.Generic;
using Seltevik.Config.DataItems;
using Newtonsoft.Json;

using System.Runtime.CompilerServices;

namespace Seltevik.Config.Config
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ModuleConfigData
    {
        [JsonProperty]
        public string ModuleName { get; set; }
        [JsonProperty]
        public Dictionary<string, SettingsValue> Settings { get; set; }


        public ModuleConfigData(string name)
        {
            ModuleName = name;
            Settings = new Dictionary<string, SettingsValue>();
        }

        /// <summary>
        /// Used by Newtonsoft.Json when loading. ModuleName stays null until the serializer assigns
        /// it from the stored data.
        /// </summary>
        [JsonConstructor]
        public ModuleConfigData()
        {
          Settings = new Dictionary<string, SettingsValue>();

        }

        /// <summary>
        /// Compares counts because AddSettings only adds entries, never removes them. For example,
        /// 34 stored entries that become 36 return true, while an unchanged 36 returns false.
        /// </summary>
        internal bool CheckSettings()
        {
            int oldCount = Settings.Count;
            AddSettings();
            return oldCount != Settings.Count;
        }

        protected virtual void AddSettings()
        {

        }

        /// <summary>
        /// Keeps an existing entry with the same name, so stored values survive and duplicate
        /// registrations are ignored.
        /// </summary>
        protected void AddSettings(SettingsValue value)
        {
            if (!Settings.ContainsKey(value.Name))
                Settings.Add(value.Name, value);
        }

        /// <summary>
        /// Assigns only when the key exists and otherwise does nothing. The entry must be a
        /// DoubleSettingsValue. After writing, it passes the module and setting name to
        /// MachineConfigService.Instance.InvalidateConfig.
        /// </summary>
        protected void SetValue(double value, [CallerMemberName] string name = null)
        {
            if (Settings.ContainsKey(name))
            {
                (Settings[name] as DoubleSettingsValue).Value = value;
                MachineConfigService.Instance.InvalidateConfig(ModuleName, name);
            }
        }
        /// <summary>
        /// The name parameter receives the calling property's name, so GetDouble() inside
        /// PinchSpeed reads Settings["PinchSpeed"].
        /// </summary>
        protected double GetDouble([CallerMemberName] string name = null)
        {
            return (Settings[name] as DoubleSettingsValue).Value;
        }

        protected void SetValue(string value, [CallerMemberName] string name = null)
        {
            if (Settings.ContainsKey(name))
            {
                (Settings[name] as StringSettingsValue).Value = value;
                MachineConfigService.Instance.InvalidateConfig(ModuleName, name);
            }
        }
        protected string GetString([CallerMemberName] string name = null)
        {
            return (Settings[name] as StringSettingsValue).Value;
        }

        protected void SetValue(bool value, [CallerMemberName] string name = null)
        {
            if (Settings.ContainsKey(name))
            {
                (Settings[name] as BooleanSettingsValue).Value = value;
                MachineConfigService.Instance.InvalidateConfig(ModuleName, name);
            }
        }
        protected bool GetBool([CallerMemberName] string name = null)
        {
            return (Settings[name] as BooleanSettingsValue).Value;
        }

        protected void SetValue(int value, [CallerMemberName] string name = null)
        {
            if (Settings.ContainsKey(name))
            {
                (Settings[name] as IntegerSettingsValue).Value = value;
                MachineConfigService.Instance.InvalidateConfig(ModuleName, name);
            }
        }
        protected int GetInt([CallerMemberName] string name = null)
        {
            return (Settings[name] as IntegerSettingsValue).Value;
        }
    }
}
