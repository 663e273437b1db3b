/*
 * Holds the machine configuration as a process-wide singleton. On first use of the type, the
 * singleton loads a tool list from the embedded tools.json, keyed by part number.
 * LoadConfigurationFiles must be called before anything that reads ConfigData: it reads or creates
 * the JSON file, and then saves it only if the data is flagged as changed. Setting edits only
 * raise ConfigChanged through InvalidateConfig, and a later SaveMachineConfigData writes the file.
 * The tool properties resolve the current and reference tool part numbers from the General
 * settings and look them up in the tool list.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Serilog;
using Seltevik.Config.Config;
using Seltevik.Config.DataItems;
using Seltevik.Config.Tools;

namespace Seltevik.Config
{
    /// <summary>
    /// Lädt und speichert die Maschinenkonfiguration (machine.config) und liefert die Werkzeugdaten.
    /// </summary>
    public class MachineConfigService
    {
        private static readonly ILogger _logger = Log.ForContext<MachineConfigService>();

        /// <summary>
        /// Auto writes a $type entry where a value's runtime type differs from its declared type,
        /// so derived settings values come back as the same subclass when read.
        /// </summary>
        private static readonly JsonSerializerSettings _jsonSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            Formatting = Formatting.Indented
        };

        /// <summary>
        /// This field is set only by LoadConfigurationFiles; saving before that call has no file
        /// name to write to.
        /// </summary>
        private string _fileName;

        /// <summary>
        /// The instance is created once, when the type is initialised. A missing tools.json makes
        /// GetManifestResourceStream return null, the StreamReader throw, and the type
        /// initialisation fail.
        /// </summary>
        public static MachineConfigService Instance { get; } = new MachineConfigService();

        public MachineConfigData ConfigData { get; private set; }

        /// <summary>
        /// Werkzeugliste, nach Artikelnummer
        /// </summary>
        public Dictionary<string, ToolDescription> ToolList { get; }

        /// <summary>
        /// Parkposition der Biegewangen (Masterposition)
        /// </summary>
        public double UpperParkPosition { get; } = 100;
        /// <summary>
        /// A fixed value, not read from the configuration file.
        /// </summary>
        public double LowerParkPosition { get; } = 100;

        /// <summary>
        /// Grundstellung der Biegeachsen
        /// </summary>
        public double UpperHomeBend { get; } = -10;
        /// <summary>
        /// A fixed value, not read from the configuration file.
        /// </summary>
        public double LowerHomeBend { get; } = -10;

        /// <summary>
        /// Each of these names must exist in General.Settings as a StringSettingsValue. Otherwise
        /// the lookup or the cast in GetGeneralString throws.
        /// </summary>
        public string UpperToolName => GetGeneralString("UpperCurrentTool");
        public string LowerToolName => GetGeneralString("LowerCurrentTool");
        public string UpperToolNameRef => GetGeneralString("UpperReferenceTool");
        public string LowerToolNameRef => GetGeneralString("LowerReferenceTool");

        /// <summary>
        /// Throws KeyNotFoundException if the configured part number is not in tools.json.
        /// </summary>
        public ToolDescription UpperTool => ToolList[UpperToolName];
        public ToolDescription LowerTool => ToolList[LowerToolName];

        /// <summary>
        /// Versatz des eingesetzten Werkzeugs gegenüber dem Referenzwerkzeug
        /// </summary>
        public double UpperToolOffsetX => ToolList[UpperToolNameRef].Data.XOffsetUpper - UpperTool.Data.XOffsetUpper;
        /// <summary>
        /// For example, a reference YOffsetUpper of 12 and a current YOffsetUpper of 10 give an
        /// offset of 2.
        /// </summary>
        public double UpperToolOffsetY => ToolList[UpperToolNameRef].Data.YOffsetUpper - UpperTool.Data.YOffsetUpper;
        public double LowerToolOffsetX => ToolList[LowerToolNameRef].Data.XOffsetLower - LowerTool.Data.XOffsetLower;
        public double LowerToolOffsetY => ToolList[LowerToolNameRef].Data.YOffsetLower - LowerTool.Data.YOffsetLower;

        private MachineConfigService()
        {
            using var reader = new StreamReader(GetToolResource("tools.json"));
            // ToDictionary throws if two tools share a part number.
            ToolList = JsonConvert.DeserializeObject<List<ToolDescription>>(reader.ReadToEnd()).ToDictionary(t => t.Data.PartNumber);
        }

        /// <summary>
        /// Lädt die Maschinenkonfiguration aus dem Konfigurationsordner. Fehlt die Datei, wird sie mit den Vorgabewerten angelegt;
        /// Einstellungen, die in der Datei fehlen, werden ergänzt und die Datei gespeichert.
        /// </summary>
        public void LoadConfigurationFiles(string fileName)
        {
            // The file name is always resolved inside the machine configuration folder and kept
            // for later saves.
            _fileName = Path.Combine(PathSettings.MachineConfigPath, fileName);
            if (File.Exists(_fileName))
            {
                _logger.Information("Loading machine config '{0}'", _fileName);
                ConfigData = JsonConvert.DeserializeObject<MachineConfigData>(File.ReadAllText(_fileName), _jsonSettings);
            }
            else
            {
                _logger.Warning("Machine config '{0}' not found, creating it with default values", _fileName);
                ConfigData = new MachineConfigData();
                // CheckSettings is called directly on the new object, with a default
                // StreamingContext.
                ConfigData.CheckSettings(new StreamingContext());
            }

            // This call writes the file only if ConfigChanged is set, so an unchanged
            // configuration that was read in is not rewritten.
            SaveMachineConfigData();
        }

        /// <summary>
        /// Speichert die Maschinenkonfiguration, wenn sie geändert wurde.
        /// </summary>
        public void SaveMachineConfigData()
        {
            if (!ConfigData.ConfigChanged)
                return;

            File.WriteAllText(_fileName, JsonConvert.SerializeObject(ConfigData, _jsonSettings));
            // The flag is cleared only after the write succeeds, so an exception in WriteAllText
            // leaves it set.
            ConfigData.ConfigChanged = false;
            _logger.Information("Machine config saved to '{0}'", _fileName);
        }

        /// <summary>
        /// This method only marks the configuration dirty; module and name are used for logging
        /// only. A later SaveMachineConfigData call writes the file.
        /// </summary>
        public void InvalidateConfig(string module, string name)
        {
            _logger.Debug("Setting {0}.{1} changed", module, name);
            ConfigData.ConfigChanged = true;
        }

        public Stream GetUpperToolDxfStream(string partNumber) => GetToolResource($"{partNumber}.dxf");
        /// <summary>
        /// Upper and lower tools resolve to the same resource name for a given part number.
        /// </summary>
        public Stream GetLowerToolDxfStream(string partNumber) => GetToolResource($"{partNumber}.dxf");

        /// <summary>
        /// Bild (PNG) des Werkzeugs; die Anwendung macht daraus das angezeigte Bild.
        /// </summary>
        public Stream GetToolImageStream(string partNumber) => GetToolResource($"{partNumber}.png");

        private static Stream GetToolResource(string name)
        {
            // Resources are named "Seltevik.Config.Tools." plus the file name. An unknown name
            // returns null rather than throwing.
            return typeof(MachineConfigService).Assembly.GetManifestResourceStream($"Seltevik.Config.Tools.{name}");
        }

        private string GetGeneralString(string name)
        {
            return ((StringSettingsValue)ConfigData.General.Settings[name]).Value;
        }
    }
}
