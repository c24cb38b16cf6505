/*
 * Finds, downloads and installs versioned zip packages of three components, each with its own
 * download URL and install folder taken from the shared settings. Listing reads an HTML index page
 * and keeps links whose name, without extension, parses as a version. Each kept link is marked
 * installed by comparing it with the file version of the exe in each install subfolder.
 * Downloading saves the zip, extracts it into a subfolder named after the zip, and deletes the
 * zip. Then, depending on the component, it creates launcher shortcuts or writes the server
 * address into the newest ControlService appsettings.json.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Updater.Settings;


namespace Updater
{
    public class Updater
    {
        public string PathToInstallCS;
        public string PathToInstallAgent;
        public string PathToInstallLauncher;
        public string PathToDownload;

        public string CSRecourcePath;
        public string AgentRecourcePath;
        public string LauncherRecourcePath;

        /// <summary>
        /// When true, a successful launcher install also creates startup and desktop shortcuts.
        /// </summary>
        public bool IsCreateLauncherStartupShortcut;

        /// <summary>
        /// InstallCS and InstallAgent gate no install here; they only add the -controlservice and
        /// -agent arguments to launcher shortcuts.
        /// </summary>
        public bool InstallCS;
        public bool InstallAgent;
        /// <summary>
        /// Minutes, applied as the HttpClient timeout for each package download.
        /// </summary>
        public int DownloadTimeout = 5;

        /// <summary>
        /// The leading spaces let these be appended directly, so both together give "
        /// -controlservice -agent".
        /// </summary>
        private const string _csArg = " -controlservice";
        private const string _agArg = " -agent";

        /// <summary>
        /// Written as ServerAgentAddress into the ControlService appsettings.json after each
        /// ControlService install.
        /// </summary>
        public string ServerAgentAddress = "127.0.0.1";
        private Settings.Settings _settings = SettingsService.GetSettings();
         static string _rootFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        static string _trademark = "Talmetia";
        static string _productName = "Location Control System";
        static string _componentName = "Updater";
        /// <summary>
        /// Logger tagged with this class as its source context; only SetServerAgentAddres uses it,
        /// and the other methods log through the static Log.
        /// </summary>
        static readonly Serilog.ILogger log = Serilog.Log.ForContext(typeof(Updater));
        /// <summary>
        /// Log file path, in the same per-user product folder that holds settings.json.
        /// </summary>
        public static string BuildLogRoot()
        {
            return Path.Combine(_rootFolder, _trademark, _productName, _componentName, "Logs", "Updater.log");
        }

        /// <summary>
        /// Copies the settings into public fields on each construction, so later changes to these
        /// fields do not reach the shared settings object. The agent and ControlService flags come
        /// from the startup-shortcut settings.
        /// </summary>
        public Updater()
        {
            PathToInstallCS = SettingsService.GetSettings().PathToInstallCS;
            PathToInstallAgent = SettingsService.GetSettings().PathToInstallAgent;
            PathToInstallLauncher = SettingsService.GetSettings().PathToInstallLauncher;
            PathToDownload = SettingsService.GetSettings().PathToDownload;

            CSRecourcePath = SettingsService.GetSettings().CSRecourcePath;
            AgentRecourcePath = SettingsService.GetSettings().AgentRecourcePath;
            LauncherRecourcePath = SettingsService.GetSettings().LauncherRecourcePath;

            IsCreateLauncherStartupShortcut = SettingsService.GetSettings().CreateLauncherStartupShortcut;
            InstallAgent = SettingsService.GetSettings().CreateAgentStartupShortcut;
            InstallCS = SettingsService.GetSettings().CreateCSStartupShortcut;
            CreateDirectories();
        }

        /// <summary>
        /// Creates the ControlService, Agent and download folders if they are missing; the launcher
        /// folder is not among them.
        /// </summary>
        public void CreateDirectories()
        {
            if (!Directory.Exists(PathToInstallCS))
            {
                Directory.CreateDirectory(PathToInstallCS);
            }
            if (!Directory.Exists(PathToInstallAgent))
            {
                Directory.CreateDirectory(PathToInstallAgent);
            }
            if (!Directory.Exists(PathToDownload))
            {
                Directory.CreateDirectory(PathToDownload);
            }
        }

        public List<DownloadInfo> GetAgentsVersions()
        {
            return GetSoftVersions(SoftType.Agent, AgentRecourcePath, PathToInstallAgent);
        }

        public List<DownloadInfo> GetCSVersions()
        {
            return GetSoftVersions(SoftType.ControlService, CSRecourcePath, PathToInstallCS);
        }

        public List<DownloadInfo> GetLauncherVersions()
        {
            return GetSoftVersions(SoftType.LCSLauncher, LauncherRecourcePath, PathToInstallLauncher);
        }

        public List<DownloadInfo> GetSoftVersions(string softType, string softRecourcePath, string pathToInstall)
        {
            var versions = GetVersions(softRecourcePath);

            var result = new List<DownloadInfo>();

            foreach (var item in versions)
            {
                Version ver;
                Version.TryParse(Path.GetFileNameWithoutExtension(item), out ver);
                if (ver != null)
                {
                    result.Add(new DownloadInfo
                    {
                        SoftName = softType,
                        Version = item,
                        IsInstalled = IsInstalled(item, pathToInstall, softType)
                    });
                }
            }
            return result;
        }

        /// <summary>
        /// Fetches the index page by blocking on the task. A non-success status or any exception
        /// (which is logged) yields an empty list, so callers see no versions instead of an error.
        /// </summary>
        List<string> GetVersions(string url)
        {
            try
            {
                HttpClient client = new HttpClient();
                var response = client.GetAsync(url).Result;
                if (response.IsSuccessStatusCode)
                {
                    String responseString = response.Content.ReadAsStringAsync().Result;
                    return GetFilenames(responseString);
                }
                else
                {
                    return new List<string>();
                }
            }
            catch (Exception e)
            {
                Log.Error(e.ToString());
                return new List<string>();
            }
        }


        List<string> GetFilenames(string response)
        {
            List<string> filesNames = new List<string>();
            // Captures each anchor's href, e.g. <a href="1.2.3.zip"> gives "1.2.3.zip".
            var regex = new Regex("<a href=\"([^\"]+)\"[^>]*>");
            var matches = regex.Matches(response);

            foreach (Match match in matches)
                if (match.Groups[1].Value != "../")
                    filesNames.Add(match.Groups[1].Value);

            return filesNames;
        }

        /// <summary>
        /// Dispatches on SoftName. A name that matches none of the three types returns "Not found",
        /// which is not one of the DownloadResult values.
        /// </summary>
        public string DownloadVersion(DownloadInfo downloadInfo)
        {
            if (downloadInfo.SoftName == SoftType.Agent)
            {
                return Download(downloadInfo.Version, AgentRecourcePath, SoftType.Agent);
            }
            else if (downloadInfo.SoftName == SoftType.ControlService)
            {
                return Download(downloadInfo.Version, CSRecourcePath, SoftType.ControlService);
            }
            else if (downloadInfo.SoftName == SoftType.LCSLauncher)
            {
                return Download(downloadInfo.Version, LauncherRecourcePath, SoftType.LCSLauncher);
            }
            return "Not found";
        }

        public string DownloadAgent(string version)
        {
            return Download(version, AgentRecourcePath, SoftType.Agent);
        }

        public string DownloadControlService(string version)
        {
            return Download(version, CSRecourcePath, SoftType.ControlService);
        }

        /// <summary>
        /// Returns Done only after extraction and, for ControlService, the appsettings step, whose
        /// false result does not change the outcome.
        /// </summary>
        string Download(string version, string url, string type)
        {
            // Strips newlines and spaces, e.g. "1.2.3.zip\n" becomes "1.2.3.zip". The cleaned name
            // is used for the URL, the saved file and the install subfolder.
            version = version.Replace("\n", "").Replace(" ", "");
            // Plain concatenation, so the resource path must end with a slash for the file name to
            // become its own path segment.
            url += version;
            Log.Information("Downloading " + version);

            // Built outside the try, so a malformed URL throws out of this method instead of
            // returning Error.
            var uri = new Uri(url);
            Log.Information(url);
            var httpClient = new HttpClient();
            httpClient.Timeout = TimeSpan.FromMinutes(DownloadTimeout);

            try
            {
                // The download, the write, the extraction and the ControlService step all run
                // inside the try. An exception from any of them, including one rethrown by Unzip,
                // returns Error.
                var zipBytes = httpClient.GetByteArrayAsync(uri).GetAwaiter().GetResult();
                string downPath = Path.Combine(PathToDownload, version);
                File.WriteAllBytes(downPath, zipBytes);
                Log.Information("Done");

                if (type == SoftType.Agent)
                {
                    UnzipAgent(downPath, version);
                    return DownloadResult.Done;
                }
                else if (type == SoftType.ControlService)
                {
                    UnzipControlService(downPath, version);
                    SetupServerAgent();
                    return DownloadResult.Done;
                }
                else if (type == SoftType.LCSLauncher)
                {
                    UnzipLauncher(downPath, version);
                    return DownloadResult.Done;
                }
                // Reached only when type matches no SoftType; the downloaded file is left in the
                // download folder.
                return DownloadResult.Unknown;
            }
            catch (Exception e)
            {
                Log.Information(uri.ToString());
                Log.Information("\nException Caught!");
                Log.Error(e.Message);
                return DownloadResult.Error;
            }
        }


        /// <summary>
        /// Starts at Version 0.0, so an install folder without subfolders returns "0.0". Each
        /// subfolder's exe is the first file whose path contains softName + ".exe", compared by
        /// FileVersion. A missing folder, or any subfolder without that file, throws and makes the
        /// whole call return the fallback text.
        /// </summary>
        public string GetNewestInstalledVersion(string softName, string path)
        {
            try
            {
                Version newest = new Version();
                var dirs = Directory.GetDirectories(path);
                foreach (var directory in dirs)
                {
                    Version version = new Version(FileVersionInfo.GetVersionInfo(Directory.GetFiles(directory).Where(f => f.Contains(softName + ".exe")).FirstOrDefault()).FileVersion);
                    if (version > newest)
                    {
                        newest = version;
                    }
                }
                return newest.ToString();
            }
            catch (Exception e)
            {
                Log.Error(e.Message);
                Log.Information("Installed versions not found");
                return "Installed versions not found";
            }
        }

        void UnzipAgent(string downPath, string filename)
        {
            Unzip(downPath, filename, PathToInstallAgent);
        }

        void UnzipControlService(string downPath, string filename)
        {
            Unzip(downPath, filename, PathToInstallCS);
        }

        /// <summary>
        /// Shortcuts are created after Unzip returns. If the zip is missing, Unzip returns without
        /// error and the shortcuts are still created.
        /// </summary>
        void UnzipLauncher(string downPath, string filename)
        {
            Unzip(downPath, filename, PathToInstallLauncher);
            if (IsCreateLauncherStartupShortcut)
            {
                CreateLauncherShortCuts(filename);
            }
        }

        /// <summary>
        /// With the default flags (InstallCS false, InstallAgent true), args is " -agent". For
        /// "1.2.3.zip", both Launcher.lnk shortcuts point to the launcher folder's
        /// 1.2.3\Launcher.exe, the subfolder that Unzip created.
        /// </summary>
        void CreateLauncherShortCuts(string filename)
        {
            string args = "";
            if (InstallCS)
            {
                args += _csArg;
            }
            if (InstallAgent)
            {
                args += _agArg;
            }
            CreateStartupShortCut(PathToInstallLauncher, Path.GetFileNameWithoutExtension(filename), SoftType.LCSLauncher, args);
            CreateDesktopShortCut(PathToInstallLauncher, Path.GetFileNameWithoutExtension(filename), SoftType.LCSLauncher, args);
        }

        void CreateAgentStartupShortcut(string filename)
        {
            CreateStartupShortCut(PathToInstallAgent, Path.GetFileNameWithoutExtension(filename), SoftType.Agent);
        }

        void CreateCSStartupShortcut(string filename)
        {
            CreateStartupShortCut(PathToInstallCS, Path.GetFileNameWithoutExtension(filename), SoftType.ControlService);
        }

        /// <summary>
        /// The version names the subfolder under path. The .lnk name depends only on softName, so
        /// every install writes to the same Startup shortcut path.
        /// </summary>
        void CreateStartupShortCut(string path, string version, string softName, string args = "")
        {
            var binPath = Path.Combine(path, version);
            var starupPath = Environment.GetFolderPath(Environment.SpecialFolder.Startup);

            CreateShortcut(Path.Combine(binPath, softName + ".exe"), (Path.Combine(starupPath, softName + ".lnk")), args);
        }

        void CreateDesktopShortCut(string path, string version, string softName, string args = "")
        {
            var binPath = Path.Combine(path, version);
            var desktopFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            CreateShortcut(Path.Combine(binPath, softName + ".exe"), (Path.Combine(desktopFolderPath, softName + ".lnk")), args);
        }


        /// <summary>
        /// Extracts into path\&lt;filename minus its last four characters&gt;, e.g. "1.2.3.zip"
        /// becomes "1.2.3", overwriting existing files, then deletes the downloaded zip. Any error,
        /// including a filename shorter than four characters, is logged and rethrown before the
        /// delete runs. A missing zip returns silently.
        /// </summary>
        private void Unzip(string downPath, string filename, string path)
        {
            if (!File.Exists(downPath)) return;
            try
            {
                string dircreatePath = Path.Combine(path, filename.Remove(filename.Length - 4));
                ZipFile.ExtractToDirectory(downPath, dircreatePath, true);
                Log.Information("Unzipping Done");
                Log.Information(filename + " unzipped to " + dircreatePath);
                File.Delete(downPath);
            }
            catch (Exception e)
            {
                Log.Error(e, "Unzipping Error");
                throw;
            }
        }

        /// <summary>
        /// Uses the Windows Script Host shell COM object. Setting the working directory to the
        /// target's folder makes the program start inside its version subfolder. Save writes the
        /// .lnk file.
        /// </summary>
        public void CreateShortcut(string targetFile, string shortcutPath, string args = "")
        {
            var shell = new IWshRuntimeLibrary.WshShell();
            IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(shortcutPath);
            shortcut.TargetPath = targetFile;
            shortcut.WorkingDirectory = Path.GetDirectoryName(targetFile);
            shortcut.Arguments = args;
            shortcut.Save();
        }

        /// <summary>
        /// Compares the version parsed from the file name with each subfolder exe's FileVersion.
        /// Version equality checks every component, so "1.2.3.zip" (1.2.3) does not match a
        /// FileVersion of 1.2.3.0. Any exception, such as a missing install folder or a subfolder
        /// without the exe, returns false for the whole check.
        /// </summary>
        bool IsInstalled(string version, string path, string softName)
        {
            try
            {
                Version inputVersion = new Version(Path.GetFileNameWithoutExtension(version));
                var dirs = Directory.GetDirectories(path);
                foreach (var directory in dirs)
                {
                    Version installedVersion = new Version(FileVersionInfo.GetVersionInfo(Directory.GetFiles(directory).Where(f => f.Contains(softName + ".exe")).FirstOrDefault()).FileVersion);
                    if (installedVersion == inputVersion)
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception e)
            {
                Log.Error(e.Message);
                return false;
            }
        }


        /// <summary>
        /// Returns full subfolder paths, not version strings: each subfolder that holds at least
        /// one file with an .exe extension, in any letter case. Creates the folder if it is
        /// missing; an exception during the scan returns an empty list.
        /// </summary>
        public List<string> GetInstalledVersions(string installPath)
        {
            List<string> versions = new List<string>();
            if (!Directory.Exists(installPath))
            {
                Directory.CreateDirectory(installPath);
            }
            try
            {
                foreach (var directory in Directory.GetDirectories(installPath))
                {
                    var exe = Directory.GetFiles(directory).Where(f => Path.GetExtension(f).Equals(".exe", StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                    if (!string.IsNullOrEmpty(exe))
                    {
                        versions.Add(directory);
                    }
                }
            }
            catch
            {
                return new List<string>();
            }
            return versions;
        }

        /// <summary>
        /// Takes an install folder (SetupServerAgent passes the ControlService one) and picks the
        /// subfolder whose name parses to the highest Version. Comparison is numeric, so 1.10.0
        /// beats 1.9.0. A subfolder name that does not parse throws from here; no subfolders gives
        /// null.
        /// </summary>
        string GetLatestVersionPath(string exeName)
        {
            return GetInstalledVersions(exeName).OrderBy((x) => new Version(Path.GetFileName(x))).LastOrDefault();
        }

        /// <summary>
        /// Sets or adds the top-level ServerAgentAddress key in that folder's appsettings.json. The
        /// file is written back as the parsed object's text, so its original layout is not kept.
        /// Any error is logged and returns false.
        /// </summary>
        bool SetServerAgentAddres(string appSettingsFolder, string addr)
        {
            try
            {
                string appsettingspath = Path.Combine(appSettingsFolder, "appsettings.json");
                var jsonObj = JObject.Parse(System.IO.File.ReadAllText(appsettingspath));
                jsonObj["ServerAgentAddress"] = addr;
                File.WriteAllText(appsettingspath, jsonObj.ToString());
                return true;
            }
            catch (Exception e)
            {
                log.Error(e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Points the newest installed ControlService at ServerAgentAddress. Returns false when no
        /// subfolder with an exe exists or when the write fails.
        /// </summary>
        public bool SetupServerAgent()
        {
            string path = GetLatestVersionPath(PathToInstallCS);
            if (path == null || path == string.Empty) return false;

            return SetServerAgentAddres(path, this.ServerAgentAddress);
        }
    }
}
