/*
 * Describes one downloadable package and defines the string constants that name components and
 * report download results. SoftType values also serve as exe and shortcut base names, so
 * "Launcher" means Launcher.exe.
 */
namespace Updater
{
    public class DownloadInfo
    {
        public string SoftName { get; set; }
        public string Version { get; set; }
        public bool ToDo { get; set; }
        public bool IsInstalled { get; set; }
    }

    public class DownloadResult
    {
        public static string Done = "Done";
        public static string Error = "Error";
        public static string Unknown = "Unknown";
    }
    public class SoftType
    {
        public static string Agent = "Agent";
        public static string ControlService = "ControlService";
        public static string LCSLauncher = "Launcher";
    }
}
