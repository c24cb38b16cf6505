/*
 * Settings step of the wizard. Back returns to the cached welcome page and Next moves to the
 * server options page, both through the main window's page cache.
 */
using System.Net.Http;
using InstallerUI.XamlResources.Windows;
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
        private void BackBtn_Click(object sender, RoutedEventArgs e)
        {
            _main.GoToPage(typeof(WelcomePage));
        }

        private void NextBtn_Click(object sender, RoutedEventArgs e)
        {
            _main.GoToPage(typeof(ServerOptionsPage));
        }
    }
}
