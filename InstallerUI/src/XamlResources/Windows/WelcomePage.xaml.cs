/*
 * First page of the wizard. Start opens the cached settings page through the main window, and
 * Close shuts that window and ends the installer.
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
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            _ = new InstallerUI.MainWindow();
        }

        private void StartButton_Click(object sender, RoutedEventArgs e)
        {
            _main.GoToPage(typeof(LCSSettings));
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            _main.Close();
        }
    }
}
