/*
 * Keeps the app-wide list of sheet materials in memory and mirrors each one as an indented JSON
 * file with the .material extension in the configured material folder. LoadMaterial scans that
 * folder and fills MaterialsCollection, first writing three read-only defaults if the folder holds
 * no such file. The lookup methods search only that collection, so they find nothing until it has
 * been loaded. Save and DeleteMaterial both combine the bare FileName with the folder path.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using Seltevik.App.ProfileServices;
using Seltevik.Config;
using Seltevik.Core.Material;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Serilog;

namespace Seltevik.App.Services;

public class MaterialService
{
    /// <summary>
    /// LoadMaterial replaces this with a new instance, so anything still holding the earlier
    /// reference keeps the earlier, unsorted collection.
    /// </summary>
    public ObservableCollection<Material> MaterialsCollection { get; set; } = default!;

    private ILogger _logger = default!;

    private static readonly MaterialService materialService = new();
    public static MaterialService Default => materialService;

    private MaterialService()
    {
        _logger = Log.ForContext<MaterialService>();

        _logger.Information("Material path '{0}'", PathSettings.MaterialPath);

        MaterialsCollection = [];
    }

    public void LoadMaterial()
    {
        if (!Directory.Exists(PathSettings.MaterialPath))
            Directory.CreateDirectory(PathSettings.MaterialPath);

        var folder = new DirectoryInfo(PathSettings.MaterialPath);
        var materialFiles = folder.GetFiles("*.material");

        // An empty folder is seeded and rescanned, so the defaults are then read back from disk
        // like any other file.
        if (materialFiles.Length == 0)
        {
            CreateDefaultMaterial();
            materialFiles = folder.GetFiles("*.material");
        }

        // Items already in the collection are kept, so a second call adds every file again; files
        // that fail to load are skipped.
        foreach (var materialFile in materialFiles)
        {
            var m = Load(materialFile);
            if (m != null)
                MaterialsCollection.Add(m);
        }

        // OrderBy on the bool puts editable materials (false) before read-only ones (true) and is
        // stable, so each group keeps the order GetFiles returned.
        MaterialsCollection = new ObservableCollection<Material>(MaterialsCollection.OrderBy(p => p.IsReadonly));
    }

    /// <summary>
    /// Each default gets its file name from its string form in Save; in every bend table both rows
    /// have the same length, six and six values here, two and two for overbend.
    /// </summary>
    private void CreateDefaultMaterial()
    {
        Material m;

        m = new Material("Kupferblech")
        {
            IsReadonly = true,
            MassDensity = 8.96,
            Thickness = 0.6, RawMaterial = "Kupfer",
            Tags = ["Standard", "Kupfer", "0.6mm"],
            MaterialBendInfo = new()
            {
                bendRadius = [[0, 35, 55, 90, 142, 164], [15, 6, 4, 2.6, 2, 2]],
                overbend = [[0, 164], [0, 10]],
                ToolRadius = 8
            }
        };
        Save(m);

        m = new Material("Stahlblech")
        {
            IsReadonly = true,
            MassDensity = 7.87,
            Thickness = 0.6, RawMaterial = "Stahl",
            Tags = ["Standard", "Stahl", "0.6mm"],
            MaterialBendInfo = new()
            {
                bendRadius = [[0, 35, 55, 90, 142, 164], [15, 6, 4, 2.6, 2, 2]],
                overbend = [[0, 164], [0, 10]],
                ToolRadius = 8
            }
        };
        Save(m);

        m = new Material("Alublech")
        {
            IsReadonly = true,
            MassDensity = 2.7, Thickness = 0.7, RawMaterial = "Aluminium",
            Tags = ["Standard", "Aluminium", "0.7mm"],
            MaterialBendInfo = new()
            {
                bendRadius = [[0, 35, 55, 142, 164], [20, 7, 4, 1.75, 1.5]],
                overbend = [[0, 164], [0, 10]],
                ToolRadius = 8
            }
        };
        Save(m);
    }

    /// <summary>
    /// Any exception is logged and swallowed, so the caller gets no sign that the write failed.
    /// </summary>
    public void Save(Material material)
    {
        // The first save builds the name from the material's string form and stores it, so later
        // saves overwrite that same file even if the string changes.
        var f = material + ".material";

        if (material.FileName != null && material.FileName != "")
            f = material.FileName;
        else
            material.FileName = f;

        var fileName = Path.Combine(PathSettings.MaterialPath, f);

        try
        {
            material.OnLoaded();

            // TypeNameHandling.Auto writes $type only where a runtime type differs from the
            // declared one, and Load uses the same setting to read it back; null values are left
            // out of the file.
            var jsonSerializer = new JsonSerializer
            {
                DefaultValueHandling = DefaultValueHandling.Include,
                NullValueHandling = NullValueHandling.Ignore,
                Formatting = Formatting.Indented,
                TypeNameHandling = TypeNameHandling.Auto,
                Culture = CultureInfo.InvariantCulture
            };
            jsonSerializer.Converters.Add(new IsoDateTimeConverter());

            using StreamWriter sw = new(fileName);
            using JsonWriter writer = new JsonTextWriter(sw);
            jsonSerializer.Serialize(writer, material);
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Exception in Save(...)");
        }
    }

    /// <summary>
    /// Returns null instead of throwing when the file can't be read, isn't valid JSON or doesn't
    /// yield a Material; the full path is logged.
    /// </summary>
    public Material Load(FileInfo file)
    {
        try
        {
            using var sw = File.OpenText(file.FullName);
            var jsonSerializer = new JsonSerializer
            {
                Culture = CultureInfo.InvariantCulture,
                TypeNameHandling = TypeNameHandling.Auto
            };
            jsonSerializer.Converters.Add(new IsoDateTimeConverter());

            if (jsonSerializer.Deserialize(sw, typeof(Material)) is Material m)
            {
                m.OnLoaded();
                m.FileName = file.Name;
                return m;
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Could not load material file '{0}'", file.FullName);
        }

        return null;
    }

    /// <summary>
    /// The entry leaves the collection before the file is touched, so a false result still leaves
    /// it gone from the list; File.Delete on a missing file doesn't throw, so that case returns
    /// true.
    /// </summary>
    public bool DeleteMaterial(Material m)
    {
        MaterialsCollection.Remove(m);

        try
        {
            var fileName = Path.Combine(PathSettings.MaterialPath, m.FileName);
            File.Delete(fileName);
            return true;
        }
        catch
        {
            return false;
        }
    }

    public Material GetMaterialById(Guid id)
    {
        foreach (var m in MaterialsCollection)
            if (m.ID == id)
                return m;

        return null;
    }

    /// <summary>
    /// An empty or null id, and a valid GUID that matches nothing, both fall back to the first
    /// material, but a non-empty string that isn't a GUID gives null; "abc" returns null while ""
    /// returns the first entry.
    /// </summary>
    public Material GetMaterialById(string id)
    {
        if (Guid.TryParse(id, out var guid))
        {
            var m = GetMaterialById(guid);
            m ??= MaterialsCollection.FirstOrDefault();
            return m;
        }

        return string.IsNullOrEmpty(id) ? MaterialsCollection.FirstOrDefault() : null;
    }

    /// <summary>
    /// Matches the raw material without regard to case; with no material of that kind it falls back
    /// to the configured default material.
    /// </summary>
    public Material FindMaterialByRawMaterialAndThickness(string rawMaterial, double thickness)
    {
        var ms = MaterialsCollection
            .Where(m => m.RawMaterial.ToLower() == rawMaterial.ToLower())
            .ToArray();

        if (ms == null || ms.Length == 0)
            return GetMaterialById(MachineConfigService.Instance.ConfigData.AppConfig.DefaultMaterial);

        var minThickness = double.MaxValue;
        var i = -1;

        // Strict less-than keeps the earliest candidate on a tie; asking for 0.62 with 0.6 and 0.7
        // available picks 0.6, with a gap of about 0.02.
        for (var j = 0; j < ms.Length; j++)
        {
            if (Math.Abs(thickness - ms[j].Thickness) < minThickness)
            {
                minThickness = Math.Abs(thickness - ms[j].Thickness);
                i = j;
            }
        }

        var mm = ms[i];

        // A nonzero gap can be floating-point noise, so thicknesses equal to ten decimal places
        // count as exact, such as 0.6 against 0.6000000000000001; the first such entry wins over
        // the nearest one.
        if (minThickness > 0)
        {
            ms = MaterialsCollection.Where(m =>
                    m.RawMaterial.ToLower() == rawMaterial.ToLower() &&
                    Math.Round(m.Thickness, 10) == Math.Round(thickness, 10))
                .ToArray();

            if (ms != null && ms.Length > 0)
                return ms[0];
        }

        return mm;
    }
}
