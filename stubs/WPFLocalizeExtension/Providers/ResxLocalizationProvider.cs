// Stand-in for WPFLocalizeExtension's ResxLocalizationProvider: lists the invariant culture and those whose satellite resources lie beside the program.
using System.Globalization;
using System.IO;

namespace WPFLocalizeExtension.Providers
{
    /// <summary>
    /// Skips subfolders without satellite assemblies and folder names that are not cultures; the
    /// invariant culture always comes first.
    /// </summary>
    public class ResxLocalizationProvider
    {
        public List<CultureInfo> AvailableCultures
        {
            get
            {
                var cultures = new List<CultureInfo> { CultureInfo.InvariantCulture };
                foreach (var dir in Directory.GetDirectories(AppContext.BaseDirectory))
                {
                    if (Directory.GetFiles(dir, "*.resources.dll").Length == 0)
                        continue;
                    try
                    {
                        cultures.Add(CultureInfo.GetCultureInfo(Path.GetFileName(dir)));
                    }
                    catch (CultureNotFoundException)
                    {
                    }
                }
                return cultures;
            }
        }
    }
}
