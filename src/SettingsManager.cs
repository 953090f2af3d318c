/*
 * Keeps the program's single FileWatcherSettings object in memory and persists it as JSON in a
 * file beside the executing assembly. Load must run before any code reads FileWatcherSettings, and
 * Save writes the current object back.
 */
using System.IO;
using System.Reflection;

using Newtonsoft.Json;

namespace FileWatcher
{
    /// <summary>
    /// serialisiert die FileWatcherSettings.
    /// </summary>
    public static class SettingsManager
    {
        /// <summary>
        /// der voll qualifizierte Name der Einstellungen.
        /// </summary>
        private static string fullFileName = "";

        /// <summary>
        /// Gets die File Watcher Einstellungen.
        /// </summary>
        public static FileWatcherSettings FileWatcherSettings { get; private set; }

        /// <summary>
        /// Gets der Serialisierungsvolle-Name.
        /// </summary>
        public static string FullFileName
        {
            get
            {
                if (!string.IsNullOrEmpty(fullFileName))
                {
                    return fullFileName;
                }

                // The settings path is the full assembly path with ".json" appended, so
                // C:\Svc\FileWatcher.exe becomes C:\Svc\FileWatcher.exe.json. It is computed once
                // and cached.
                fullFileName = Assembly.GetExecutingAssembly().Location + ".json";
                return fullFileName;
            }
        }

        /// <summary>
        /// Save.
        /// </summary>
        public static void Save()
        {
            // Serializes the whole object and overwrites the file.
            File.WriteAllText(FullFileName, JsonConvert.SerializeObject(FileWatcherSettings));
        }

        /// <summary>
        /// Load.
        /// </summary>
        public static void Load()
        {
            if (System.IO.File.Exists(FullFileName))
            {
                FileWatcherSettings = JsonConvert.DeserializeObject<FileWatcherSettings>(System.IO.File.ReadAllText(FullFileName));
            }
            else
            {
                // Without a file, a fresh default object is used, and nothing is written until
                // Save is called.
                FileWatcherSettings = new FileWatcherSettings();
            }
        }
    }
}
