/*
 * Start page offering three routes, simple installation, advanced installation and settings. Each
 * handler asks the main window to navigate by page type.
 */
using InstallerUI.XamlResources.Pages.SimpleInstallation;
using System.Windows;
using System.Windows.Controls;

namespace InstallerUI.XamlResources.Windows
{
    /// <summary>
    /// Interaction logic for WelcomePage.xaml
    /// </summary>
    public partial class WelcomePage : Page
    {
        private MainWindow _main;
        public static int PageNum = 0;

        public WelcomePage(MainWindow main)
        {
            this._main = main;
            InitializeComponent();
        }

        private void GoToSimple(object sender, RoutedEventArgs e)
        {
            // The simple route begins with role and version selection.
            _main.GoToPage(typeof(Pages.SimpleInstallation.LCSSettings));
        }

        private void GoToAdvanced(object sender, RoutedEventArgs e)
        {
            _main.GoToPage(typeof(AdvancedInstallation));
        }

        private void GoToSettings_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            // SettingsPage saves its edits when its Back button returns here.
            _main.GoToPage(typeof(Pages.SettingsPage));
        }
    }
}
