using TalmetiaInstaller.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace InstallerUI.XamlResources.Pages.SimpleInstallation
{
    /// <summary>
    /// Interaction logic for InstallationPage.xaml
    /// </summary>
    public partial class InstallationPage : Page
    {
        private MainWindow _main;
        public static int PageNum = 6;
        public InstallationPage(MainWindow main)
        {
            this._main = main;
            this.InitializeComponent();
            // The handler ignores both arguments, so it can be called directly with null.
            SetInstallList(null, EventArgs.Empty);
            this.Loaded += OnLoaded;
            _main.Installer.DeployStatusChanged += SetInstallList;
            _main.LCSInstallUpdated += SetInstallList;
            _main.OnDeployFinish += OnDeployFinish;
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            SetInstallList(null, null);
        }

        private void SetInstallList(object sender, object obj)
        {
            // A new list each time gives ItemsSource a new reference, which makes the ListView
            // reload its rows.
            List<ShowInstallationModel> installList = new List<ShowInstallationModel>();;
            var getSoft = _main.Installer.SoftwareList.Where(s => s.ToDo);
            var getSystemCheck = _main.Installer.SystemChangesList.Where(s => s.ToDo);
            
            foreach (var s in getSoft)
            {
                installList.Add(new ShowInstallationModel {Name = s.Name, Status = s.Status});
            }

            foreach (var s in getSystemCheck)
            {
                installList.Add(new ShowInstallationModel {Name = s.Name, Status = s.Status});
            }

            // The main window's shared model objects are added, so status changes made to them
            // appear on the next rebuild. With a null selected version the name ends in a space,
            // while version "1.2" gives "Agent 1.2".
            if(_main.AgentInstall)
            {
                _main.AgentInstallation.Name = $"Agent {_main.SelectedAgentVersion?.Version}";
                installList.Add(_main.AgentInstallation);
            }
            if (_main.CSInstall)
            {
                _main.CSInstallation.Name = "Control Service " + _main.SelectedCSVersion?.Version;
                installList.Add(_main.CSInstallation);
            }
            if (_main.LauncherInstall)
            {
                _main.LauncherInstallation.Name = "Launcher " + _main.SelectedLauncherVersion?.Version;
                installList.Add(_main.LauncherInstallation);
            }
            // Events may come from the deploy's background task, so the list is assigned on the UI
            // thread.
            App.Current.Dispatcher.Invoke(() =>
            {
                listView.ItemsSource = installList;
                // Keeps the selected row visible after the items are replaced.
                if (listView.SelectedIndex != -1)
                    listView.ScrollIntoView(listView.Items[listView.SelectedIndex]);
            }); 
        }

        private void ButtonDeploy_Click(object sender, RoutedEventArgs e)
        {
            // The buttons are disabled before the task starts, so a second click cannot start
            // another deploy. Only OnDeployFinish turns them back on.
            DeployBtn.IsEnabled = false;
            BackBtn.IsEnabled = false;
            Task.Run(() =>
                _main.StartDeploy()
            );
        }

        private void OnDeployFinish(object sender, EventArgs e)
        {
            App.Current.Dispatcher.Invoke(() =>
            {
                DeployBtn.IsEnabled = true;
                BackBtn.IsEnabled = true;
            });
        }

        private void ButtonBack_Click(object sender, RoutedEventArgs e)
        {
            _main.GoToPage(typeof(ToolsConfirmation));
        }
    }

    /// <summary>
    /// One row of the list: display name and status text.
    /// </summary>
    public class ShowInstallationModel
    {
        public string Name { get; set; }
        public string Status { get; set; }
    }

}
