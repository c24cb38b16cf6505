using TalmetiaInstaller.Interfaces;
using InstallerUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace InstallerUI.XamlResources.Pages.SimpleInstallation
{
    /// <summary>
    /// Interaction logic for SysConfirmation.xaml
    /// </summary>
    public partial class SysConfirmation : Page
    {
        private MainWindow _main;
        public static int PageNum = 4;

        public SysConfirmation(MainWindow main)
        {
            _main = main;
            InitializeComponent();
            SystemChangesList.ItemsSource = _main.Installer.SystemChangesList;
        }

        private void ButtonBack_Click(object sender, RoutedEventArgs e) => _main.GoToPage(typeof(SoftConfirmation));

        private void ButtonNext_Click(object sender, RoutedEventArgs e) => _main.GoToPage(typeof(ToolsConfirmation));

        public void SelectSysChgButton(object sender, EventArgs e)
        {
            // All marked means all get cleared, any unmarked entry means all get marked, and an
            // empty list counts as all marked.
            if (_main.Installer.SystemChangesList.All(s => s.ToDo))
                Set(_main.Installer.SystemChangesList, false);
            else
                Set(_main.Installer.SystemChangesList, true);
        }
        private void Set(List<ISystemCheck> list, bool value)
        {
            foreach (var item in list)
                item.ToDo = value;
            this.Update(this, EventArgs.Empty);
        }

        private void Update(object sender, object obj)
        {
            try
            {
                var systemChangesList = new ObservableCollection<ISystemCheck>();
                foreach (var s in _main.Installer.SystemChangesList)
                {
                    systemChangesList.Add(s);
                }
                var working = _main.Installer.SystemChangesList.FirstOrDefault(s => s.Status == Installer.ExecutionResult.Started);
                // The index is taken from the items bound before the swap and reused on the new
                // copy, which holds the same entries in the same order.
                var sysIndex = SystemChangesList.Items.IndexOf(working);
                // Rebinding and scrolling go through the application dispatcher so they run on the
                // UI thread; any exception during the refresh is caught and ignored.
                Application.Current.Dispatcher.Invoke(delegate
                {
                    this.SystemChangesList.ItemsSource = systemChangesList;
                    if (sysIndex != -1)
                        SystemChangesList.ScrollIntoView(SystemChangesList.Items[sysIndex]);
                });
            }
            catch { }
        }
    }
}
