using Installer;
using Serilog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using TalmetiaInstaller.Interfaces;
using TalmetiaInstaller.Models;

namespace TalmetiaInstaller
{
    /// <summary>
    /// Sets up a PC of the arena: the firewall rules and software of a preset, installed with winget, and winget itself.
    /// </summary>
    public class Installer
    {
        /// <summary>
        /// Appended to RecourcePath to form the download URLs, and saved under these names in
        /// DownloadPath; the extraction folder is named after the zip.
        /// </summary>
        private const string _dependenciesFile = "DesktopAppInstaller_Dependencies.zip";
        private const string _bundleFile = "Microsoft.DesktopAppInstaller_8wekyb3d8bbwe.msixbundle";
        /// <summary>
        /// Replaced on every step, so a reference taken earlier from GetWingetSetupStep keeps
        /// showing the old step.
        /// </summary>
        private WingetSetupStep _wingetSetupStep = new WingetSetupStep();

        /// <summary>
        /// Read through the rules' Port delegates only when a rule is added, so changes made after
        /// construction still apply.
        /// </summary>
        public int AgentPort { get; set; } = 5002;
        public int CSPort { get; set; } = 5000;
        public int CSWebSocketPort { get; set; } = 5001;
        public string DownloadPath { get; set; } = "C:\\downloads";
        public string Address { get; set; } = "github.com";
        public string ConnectionProtocol { get; set; } = "https";
        /// <summary>
        /// Needs a trailing slash, since Download appends the file name directly.
        /// </summary>
        public string RecourcePath { get; set; } = "microsoft/winget-cli/releases/download/v1.6.2771/";
        public bool UpdateSoftEnabled { get; set; }

        public List<ISoftware> SoftwareList { get; }
        public List<ISystemCheck> SystemChangesList { get; }
        public Dictionary<ISoftwarePreset, string> SoftwarePresets { get; }

        /// <summary>
        /// Raised before and after each deployed item's action, with the item as argument, from the
        /// thread-pool thread that DeploySystem runs on.
        /// </summary>
        public event EventHandler<object> DeployStatusChanged;
        public event EventHandler InstallProgressChanged;

        public Installer()
        {
            // List order is install order; the two Optional entries are the streaming choices that
            // presets pick from.
            SoftwareList = new List<ISoftware>
            {
                new Software { Name = "Steam", AppId = "Valve.Steam", SoftwareType = SoftwareType.Optional },
                new Software { Name = "Virtual Desktop Streamer", AppId = "VirtualDesktop.Streamer", SoftwareType = SoftwareType.Optional },
                new Software { Name = "7-Zip", AppId = "7zip.7zip", SoftwareType = SoftwareType.Tools },
                new Software { Name = "Notepad++", AppId = "Notepad++.Notepad++", SoftwareType = SoftwareType.Tools },
                new Software { Name = "AnyDesk", AppId = "AnyDeskSoftwareGmbH.AnyDesk", SoftwareType = SoftwareType.Tools }
            };
            // The game-PC presets hold this same instance, and SetSetup matches rules by
            // reference, since FirewallRule does not override Equals.
            var agentRule = new FirewallRule { Name = "LCS Agent port", Port = () => AgentPort };
            SystemChangesList = new List<ISystemCheck>
            {
                agentRule,
                new FirewallRule { Name = "LCS Control Service port", Port = () => CSPort },
                new FirewallRule { Name = "LCS Control Service WebSocket port", Port = () => CSWebSocketPort }
            };
            // One list object shared by all three presets, so changing one preset's Software
            // changes them all.
            var tools = SoftwareList.Where(s => s.SoftwareType == SoftwareType.Tools).Select(s => s.AppId).ToList();
            SoftwarePresets = new Dictionary<ISoftwarePreset, string>
            {
                { new SoftwarePreset { ForGamePC = false, Software = tools, SystemChanges = SystemChangesList }, "Server PC" },
                { new SoftwarePreset { ForGamePC = true, CompatibleStreamingSoft = { "VirtualDesktop.Streamer", "Valve.Steam" }, Software = tools, SystemChanges = { agentRule } }, "Meta Quest" },
                { new SoftwarePreset { ForGamePC = true, CompatibleStreamingSoft = { "Valve.Steam" }, Software = tools, SystemChanges = { agentRule } }, "HTC Vive" }
            };
        }

        public Dictionary<ISoftwarePreset, string> GetPresetList()
        {
            return SoftwarePresets;
        }

        /// <summary>
        /// Resets every flag, so nothing from an earlier preset stays ticked; streaming AppIds are
        /// in no preset's Software, so they end unticked until a streaming choice is made.
        /// </summary>
        public void SetSetup(ISoftwarePreset preset)
        {
            foreach (var software in SoftwareList)
            {
                software.ToDo = preset.Software.Contains(software.AppId);
            }
            foreach (var systemCheck in SystemChangesList)
            {
                systemCheck.ToDo = preset.SystemChanges.Contains(systemCheck);
            }
        }

        public void SelectStreamingSoftWare(ISoftwarePreset preset, ISoftware software)
        {
            // Of the preset's compatible streaming entries only the chosen one ends ticked;
            // passing one outside that list unticks them all, and a preset with none changes
            // nothing.
            foreach (var streaming in SoftwareList.Where(s => preset.CompatibleStreamingSoft.Contains(s.AppId)))
            {
                streaming.ToDo = streaming == software;
            }
        }

        /// <summary>
        /// Carries out each ticked system change, then installs each ticked software.
        /// </summary>
        public Task DeploySystem()
        {
            // The task ends once every ticked item has been tried; a failed item is marked Error
            // and does not stop the rest.
            return Task.Run(() =>
            {
                // Rules go first, in list order, then software; each ticked system change is cast
                // to FirewallRule to reach its Port.
                foreach (FirewallRule rule in SystemChangesList.Where(s => s.ToDo))
                {
                    // Each part is a separate argument, so a rule name with spaces stays whole;
                    // with AgentPort 6002 the last argument is localport=6002.
                    Execute(rule, status => rule.Status = status, () => Run("netsh", "advfirewall", "firewall", "add", "rule",
                        "name=" + rule.Name, "dir=in", "action=allow", "protocol=TCP", "localport=" + rule.Port()));
                }
                foreach (var software in SoftwareList.Where(s => s.ToDo))
                {
                    var arguments = new List<string> { "install", "--id", software.AppId, "-e", "--silent", "--accept-package-agreements", "--accept-source-agreements" };
                    if (!UpdateSoftEnabled)
                    {
                        arguments.Add("--no-upgrade");
                    }
                    Execute(software, status => software.Status = status, () => Run("winget", arguments.ToArray()));
                }
            });
        }

        /// <summary>
        /// The status is set before each event so handlers see it on the item: Started, then Done
        /// if the action returns true or Error if it returns false; exceptions from the action are
        /// not caught here.
        /// </summary>
        private void Execute(object item, Action<string> setStatus, Func<bool> action)
        {
            setStatus(ExecutionResult.Started);
            DeployStatusChanged?.Invoke(this, item);
            setStatus(action() ? ExecutionResult.Done : ExecutionResult.Error);
            DeployStatusChanged?.Invoke(this, item);
        }

        /// <summary>
        /// Whether winget answers.
        /// </summary>
        public bool CheckPMs()
        {
            return Run("winget", "--version");
        }

        public WingetSetupStep GetWingetSetupStep()
        {
            return _wingetSetupStep;
        }

        /// <summary>
        /// Installs winget: downloads the App Installer and its dependencies, then adds the dependencies for this machine's architecture and the App Installer.
        /// </summary>
        public void InstallPackageManagers()
        {
            // Lowercased names such as x64 or arm64, which must match a top-level folder of the
            // dependencies zip.
            string architecture = RuntimeInformation.OSArchitecture.ToString().ToLowerInvariant();
            // The && chain stops at the first failed step: if step 2 fails, the current step shows
            // its text with failed appended and steps 3 and 4 never run; the overall bool is
            // discarded.
            _ = Step(1, "Downloading " + _dependenciesFile, () => Download(_dependenciesFile))
                && Step(2, "Downloading " + _bundleFile, () => Download(_bundleFile))
                && Step(3, "Installing the dependencies for " + architecture, () => InstallDependencies(architecture))
                && Step(4, "Installing " + _bundleFile, () => AddAppxPackage(Path.Combine(DownloadPath, _bundleFile)));
        }

        private bool Step(int number, string text, Func<bool> action)
        {
            SetWingetSetupStep(number, text);
            if (action())
            {
                return true;
            }
            SetWingetSetupStep(number, text + " failed");
            return false;
        }

        private void SetWingetSetupStep(int number, string text)
        {
            Log.Information(text);
            // The event carries no data, so handlers read the new step through GetWingetSetupStep.
            _wingetSetupStep = new WingetSetupStep { InstallationStepNumber = number, InstallationStep = text };
            InstallProgressChanged?.Invoke(this, EventArgs.Empty);
        }

        private bool Download(string fileName)
        {
            string url = $"{ConnectionProtocol}://{Address}/{RecourcePath}{fileName}";
            try
            {
                using var client = new HttpClient();
                // A non-success status makes GetByteArrayAsync throw, so a file missing on the
                // server ends in the catch and returns false.
                var bytes = client.GetByteArrayAsync(url).GetAwaiter().GetResult();
                Directory.CreateDirectory(DownloadPath);
                File.WriteAllBytes(Path.Combine(DownloadPath, fileName), bytes);
                return true;
            }
            catch (Exception e)
            {
                Log.Error(e, "Downloading {Url} failed", url);
                return false;
            }
        }

        private bool InstallDependencies(string architecture)
        {
            string folder = Path.Combine(DownloadPath, Path.GetFileNameWithoutExtension(_dependenciesFile));
            try
            {
                ZipFile.ExtractToDirectory(Path.Combine(DownloadPath, _dependenciesFile), folder, true);
                // Adds each .appx of the architecture folder, stopping at the first failure; a
                // missing folder throws into the catch, and a folder without .appx files counts as
                // success.
                return Directory.GetFiles(Path.Combine(folder, architecture), "*.appx").All(AddAppxPackage);
            }
            catch (Exception e)
            {
                Log.Error(e, "Installing the dependencies failed");
                return false;
            }
        }

        private static bool AddAppxPackage(string path)
        {
            return Run("powershell", "-NoProfile", "-Command", $"Add-AppxPackage -Path '{path}'");
        }

        private static bool Run(string fileName, params string[] arguments)
        {
            try
            {
                using var process = Process.Start(new ProcessStartInfo(fileName, arguments) { CreateNoWindow = true });
                process.WaitForExit();
                Log.Information("{FileName} {Arguments} exited with {ExitCode}", fileName, string.Join(" ", arguments), process.ExitCode);
                return process.ExitCode == 0;
            }
            catch (Win32Exception e)
            {
                // Win32Exception means the program could not be found or started; other exceptions
                // reach the caller.
                Log.Error(e, "{FileName} could not be started", fileName);
                return false;
            }
        }
    }
}
