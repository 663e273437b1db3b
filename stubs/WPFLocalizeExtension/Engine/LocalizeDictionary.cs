// Stand-in for WPFLocalizeExtension's LocalizeDictionary: keeps the UI culture and reads localized values from the named assembly's resource tables.
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using WPFLocalizeExtension.Providers;

namespace WPFLocalizeExtension.Engine
{
    /// <summary>
    /// Looks up one ResourceManager for each assembly and table, searching the loaded assemblies
    /// first, and caches it, including a null for a missing one. Setting Culture only stores it,
    /// unlike WPFLocalizeExtension, which also updates the localized bindings.
    /// </summary>
    public class LocalizeDictionary
    {
        private readonly Dictionary<string, ResourceManager> _resourceManagers = new();

        public static LocalizeDictionary Instance { get; } = new LocalizeDictionary();

        public static CultureInfo CurrentCulture => Instance.Culture;

        public CultureInfo Culture { get; set; } = CultureInfo.CurrentUICulture;

        public ResxLocalizationProvider DefaultProvider { get; } = new ResxLocalizationProvider();

        // Returns null when the assembly, its table or the key is missing.
        public object GetLocalizedObject(string source, string dictionary, string key, CultureInfo culture)
        {
            return GetResourceManager(source, dictionary)?.GetObject(key, culture ?? Culture);
        }

        private ResourceManager GetResourceManager(string source, string dictionary)
        {
            lock (_resourceManagers)
            {
                var id = source + ":" + dictionary;
                if (_resourceManagers.TryGetValue(id, out var resourceManager))
                    return resourceManager;

                Assembly assembly;
                try
                {
                    assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == source)
                               ?? Assembly.Load(new AssemblyName(source));
                }
                catch (FileNotFoundException)
                {
                    assembly = null;
                }

                var names = assembly?.GetManifestResourceNames() ?? [];
                var baseName = new[] { source + ".Properties." + dictionary, source + "." + dictionary }
                    .FirstOrDefault(n => names.Contains(n + ".resources"));
                resourceManager = baseName == null ? null : new ResourceManager(baseName, assembly);
                _resourceManagers[id] = resourceManager;
                return resourceManager;
            }
        }
    }
}
