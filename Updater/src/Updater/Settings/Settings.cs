/*
 * Holds the updater's folder paths, download URLs and shortcut flags, and reads them from a JSON
 * file under the user's local application data. GetSettings loads the file on its first call and
 * caches the result in a static field, so every later caller, including each Updater, shares that
 * instance and does not see later edits to the file. A missing file is created with the defaults.
 * An existing file is read and then written back, so keys missing from it reappear with their
 * default values.
 */
using Newtonsoft.Json;
using Serilog;
using System;
using System.IO;

namespace Updater.Settings
{
    public class Settings
    {
        public string PathToDownload { get; set; } = "C:\\downloads";
        public string PathToInstallCS { get; set; } = "C:\\Program Files (x86)\\Talmetia\\LocationControlSystem\\ControlService";
        public string PathToInstallAgent { get; set; } = "C:\\Program Files (x86)\\Talmetia\\LocationControlSystem\\Agent";
        public string PathToInstallLauncher { get; set; } = "C:\\Program Files (x86)\\Talmetia\\LocationControlSystem\\Launcher";
        public string CSRecourcePath { get; set; } = "https://lcs.talmetia.example/ControlService/";
        public string AgentRecourcePath { get; set; } = "https://lcs.talmetia.example/Agent/";
        public string LauncherRecourcePath { get; set; } = "https://lcs.talmetia.example/LCSLauncher/";
        public bool CreateLauncherStartupShortcut { get; set; } = true;
        public bool CreateAgentStartupShortcut { get; set; } = true;
        /// <summary>
        /// Has no initializer, so it defaults to false, and launcher shortcuts get no
        /// -controlservice argument unless the file sets it.
        /// </summary>
        public bool CreateCSStartupShortcut { get; set; }

    }

    public class SettingsService
    {
         static string _rootFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        static string _trademark = "Talmetia";
        static string _productName = "Location Control System";
        static string _componentName = "Updater";
        /// <summary>
        /// Built once from the static fields above. Static initializers run in declaration order,
        /// so those fields must stay declared before this one.
        /// </summary>
        static string _fileName = Path.Combine(_rootFolder, _trademark, _productName, _componentName, "settings.json");

        private static Settings _settings;
        public static Settings GetSettings()
        {
            if (_settings == null)
            {
                _settings = LoadSettings();
            }
            return _settings;
        }



        private static Settings LoadSettings()
        {
            Log.Information("Loading settings");
            Settings settings = new Settings();
            if (!File.Exists(_fileName))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_fileName));
                string json = JsonConvert.SerializeObject(settings, Formatting.Indented);
                using (StreamWriter outputFile = new StreamWriter(Path.Combine(_fileName)))
                {
                    outputFile.WriteLine(json);
                }
            }
            else
            {
                using (StreamReader r = new StreamReader(_fileName))
                {

                    string json = r.ReadToEnd();
                    // Deserialization builds a new Settings, so property initializers supply the
                    // values for any keys the file lacks.
                    settings = JsonConvert.DeserializeObject<Settings>(json);
                }
                // Writes the merged result back, so the file always lists every current property.
                using (StreamWriter outputFile = new StreamWriter(Path.Combine(_fileName)))
                {
                    outputFile.WriteLine(JsonConvert.SerializeObject(settings, Formatting.Indented));
                }
            }
            return settings;
        }
    }
}
