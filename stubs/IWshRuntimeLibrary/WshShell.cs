// Stand-in for the Windows Script Host's shell object (WScript.Shell), which runs on Windows only.
// Updater.csproj compiles it where the OS is not Windows: a shortcut is saved as a plain text file
// at the shortcut's path, with its target, working folder and arguments, one a line.
using System.IO;

namespace IWshRuntimeLibrary
{
    public class WshShell
    {
        public object CreateShortcut(string pathLink)
        {
            return new Shortcut(pathLink);
        }

        private class Shortcut : IWshShortcut
        {
            public Shortcut(string fullName)
            {
                FullName = fullName;
            }

            public string FullName { get; }
            public string Arguments { get; set; } = "";
            public string TargetPath { get; set; } = "";
            public string WorkingDirectory { get; set; } = "";

            public void Save()
            {
                File.WriteAllLines(FullName, new[] { TargetPath, WorkingDirectory, Arguments });
            }

            public void _VtblGap1_7()
            {
            }

            public void _VtblGap2_2()
            {
            }

            public void _VtblGap3_1()
            {
            }
        }
    }
}
