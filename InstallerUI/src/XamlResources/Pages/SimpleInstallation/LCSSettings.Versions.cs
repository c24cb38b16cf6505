/*
 * Chooses the machine role and the Control Service and Launcher versions. The constructor fills
 * both version lists newest first and selects the top entry. The role radio buttons set which
 * tools the main window will install. Next copies the selected versions to the main window,
 * deriving the Agent version from the Control Service choice. A server then gets the "Server PC"
 * preset and goes to server options, and any other machine goes to HMD selection.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Updater;

namespace InstallerUI.XamlResources.Pages.SimpleInstallation
{
    /// <summary>
    /// Interaction logic for LCSSettings.xaml
    /// </summary>
    public partial class LCSSettings : Page
    {
        private MainWindow _main;
        public static int PageNum = 1;

        public LCSSettings(MainWindow main)
        {
            this._main = main;
            this.InitializeComponent();
            LCSVersions.SelectedIndex = 0;
            LauncherVersions.SelectedIndex = 0;
            // Indexes set above apply before any items exist. This call sets them again after
            // filling, selecting the newest of each.
            ReloadDownloads(0,0);
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            var rb = sender as RadioButton;
            // Matches the button's Content text exactly. A null sender or any other label leaves
            // all flags unchanged.
            switch (rb == null ? null : rb.Content.ToString())
            {
                case "Server PC":
                    _main.AgentInstall = true;
                    _main.CSInstall = true;
                    _main.LauncherInstall = true;
                    _main.IsServerPC = true;
                    break;
                case "Game PC":
                    _main.AgentInstall = true;
                    _main.CSInstall = false;
                    _main.LauncherInstall = true;
                    _main.IsServerPC = false;
                    break;
            }
        }

        private void SetupVersions()
        {
            _main.SelectedCSVersion = LCSVersions.SelectedItem as DownloadInfo;
            _main.SelectedAgentVersion = _main.SelectedCSVersion == null ? null : new DownloadInfo
            {
                SoftName = "Agent",
                IsInstalled = _main.SelectedCSVersion.IsInstalled,
                ToDo = _main.SelectedCSVersion.ToDo,
                Version = _main.SelectedCSVersion.Version
            };
            _main.SelectedLauncherVersion = LauncherVersions.SelectedItem as DownloadInfo;
        }

        private void ButtonNext_Click(object sender, RoutedEventArgs e)
        {
            SetupVersions();
            // IsServerPC changes only through the radio buttons, so with none checked the main
            // window's existing value decides the route.
            if (_main.IsServerPC)
            {
                // Picks the first preset whose Value is "Server PC". If there is none,
                // FirstOrDefault yields a default pair and its default Key is passed.
                _main.Installer.SetSetup(_main.Installer.SoftwarePresets.FirstOrDefault(s => s.Value == "Server PC").Key);
                _main.GoToPage(typeof(ServerOptionsPage));
            }
            else
            {
                _main.GoToPage(typeof(SelectHMD));
            }
        }

        private void ButtonBack_Click(object sender, RoutedEventArgs e)
        {
            _main.GoToPage(typeof(XamlResources.Windows.WelcomePage));
        }

        private void ReloadDownloads(int csindex, int lcsindex)
        {
            App.Current.Dispatcher.Invoke(() =>
            {
                // Sorts by the file name without extension parsed as a Version, so "2.10.1.zip"
                // ranks above "2.9.0.zip" numerically, where text order would put it below.
                LCSVersions.ItemsSource = _main.Updater.GetCSVersions()
                    .OrderByDescending(v => new Version(System.IO.Path.GetFileNameWithoutExtension(v.Version)));
                LauncherVersions.ItemsSource = _main.Updater.GetLauncherVersions()
                    .OrderByDescending(v => new Version(System.IO.Path.GetFileNameWithoutExtension(v.Version)));
                LCSVersions.SelectedIndex = csindex;
                LauncherVersions.SelectedIndex = lcsindex;
            });
        }
    }
}
