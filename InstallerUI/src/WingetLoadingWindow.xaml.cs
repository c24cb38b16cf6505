/*
 * Shows progress while package managers are installed, then hands control back to the welcome
 * page. The constructor subscribes to the installer's progress event and starts the install on a
 * background task. Each progress event reads the installer's current setup step and shows it on
 * the bar and caption. When the install call returns, the page navigates to the welcome page and
 * fills the bar. The close handler shows the main window and an error box unless the install has
 * been flagged as ended.
 */
using TalmetiaInstaller;
using TalmetiaInstaller.Models;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace InstallerUI
{
    /// <summary>
    /// Interaction logic for WingetLoadingWindow.xaml
    /// </summary>
    public partial class WingetLoadingWindow : Page
    {
        private MainWindow _main { get; set; }
        private TalmetiaInstaller.Installer _installer { get; set; }
        private bool _installEnded;

        public WingetLoadingWindow(TalmetiaInstaller.Installer installer, MainWindow main)
        {
            InitializeComponent();

            _installer = installer;
            _main = main;
            // Subscribing before Install starts means progress raised during the install reaches
            // the bar.
            _installer.InstallProgressChanged += SetProgressBarValue;
            // Install is async void, so the constructor returns at its first await and does not
            // wait for the install.
            Install();
        }

        public async void Install()
        {
            // Task.Run keeps the blocking install off the UI thread, so the page can render and
            // the dispatcher can run progress updates meanwhile.
            await Task.Run(() =>
            {
                _installer.InstallPackageManagers();
                _main.GoToPage(typeof(XamlResources.Windows.WelcomePage));
                App.Current.Dispatcher.Invoke(() =>
                {
                    progressBar.Value = progressBar.Maximum;
                });
            });
        }

        async void SetProgressBarValue(object sender, EventArgs e)
        {
            // The event may be raised off the UI thread, and WPF controls may only be touched on
            // their own thread; Invoke runs the update there and blocks the raiser until it is
            // done.
            App.Current.Dispatcher.Invoke(() =>
            {
                var step = _installer.GetWingetSetupStep();
                // The step number is used directly as the bar value, on the same scale as
                // progressBar.Maximum, which the end of Install sets.
                progressBar.Value = step.InstallationStepNumber;
                progressCaption.Text = step.InstallationStep;
            });
        }

        void WindowIsClosed(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // When _installEnded is true, closing is silent.
            if (_installEnded)
            {
                return; 
            }
            _main.Show();
            MessageBox.Show("Winget install error. Please restart program", "Winget ERROR", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
