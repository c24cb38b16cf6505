/*
 * Headset selection step. Back returns to the welcome page and Next moves on to the server options
 * page, both through the main window.
 */
using InstallerUI.XamlResources.Windows;
using System.Windows;
using System.Windows.Controls;

namespace InstallerUI.XamlResources.Pages.SimpleInstallation
{
    /// <summary>
    /// Interaction logic for SelectHMD.xaml
    /// </summary>
    public partial class SelectHMD : Page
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
