/*
 * A WPF page that collects deployment settings and runs the deploy through the Installer and
 * Updater taken from the main window. The user steps through the tabs with Next and Back. On the
 * last tab, Deploy copies the form fields into those objects. It then runs Installer.DeploySystem
 * and the checked Agent, CS and Launcher downloads on a worker thread. Installer's
 * DeployStatusChanged event drives Update, which rebinds the step lists and scrolls to the running
 * step, and ChangeTab, which switches to that step's tab. After each download the version combo
 * boxes are refilled from Updater, keeping their selected positions.
 */
using TalmetiaInstaller;
using InstallerUI.XamlResources.Windows;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Updater;
using ILogger = Serilog.ILogger;

namespace InstallerUI
{
    /// <summary>
    /// Логика взаимодействия для AdvancedInstallation.xaml
    /// </summary>
    public partial class AdvancedInstallation : Page
    {
        public static int PageNum = 21;
        /// <summary>
        /// Tab positions in TabInstallerControl. They must match the tab order in the markup,
        /// because Back and ChangeTab compare and set SelectedIndex with them.
        /// </summary>
        private const int _sysTabNumber = 0;
        private const int _softTabNumber = 1;
        private const int _lcsTabNumber = 2;
        private const int _optionsTabNumber = 3;
        private MainWindow _main;

        public TalmetiaInstaller.Installer Installer { get; set; }

        public Updater.Updater Updater { get; set; } 

        public DownloadInfo Selected = new DownloadInfo();
        public List<DownloadInfo> AvaliableDownloads = new();
        public bool DeployEnabled = true;
        /// <summary>
        /// The logger is bound to the Installer type, so entries written here carry that type as
        /// their source context.
        /// </summary>
        private readonly ILogger log = Log.ForContext(typeof(TalmetiaInstaller.Installer));
        /// <summary>
        /// Installer and Updater are shared with the main window, so values set here are the ones
        /// the rest of the program sees.
        /// </summary>
        public AdvancedInstallation(MainWindow mainWindow)
        {
            _main = mainWindow;
            Log.Information("Start");
            InitializeComponent();
            Log.Information("Init");

            Installer = _main.Installer;
            Updater = _main.Updater;

            // Both handlers run on each status change. Each sends its UI work through the
            // dispatcher, because Deploy raises these events from a pool thread.
            Installer.DeployStatusChanged += Update;
            Installer.DeployStatusChanged += ChangeTab;

            // Index 0 selects the first entry of each list. After the descending sort in
            // ReloadDownloads, that is the highest version.
            ReloadDownloads(0, 0, 0);

            Update(this, EventArgs.Empty);

            // The fields start from the current Installer and Updater values, so opening the page
            // and deploying without edits keeps them.
            AgPort.Text = Installer.AgentPort.ToString();
            CSPort.Text = Installer.CSPort.ToString();
            CSWSPort.Text = Installer.CSWebSocketPort.ToString();

            DownPath.Text = Installer.DownloadPath;

            Address.Text = Installer.Address;

            Protocol.Text = Installer.ConnectionProtocol;

            Recource.Text = Installer.RecourcePath;

            CSInstallPath.Text = Updater.PathToInstallCS;
            AgentInstallPath.Text = Updater.PathToInstallAgent;
            LauncherInstallPath.Text = Updater.PathToInstallLauncher;
            // These three boxes mirror Updater.IsCreateLauncherStartupShortcut, InstallCS and
            // InstallAgent. InstallSelected writes them back before each download.
            CreateStartupShortcutLauncher.IsChecked = Updater.IsCreateLauncherStartupShortcut;
            CreateStartupShortcutCS.IsChecked = Updater.InstallCS;
            CreateAgentStartupShortcut.IsChecked = Updater.InstallAgent;

            SetupComboBox.DataContext = this;
            // Items are KeyValuePair<ISoftwarePreset, string> pairs, which
            // ComboBox_SelectionChanged casts SelectedItem back to.
            SetupComboBox.ItemsSource = Installer.GetPresetList();
            SetupComboBox.SelectedIndex = 0;
            InstallAgentChBox.IsChecked = true;
            InstallCSChBox.IsChecked = true;
            InstallLauncherChBox.IsChecked = true;
            AgentVersions.SelectedIndex = 0;
            CSVersions.SelectedIndex = 0;
            LauncherVersions.SelectedIndex = 0;
        }

        /// <summary>
        /// Runs through Dispatcher.Invoke, so it can read the text boxes from any thread. A port
        /// whose text fails int.TryParse, such as an empty field, leaves the previous Installer
        /// value unchanged. Paths, address and protocol are copied as they are, even when empty.
        /// </summary>
        private void SetOptions()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (int.TryParse(AgPort.Text, out int agentPort)) Installer.AgentPort = agentPort;
                if (int.TryParse(CSPort.Text, out int csPort)) Installer.CSPort = csPort;
                if (int.TryParse(CSWSPort.Text, out int csWebSocketPort)) Installer.CSWebSocketPort = csWebSocketPort;
                Installer.DownloadPath = DownPath.Text;
                Installer.Address = Address.Text;
                Installer.ConnectionProtocol = Protocol.Text;
                Installer.RecourcePath = Recource.Text;
                Updater.PathToInstallCS = CSInstallPath.Text;
                Updater.PathToInstallAgent = AgentInstallPath.Text;
                Updater.PathToInstallLauncher = LauncherInstallPath.Text;
            });
        }

        // По выбору таба, когда кнопка далее не отображается, пользователь жмет Deploy
        private async void Deploy(object sender, RoutedEventArgs e)
        {
            // Options are stored on the UI thread before the worker starts, so DeploySystem sees
            // the edited values.
            SetOptions();

            // The click handler returns without waiting; the deploy continues on a pool thread.
            Task.Run(() => {
                StartDeploy();
                });
        }

        private async void Next(object sender, RoutedEventArgs e)
        {
            // There is no upper bound check here. SelectedIndexChanged hides Next on the last tab,
            // so it cannot be pressed there.
            TabInstallerControl.SelectedIndex = TabInstallerControl.SelectedIndex + 1;
        }

        private async void Back(object sender, RoutedEventArgs e)
        {
            // On the first tab, Back leaves for WelcomePage instead of moving to index -1.
            if (TabInstallerControl.SelectedIndex == _sysTabNumber)
            {
                _main.GoToPage(typeof(WelcomePage));
            }
            else
            {
                TabInstallerControl.SelectedIndex = TabInstallerControl.SelectedIndex - 1;
            }
        }

        private void SelectedIndexChanged(object sender, SelectionChangedEventArgs e)
        {
            // The last tab is found from Items.Count, so Deploy follows whatever tab comes last.
            // For example, with five tabs only index 4 shows Deploy and hides Next.
            if (TabInstallerControl.SelectedIndex == TabInstallerControl.Items.Count - 1)
            {
                NextButton.Visibility = Visibility.Hidden;
                DeployButton.Visibility = Visibility.Visible;
            }
            else
            {
                NextButton.Visibility = Visibility.Visible;
                DeployButton.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// BeginInvoke queues the change without waiting, so the worker thread can call this. False
        /// locks the form for the whole deploy, and true unlocks it.
        /// </summary>
        private void StartButtonEnable(bool value)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    NextButton.IsEnabled = value;
                    SystemChangesList.IsEnabled = value;
                    SoftwareList.IsEnabled = value;
                    SoftSelectAll.IsEnabled = value;
                    SysSelectAll.IsEnabled = value;
                    DeployButton.IsEnabled = value;
                    AgentVersions.IsReadOnly = value;
                    CSVersions.IsReadOnly = value;
                    LauncherVersions.IsReadOnly = value;
                    InstallAgentChBox.IsEnabled = value;
                    InstallCSChBox.IsEnabled = value;
                    InstallLauncherChBox.IsEnabled = value;
                    CreateAgentStartupShortcut.IsEnabled = value;
                    CreateStartupShortcutCS.IsEnabled = value;
                    CreateStartupShortcutLauncher.IsEnabled = value;
                    AgPort.IsEnabled = value;
                    CSPort.IsEnabled = value;
                    CSWSPort.IsEnabled = value;
                    DownPath.IsEnabled = value;
                    Address.IsEnabled = value;
                    Protocol.IsEnabled = value;
                    Recource.IsEnabled = value;
                    CSInstallPath.IsEnabled = value;
                    AgentInstallPath.IsEnabled = value;
                    LauncherInstallPath.IsEnabled = value;
                    AgentVersions.IsEnabled = value;
                    CSVersions.IsEnabled = value;
                    LauncherVersions.IsEnabled = value;
                    ReinstallAgent.IsEnabled = value;
                    ReinstallCS.IsEnabled = value;
                    ReinstallLauncher.IsEnabled = value;
                }));
        }

        /// <summary>
        /// The steps are: lock the form, run the system deploy, download the chosen software, jump
        /// to the result tab, then offer a restart. Any exception skips the remaining steps and is
        /// logged and shown. The form is unlocked in both cases, because StartButtonEnable(true)
        /// follows the try/catch.
        /// </summary>
        private async void StartDeploy()
        {
            StartButtonEnable(false);
            try
            {
                await Installer.DeploySystem();
                // DownloadLCS blocks this worker on Dispatcher.Invoke until every chosen download
                // has finished. A failed download throws into the catch below.
                DownloadLCS();
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Index 4 is a literal, one past _optionsTabNumber.
                    TabInstallerControl.SelectedIndex = 4;
                }));
                ShowRestartMessage();
            }
            catch (Exception exception)
            {
                log.Error(exception, "Deployment failed");
                System.Windows.MessageBox.Show(exception.Message, "Deployment result", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            StartButtonEnable(true);
        }

        private void ShowRestartMessage()
        {
            // Called from StartDeploy, so the box is shown from the worker thread.
            MessageBoxResult result = System.Windows.MessageBox.Show(
                 "The deployment is complete. Do you want to restart your computer?",
                 "System Reboot",
                 MessageBoxButton.YesNo,
                 MessageBoxImage.Question);

            // Yes runs "shutdown.exe -r -t 0", which restarts at once with a zero-second delay.
            if (result == MessageBoxResult.Yes)
            {
                // Логика для перезагрузки компьютера
                System.Diagnostics.Process.Start("shutdown.exe", "-r -t 0");
            }
        }

        public void SelectSoftwareButton(object sender, EventArgs e)
        {
            // Works as a toggle. If every item is ticked, all are cleared; otherwise all are
            // ticked. For example, 2 of 3 ticked becomes 3 of 3, and 3 of 3 becomes none. An empty
            // list satisfies All, so Set(false) runs on nothing.
            if (Installer.SoftwareList.All(s => s.ToDo)) Set(Installer.SoftwareList, false);
            else Set(Installer.SoftwareList, true);
        }

        public void SelectSysChgButton(object sender, EventArgs e)
        {
            if (Installer.SystemChangesList.All(s => s.ToDo)) Set(Installer.SystemChangesList, false);
            else Set(Installer.SystemChangesList, true);
        }

        private void Set(List<TalmetiaInstaller.Interfaces.ISoftware> list, bool value)
        {
            foreach (var o in list)
            {
                o.ToDo = value;
            }
            Update(this, EventArgs.Empty);
        }
        private void Set(List<TalmetiaInstaller.Interfaces.ISystemCheck> list, bool value)
        {
            foreach (var o in list)
            {
                o.ToDo = value;
            }
            Update(this, EventArgs.Empty);
        }

        /// <summary>
        /// Copies both Installer lists into new ObservableCollections each time. Assigning a new
        /// ItemsSource then redraws the lists even if only item fields changed.
        /// </summary>
        private void Update(object sender, object obj)
        {
            try
            {
                var softwareList = new System.Collections.ObjectModel.ObservableCollection<TalmetiaInstaller.Interfaces.ISoftware>();
                var systemChangesList = new System.Collections.ObjectModel.ObservableCollection<TalmetiaInstaller.Interfaces.ISystemCheck>();

                foreach (var o in Installer.SoftwareList) softwareList.Add(o);
                foreach (var o in Installer.SystemChangesList) systemChangesList.Add(o);

                // Finds the first step whose status is Started. When none is, FirstOrDefault gives
                // null and IndexOf returns -1, so nothing is scrolled.
                var softSearch = Installer.SoftwareList.FirstOrDefault(s => s.Status == global::Installer.ExecutionResult.Started);
                var sysSearch = Installer.SystemChangesList.FirstOrDefault(s => s.Status == global::Installer.ExecutionResult.Started);

                // The index is taken from the old items before rebinding. It stays valid for the
                // new items, because both are copied from the same Installer lists in the same
                // order.
                var softIndex = Application.Current.Dispatcher.Invoke(() => SoftwareList.Items.IndexOf(softSearch));
                var sysIndex = Application.Current.Dispatcher.Invoke(() => SystemChangesList.Items.IndexOf(sysSearch));

                // Any exception in this block is caught and ignored below, so a failed refresh
                // leaves the previous binding in place.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    SystemChangesList.ItemsSource = systemChangesList;
                    SoftwareList.ItemsSource = softwareList;

                    if (sysIndex != -1)
                    {
                        this.SystemChangesList.ScrollIntoView(SystemChangesList.Items[sysIndex]);
                    }
                    if (softIndex != -1)
                    {
                        this.SoftwareList.ScrollIntoView(SoftwareList.Items[softIndex]);
                    }
                });

            }
            catch { }
        }

        /// <summary>
        /// Реагируем на события установщика
        /// </summary>
        private void ChangeTab(object sender, object obj)
        {
            // The event payload's type picks the tab. A system check goes to the system tab,
            // software goes to the software tab, and anything else leaves the tab as it is. A
            // payload implementing both interfaces goes to the system tab, because that test comes
            // first.
            if (typeof(TalmetiaInstaller.Interfaces.ISystemCheck).IsAssignableFrom(obj.GetType()))
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() => { TabInstallerControl.SelectedIndex = _sysTabNumber; }));
            }
            else if (typeof(TalmetiaInstaller.Interfaces.ISoftware).IsAssignableFrom(obj.GetType()))
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() => { TabInstallerControl.SelectedIndex = _softTabNumber; }));
            }
        }

        private void TextBox_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // Each typed chunk must parse as an int, or the keystroke is dropped. For example, "7"
            // passes, while "a" and a lone "-" are rejected.
            e.Handled = !IsNumber(e.Text);
        }

        private bool IsNumber(string text)
        {
            return int.TryParse(text, out _);
        }

        /// <summary>
        /// Runs inside Dispatcher.Invoke, because it reads the combo boxes and check boxes. A kind
        /// is installed only when its box is ticked, a version is selected, and that version is not
        /// already installed. Installed versions go through the Reinstall buttons instead. The
        /// order is Agent, then CS, then Launcher, and the first failure throws and skips the rest.
        /// </summary>
        private void DownloadLCS()
        {
            Application.Current.Dispatcher.Invoke(delegate
            {

                var ag = (AgentVersions.SelectedItem as DownloadInfo);
                var cs = (CSVersions.SelectedItem as DownloadInfo);
                var lcs = (LauncherVersions.SelectedItem as DownloadInfo);

                if ((bool)InstallAgentChBox.IsChecked && ag != null && !ag.IsInstalled) InstallSelected(SoftType.Agent);
                if ((bool)InstallCSChBox.IsChecked && cs != null && !cs.IsInstalled) InstallSelected(SoftType.ControlService);
                if ((bool)InstallLauncherChBox.IsChecked && lcs != null && !lcs.IsInstalled) InstallSelected(SoftType.LCSLauncher);
            });
        }

        /// <summary>
        /// Always runs on the UI thread, either from DownloadLCS's Invoke or from a Reinstall
        /// click. The download is synchronous, and its result string decides success.
        /// </summary>
        private void InstallSelected(string type)
        {
            Updater.IsCreateLauncherStartupShortcut = (bool)CreateStartupShortcutLauncher.IsChecked;
            Updater.InstallAgent = (bool)CreateAgentStartupShortcut.IsChecked;
            Updater.InstallCS = (bool)CreateStartupShortcutCS.IsChecked;
            string result = DownloadResult.Unknown;
            if (type == SoftType.Agent) result = Updater.DownloadVersion(AgentVersions.SelectedItem as DownloadInfo);
            if (type == SoftType.ControlService) result = Updater.DownloadVersion(CSVersions.SelectedItem as DownloadInfo);
            if (type == SoftType.LCSLauncher) result = Updater.DownloadVersion(LauncherVersions.SelectedItem as DownloadInfo);

            // Selections are captured before ReloadDownloads replaces ItemsSource, which would
            // reset them.
            int agIndex = AgentVersions.SelectedIndex;
            int csIndex = CSVersions.SelectedIndex;
            int lcsIndex = LauncherVersions.SelectedIndex;

            // The lists are reloaded before the result is checked, so IsInstalled is refreshed
            // even when the download fails. A result other than Done then throws, for example
            // "<type> installation <result>".
            ReloadDownloads(agIndex, csIndex, lcsIndex);
            if (result != DownloadResult.Done) throw new InvalidOperationException(type + " installation " + result);
        }

        private void ReloadDownloads(int agindex, int csindex, int lcsindex)
        {
            Application.Current.Dispatcher.Invoke(delegate
            {
                // Sorts by a Version parsed from the file name without its extension. For example,
                // "1.10.0.zip" becomes 1.10.0 and ranks above "1.9.0.zip", which a plain string
                // sort would place first. A name that is not a dotted number makes new Version
                // throw.
                AgentVersions.ItemsSource = Updater.GetAgentsVersions().OrderByDescending(v => new Version(Path.GetFileNameWithoutExtension(v.Version)));
                CSVersions.ItemsSource = Updater.GetCSVersions().OrderByDescending(v => new Version(Path.GetFileNameWithoutExtension(v.Version)));
                LauncherVersions.ItemsSource = Updater.GetLauncherVersions().OrderByDescending(v => new Version(Path.GetFileNameWithoutExtension(v.Version)));
                // The selection is restored by position, not by item. If a reload changes the list
                // length, the same index can point at a different version.
                AgentVersions.SelectedIndex = agindex;
                CSVersions.SelectedIndex = csindex;
                LauncherVersions.SelectedIndex = lcsindex;
            });
        }

        private ObservableCollection<DownloadInfo> SetNewestVersionsToDownload(ObservableCollection<DownloadInfo> avaliableVersions)
        {
            var newestAgent = avaliableVersions.Where(o => o.SoftName == SoftType.Agent).OrderByDescending(o => new Version(o.Version)).FirstOrDefault();
            var newestCS = avaliableVersions.Where(o => o.SoftName == SoftType.ControlService).OrderByDescending(o => new Version(o.Version)).FirstOrDefault();
            var newestLauncher = avaliableVersions.Where(o => o.SoftName == SoftType.LCSLauncher).OrderByDescending(o => new Version(o.Version)).FirstOrDefault();

            newestAgent.ToDo = true;
            newestCS.ToDo = true;
            newestLauncher.ToDo = true;
            return avaliableVersions;
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // A null IsChecked, the indeterminate state, leaves Installer.UpdateSoftEnabled
            // unchanged.
            if(EnableUpdates.IsChecked != null)
                Installer.UpdateSoftEnabled = EnableUpdates.IsChecked == true;
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedSetup = (KeyValuePair<TalmetiaInstaller.Interfaces.ISoftwarePreset, string>)SetupComboBox.SelectedItem;
            Installer.SetSetup(selectedSetup.Key);
            Update(this, EventArgs.Empty);
        }

        private void AgentVersions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DownloadInfo selected = AgentVersions.SelectedItem as DownloadInfo;
            // SelectedItem is null while ItemsSource is being replaced, and the buttons are then
            // left as they were.
            if (selected == null) return;
            Application.Current.Dispatcher.Invoke(() =>
            {
                // An installed version can only be reinstalled, so its install box is disabled. A
                // version not yet installed enables the box and disables Reinstall.
                if (selected.IsInstalled)
                {
                    ReinstallAgent.IsEnabled = true;
                    InstallAgentChBox.IsEnabled = false;
                }
                else
                {
                    ReinstallAgent.IsEnabled = false;
                    InstallAgentChBox.IsEnabled = true;
                }
            });
        }

        private void CSVersions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same rule as the Agent handler, applied to the CS controls.
            DownloadInfo selected = CSVersions.SelectedItem as DownloadInfo;
            if (selected == null) return;
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (selected.IsInstalled)
                {
                    ReinstallCS.IsEnabled = true;
                    InstallCSChBox.IsEnabled = false;
                }
                else
                {
                    ReinstallCS.IsEnabled = false;
                    InstallCSChBox.IsEnabled = true;
                }
            });
        }

        private void LauncherVersions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same rule as the Agent handler, applied to the Launcher controls.
            DownloadInfo selected = LauncherVersions.SelectedItem as DownloadInfo;
            if (selected == null) return;
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (selected.IsInstalled)
                {
                    ReinstallLauncher.IsEnabled = true;
                    InstallLauncherChBox.IsEnabled = false;
                }
                else
                {
                    ReinstallLauncher.IsEnabled = false;
                    InstallLauncherChBox.IsEnabled = true;
                }
            });
        }

        private void ReinstallAgent_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Runs synchronously on the UI thread and does not check IsInstalled, so the
                // selected version is downloaded again. A result other than Done reaches the catch
                // below.
                InstallSelected(SoftType.Agent);
                System.Windows.MessageBox.Show("Reinstall Agent complete", "Reinstall result", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message, "Reinstall result", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ReinstallCS_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                InstallSelected(SoftType.ControlService);
                System.Windows.MessageBox.Show("Reinstall Control Service complete", "Reinstall result", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message, "Reinstall result", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ReinstallLauncher_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                InstallSelected(SoftType.LCSLauncher);
                System.Windows.MessageBox.Show("Reinstall LCS Launcher complete", "Reinstall result", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message, "Reinstall result", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
