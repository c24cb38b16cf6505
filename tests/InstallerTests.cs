/*
 * Checks preset ticking, deploy order and arguments, failure statuses and the winget setup by
 * reading back the log files that the programs on PATH leave in the state folder. Writing appx.log
 * with the bundle name is how a test has winget count as installed; without it, CheckPMs is false
 * and every winget install ends in Error. PATH and LCS_STUB_STATE are process-wide, so the tests
 * rely on running one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Installer;
using TalmetiaInstaller.Interfaces;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs the installer with the stand-ins of stubs/bin first on PATH, each test with a state folder of its own.
    /// </summary>
    public class InstallerTests : IDisposable
    {
        private const string _bundle = "Microsoft.DesktopAppInstaller_8wekyb3d8bbwe.msixbundle";
        private readonly string _state = Directory.CreateTempSubdirectory("lcs-stubs-").FullName;
        private readonly TalmetiaInstaller.Installer _installer = new TalmetiaInstaller.Installer();

        /// <summary>
        /// Walks up from the build output to the first folder holding stubs and puts stubs/bin
        /// first on PATH, once for the whole test process.
        /// </summary>
        static InstallerTests()
        {
            var root = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(root.FullName, "stubs")))
            {
                root = root.Parent;
            }
            Environment.SetEnvironmentVariable("PATH", Path.Combine(root.FullName, "stubs", "bin") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        }

        public InstallerTests()
        {
            // xUnit builds a new instance for each test, so each test gets its own state folder
            // and download folder.
            Environment.SetEnvironmentVariable("LCS_STUB_STATE", _state);
            _installer.DownloadPath = Path.Combine(_state, "downloads");
        }

        public void Dispose()
        {
            Directory.Delete(_state, true);
        }

        private ISoftwarePreset Preset(string name) => _installer.GetPresetList().Single(p => p.Value == name).Key;

        private ISoftware Software(string appId) => _installer.SoftwareList.Single(s => s.AppId == appId);

        /// <summary>
        /// Ticked software AppIds in SoftwareList order, then ticked rule names in
        /// SystemChangesList order.
        /// </summary>
        private string[] Ticked() => _installer.SoftwareList.Where(s => s.ToDo).Select(s => s.AppId)
            .Concat(_installer.SystemChangesList.Where(s => s.ToDo).Select(s => s.Name)).ToArray();

        private string[] Recorded(string log) => File.Exists(Path.Combine(_state, log)) ? File.ReadAllLines(Path.Combine(_state, log)) : new string[0];

        private void RecordWinget() => File.WriteAllText(Path.Combine(_state, "appx.log"), _bundle + "\n");

        [Fact]
        public void PresetsTickTheirSoftwareAndTheChosenStreamingSoftware()
        {
            string[] tools = { "7zip.7zip", "Notepad++.Notepad++", "AnyDeskSoftwareGmbH.AnyDesk" };
            Assert.Equal(new[] { "Meta Quest", "HTC Vive" }, _installer.GetPresetList().Where(p => p.Key.ForGamePC).Select(p => p.Value));

            _installer.SetSetup(Preset("Server PC"));
            // The server preset ticks the three tools and all three rules, but no streaming
            // software.
            Assert.Equal(tools.Concat(new[] { "LCS Agent port", "LCS Control Service port", "LCS Control Service WebSocket port" }), Ticked());

            var quest = Preset("Meta Quest");
            _installer.SetSetup(quest);
            // Choosing one streaming entry ticks it; choosing the other moves the tick over, while
            // the tools and the agent rule stay as they were.
            _installer.SelectStreamingSoftWare(quest, Software("VirtualDesktop.Streamer"));
            Assert.Equal(new[] { "VirtualDesktop.Streamer" }.Concat(tools).Append("LCS Agent port"), Ticked());
            _installer.SelectStreamingSoftWare(quest, Software("Valve.Steam"));
            Assert.Equal(new[] { "Valve.Steam" }.Concat(tools).Append("LCS Agent port"), Ticked());
        }

        [Fact]
        public async Task DeployAddsTheTickedRulesThenInstallsTheTickedSoftware()
        {
            RecordWinget();
            var vive = Preset("HTC Vive");
            _installer.SetSetup(vive);
            _installer.SelectStreamingSoftWare(vive, Software("Valve.Steam"));
            // Changed after construction, yet netsh still gets 6002, because the rule reads the
            // port when it is added.
            _installer.AgentPort = 6002;
            var changes = new List<string>();
            // Name and Status are read at each event, so the sequence of status changes is
            // captured.
            _installer.DeployStatusChanged += (sender, item) => changes.Add(((dynamic)item).Name + " " + ((dynamic)item).Status);

            await _installer.DeploySystem();

            string[] ticked = { "LCS Agent port", "Steam", "7-Zip", "Notepad++", "AnyDesk" };
            // Five items, each Started then Done: the agent rule first, then the software in list
            // order, ten entries in all.
            Assert.Equal(ticked.SelectMany(name => new[] { name + " " + ExecutionResult.Started, name + " " + ExecutionResult.Done }), changes);
            Assert.Equal(new[] { "advfirewall firewall add rule name=LCS Agent port dir=in action=allow protocol=TCP localport=6002" }, Recorded("netsh.log"));
            string flags = " -e --silent --accept-package-agreements --accept-source-agreements";
            // UpdateSoftEnabled is false by default, so every install ends with --no-upgrade.
            Assert.Equal(new[] { "Valve.Steam", "7zip.7zip", "Notepad++.Notepad++", "AnyDeskSoftwareGmbH.AnyDesk" }.Select(id => "install --id " + id + flags + " --no-upgrade"), Recorded("winget.log"));
            // The unticked streaming entry is never touched and keeps its initial status.
            Assert.Equal(ExecutionResult.WaitToExecute, Software("VirtualDesktop.Streamer").Status);

            _installer.UpdateSoftEnabled = true;
            // A preset with one AppId and no system changes; with updates on, the last install has
            // no --no-upgrade.
            _installer.SetSetup(new TalmetiaInstaller.Models.SoftwarePreset { Software = { "7zip.7zip" } });
            await _installer.DeploySystem();
            Assert.Equal("install --id 7zip.7zip" + flags, Recorded("winget.log").Last());
        }

        [Fact]
        public async Task APortOutOfRangeOrAMissingWingetEndsInError()
        {
            _installer.SetSetup(Preset("Server PC"));
            // Above the TCP maximum of 65535, so only this rule ends in Error while the other two
            // are added.
            _installer.CSPort = 70000;

            await _installer.DeploySystem();

            Assert.Equal(new[] { ExecutionResult.Done, ExecutionResult.Error, ExecutionResult.Done }, _installer.SystemChangesList.Select(s => s.Status));
            Assert.Equal(2, Recorded("netsh.log").Length);
            // Without RecordWinget, every ticked package ends in Error and nothing reaches
            // winget.log.
            Assert.All(_installer.SoftwareList.Where(s => s.ToDo), s => Assert.Equal(ExecutionResult.Error, s.Status));
            Assert.Empty(Recorded("winget.log"));

            string path = Environment.GetEnvironmentVariable("PATH");
            // PATH holds only the empty state folder, so winget cannot start and CheckPMs is
            // false; finally puts PATH back for the other tests.
            Environment.SetEnvironmentVariable("PATH", _state);
            try
            {
                Assert.False(_installer.CheckPMs());
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        [Fact]
        public void InstallsWingetFromTheResourceServer()
        {
            using var server = new FileServer();
            string folder = Directory.CreateDirectory(Path.Combine(server.Root, "winget")).FullName;
            // One empty .appx per architecture folder, so the step for this machine's architecture
            // finds exactly one file.
            using (var zip = ZipFile.Open(Path.Combine(folder, "DesktopAppInstaller_Dependencies.zip"), ZipArchiveMode.Create))
            {
                foreach (var architecture in new[] { "x64", "x86", "arm64", "arm" })
                {
                    zip.CreateEntry($"{architecture}/Microsoft.VCLibs.140.00.UWPDesktop_{architecture}.appx");
                }
            }
            File.WriteAllText(Path.Combine(folder, _bundle), "bundle");
            _installer.ConnectionProtocol = "http";
            _installer.Address = server.Url.Substring("http://".Length).TrimEnd('/');
            _installer.RecourcePath = "winget/";
            var steps = new List<int>();
            // Reads GetWingetSetupStep again at each event, since each step replaces the object.
            _installer.InstallProgressChanged += (sender, e) => steps.Add(_installer.GetWingetSetupStep().InstallationStepNumber);

            Assert.False(_installer.CheckPMs());
            _installer.InstallPackageManagers();

            Assert.Equal(new[] { 1, 2, 3, 4 }, steps);
            Assert.True(_installer.CheckPMs());
            string architectureName = RuntimeInformation.OSArchitecture.ToString().ToLowerInvariant();
            // The dependency comes first, then the bundle, compared by file name only.
            Assert.Equal(new[] { $"Microsoft.VCLibs.140.00.UWPDesktop_{architectureName}.appx", _bundle }, Recorded("appx.log").Select(Path.GetFileName));

            // With the bundle gone from the server and appx.log cleared, step 2 fails, steps 3 and
            // 4 are skipped, and winget stays unavailable.
            File.Delete(Path.Combine(folder, _bundle));
            File.Delete(Path.Combine(_state, "appx.log"));
            _installer.InstallPackageManagers();
            Assert.Equal($"Downloading {_bundle} failed", _installer.GetWingetSetupStep().InstallationStep);
            Assert.False(_installer.CheckPMs());
        }
    }
}
