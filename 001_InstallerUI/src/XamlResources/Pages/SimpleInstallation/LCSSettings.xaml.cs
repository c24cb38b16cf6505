using System.Net.Http;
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
        public LCSSettings(MainWindow window)
        {
            InitializeComponent();
            mainWindow = window;
        }

        private void BackBtn_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.GoToPage(typeof(WelcomePage));
        }

        private void NextBtn_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.GoToPage(typeof(ServerOptionsPage));
        }
    }
}
