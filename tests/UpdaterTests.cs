/*
 * Drives the Updater against a local HTTP server through settings and environment folders that a
 * shared fixture sets up once. Each test builds its own Updater and relies on it picking up those
 * settings. Every test sees what earlier tests installed, so each test keeps to install folders
 * the others do not check, and the error cases must leave no folder behind.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Updater;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A resource server with three versions of each LCS part, and Updater's settings pointing at it and at a temporary folder.
    /// </summary>
    public sealed class UpdaterFixture : IDisposable
    {
        /// <summary>
        /// Saved so that Dispose can move the process back out of the temporary root.
        /// </summary>
        private readonly string _currentDirectory = Environment.CurrentDirectory;

        public UpdaterFixture()
        {
            Server = new FileServer();
            Root = Directory.CreateTempSubdirectory("lcs-updater-").FullName;
            // The Updater assembly's own file is copied into every zip and into the pre-installed
            // Agent folder under each part's exe name.
            string exe = typeof(Updater.Updater).Assembly.Location;
            foreach (var (folder, softName) in new[] { ("Agent", SoftType.Agent), ("ControlService", SoftType.ControlService), ("LCSLauncher", SoftType.LCSLauncher) })
            {
                string dir = Directory.CreateDirectory(Path.Combine(Server.Root, folder)).FullName;
                // A file that is not a zip, which the listing test expects to be left out.
                File.WriteAllText(Path.Combine(dir, "notes.txt"), "not a version");
                foreach (var version in new[] { "1.0.0.0", "2.0.0.0", "10.0.0.0" })
                {
                    using var zip = ZipFile.Open(Path.Combine(dir, version + ".zip"), ZipArchiveMode.Create);
                    zip.CreateEntryFromFile(exe, softName + ".exe");
                    // Both usings end with the loop body, the writer first, so the entry is
                    // written before the archive closes.
                    using var writer = new StreamWriter(zip.CreateEntry("appsettings.json").Open());
                    writer.Write("{\"ServerAgentAddress\": \"127.0.0.1\", \"Port\": 5000}");
                }
            }

            // These variables and the current folder send the Updater's settings lookup, desktop
            // shortcut and startup shortcut into Root, as the tests expect.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", Directory.CreateDirectory(Path.Combine(Root, "desktop")).FullName);
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Root, "startup")).FullName;
            string settingsDir = Directory.CreateDirectory(Path.Combine(Root, "data", "Talmetia", "Location Control System", "Updater")).FullName;
            File.WriteAllText(Path.Combine(settingsDir, "settings.json"), JsonConvert.SerializeObject(new Updater.Settings.Settings
            {
                PathToDownload = Path.Combine(Root, "downloads"),
                PathToInstallCS = Path.Combine(Root, "install", "ControlService"),
                PathToInstallAgent = Path.Combine(Root, "install", "Agent"),
                PathToInstallLauncher = Path.Combine(Root, "install", "Launcher"),
                CSRecourcePath = Server.Url + "ControlService/",
                AgentRecourcePath = Server.Url + "Agent/",
                LauncherRecourcePath = Server.Url + "LCSLauncher/"
            }));

            string installed = Directory.CreateDirectory(Path.Combine(Root, "install", "Agent", "1.0.0.0")).FullName;
            File.Copy(exe, Path.Combine(installed, "Agent.exe"));
        }

        public FileServer Server { get; }

        public string Root { get; }

        public void Dispose()
        {
            // Restored before Root is deleted, so the process is not left in a removed folder.
            Environment.CurrentDirectory = _currentDirectory;
            Server.Dispose();
            Directory.Delete(Root, true);
        }
    }

    /// <summary>
    /// Ties UpdaterTests to one UpdaterFixture created for the whole collection, whose tests run
    /// one at a time.
    /// </summary>
    [CollectionDefinition("Updater")]
    public class UpdaterCollection : ICollectionFixture<UpdaterFixture>
    {
    }

    [Collection("Updater")]
    public class UpdaterTests
    {
        private readonly UpdaterFixture _fixture;

        public UpdaterTests(UpdaterFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void ListsTheVersionsOnTheServerMarkedInstalledOrNot()
        {
            var updater = new Updater.Updater();

            var agents = updater.GetAgentsVersions();

            // Only the .zip files are listed, in ordinal order, with notes.txt left out.
            Assert.Equal(new[] { "1.0.0.0.zip", "10.0.0.0.zip", "2.0.0.0.zip" }, agents.Select(v => v.Version));
            Assert.All(agents, v => Assert.Equal(SoftType.Agent, v.SoftName));
            Assert.Equal(new[] { true, false, false }, agents.Select(v => v.IsInstalled));
            Assert.Equal(new[] { "1.0.0.0.zip", "10.0.0.0.zip", "2.0.0.0.zip" }, updater.GetCSVersions().Select(v => v.Version));
            Assert.Equal(new[] { "1.0.0.0.zip", "10.0.0.0.zip", "2.0.0.0.zip" }, updater.GetLauncherVersions().Select(v => v.Version));

            // A folder absent from the server yields an empty list rather than an error.
            updater.AgentRecourcePath = _fixture.Server.Url + "Missing/";
            Assert.Empty(updater.GetAgentsVersions());
        }

        [Fact]
        public void InstallsTheControlServiceWithTheServerAddress()
        {
            // The address set here replaces ServerAgentAddress in the unpacked appsettings.json,
            // while Port keeps its packaged 5000, in a folder named after the version without
            // .zip.
            var updater = new Updater.Updater { ServerAgentAddress = "lcs-server.local" };

            var result = updater.DownloadVersion(new DownloadInfo { SoftName = SoftType.ControlService, Version = "2.0.0.0.zip" });

            Assert.Equal(DownloadResult.Done, result);
            string folder = Path.Combine(updater.PathToInstallCS, "2.0.0.0");
            Assert.True(File.Exists(Path.Combine(folder, "ControlService.exe")));
            var appSettings = JObject.Parse(File.ReadAllText(Path.Combine(folder, "appsettings.json")));
            Assert.Equal("lcs-server.local", (string)appSettings["ServerAgentAddress"]);
            Assert.Equal(5000, (int)appSettings["Port"]);

            // A second version gets the same address, so the rewrite is not tied to one version.
            Assert.Equal(DownloadResult.Done, updater.DownloadVersion(new DownloadInfo { SoftName = SoftType.ControlService, Version = "10.0.0.0.zip" }));
            appSettings = JObject.Parse(File.ReadAllText(Path.Combine(updater.PathToInstallCS, "10.0.0.0", "appsettings.json")));
            Assert.Equal("lcs-server.local", (string)appSettings["ServerAgentAddress"]);
        }

        [Fact]
        public void InstallsTheLauncherWithStartupAndDesktopShortcuts()
        {
            // With the Control Service chosen and the Agent not, the shortcut arguments are
            // -controlservice with a leading space.
            var updater = new Updater.Updater { IsCreateLauncherStartupShortcut = true, InstallCS = true, InstallAgent = false };

            var result = updater.DownloadVersion(new DownloadInfo { SoftName = SoftType.LCSLauncher, Version = "1.0.0.0.zip" });

            Assert.Equal(DownloadResult.Done, result);
            string folder = Path.Combine(updater.PathToInstallLauncher, "1.0.0.0");
            // Each shortcut file holds the target, the working folder and the arguments, one per
            // line, as the shortcut's Save writes them off Windows.
            var expected = new[] { Path.Combine(folder, "Launcher.exe"), folder, " -controlservice" };
            // The startup shortcut lands in the current folder, which the fixture set to
            // Root/startup.
            Assert.Equal(expected, File.ReadAllLines(Path.Combine(Environment.CurrentDirectory, "Launcher.lnk")));
            Assert.Equal(expected, File.ReadAllLines(Path.Combine(_fixture.Root, "desktop", "Launcher.lnk")));
        }

        [Fact]
        public void AVersionThatCannotBeDownloadedOrUnpackedIsAnError()
        {
            var updater = new Updater.Updater();

            // A version absent from the server is an Error and leaves no install folder, which
            // keeps the installed-Agent checks of the other tests intact.
            var result = updater.DownloadVersion(new DownloadInfo { SoftName = SoftType.Agent, Version = "3.0.0.0.zip" });

            Assert.Equal(DownloadResult.Error, result);
            Assert.False(Directory.Exists(Path.Combine(updater.PathToInstallAgent, "3.0.0.0")));

            string corrupt = Directory.CreateDirectory(Path.Combine(_fixture.Server.Root, "Corrupt")).FullName;
            // Served without trouble but not a zip, so unpacking it is expected to fail.
            File.WriteAllText(Path.Combine(corrupt, "4.0.0.0.zip"), "not a zip");
            updater.AgentRecourcePath = _fixture.Server.Url + "Corrupt/";
            Assert.Equal(DownloadResult.Error, updater.DownloadVersion(new DownloadInfo { SoftName = SoftType.Agent, Version = "4.0.0.0.zip" }));

            // Pointing the download folder at a path that does not exist still gives Error.
            updater.PathToDownload = Path.Combine(_fixture.Root, "removed");
            Assert.Equal(DownloadResult.Error, updater.DownloadVersion(new DownloadInfo { SoftName = SoftType.Agent, Version = "4.0.0.0.zip" }));
        }

        [Fact]
        public void FindsTheInstalledVersions()
        {
            var updater = new Updater.Updater();

            // Installed versions come back as full folder paths, while the newest one is given as
            // the bare folder name.
            Assert.Equal(new[] { Path.Combine(updater.PathToInstallAgent, "1.0.0.0") }, updater.GetInstalledVersions(updater.PathToInstallAgent));
            Assert.Equal("1.0.0.0", updater.GetNewestInstalledVersion(SoftType.Agent, updater.PathToInstallAgent));

            // A version folder with no exe inside is not counted, and the newest-version lookup
            // then returns a fixed message instead of a version.
            string empty = Directory.CreateDirectory(Path.Combine(_fixture.Root, "empty", "1.0.0.0")).FullName;
            Assert.Empty(updater.GetInstalledVersions(Path.GetDirectoryName(empty)));
            Assert.Equal("Installed versions not found", updater.GetNewestInstalledVersion(SoftType.Agent, Path.GetDirectoryName(empty)));
        }
    }
}
