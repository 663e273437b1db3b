/*
 * Resolves the application's data, material, backup and configuration folders beneath the
 * program's base directory, and makes sure each folder exists on every read of its property.
 */
using System;
using System.IO;

namespace Seltevik.Config
{
    /// <summary>
    /// Ordner der Anwendung, neben dem Programm; fehlende Ordner werden angelegt.
    /// </summary>
    public static class PathSettings
    {
        public static string DataPath => GetFolder("Data");

        public static string MaterialPath => GetFolder("Materials");

        public static string BackupPath => GetFolder("Backup");

        public static string MachineConfigPath => GetFolder("Config");

        public static string UserConfigPath => GetFolder("UserConfig");

        private static string GetFolder(string name)
        {
            string path = Path.Combine(AppContext.BaseDirectory, name);
            // CreateDirectory does nothing when the folder already exists, so repeated reads are
            // harmless.
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
