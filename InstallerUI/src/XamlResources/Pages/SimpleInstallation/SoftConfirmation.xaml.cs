/*
 * Software confirmation step. Back returns to the settings page and Next goes on to the tools
 * confirmation page, both by showing the main window's cached pages.
 */
using System.Windows;
using System.Windows.Controls;
using Updater;

namespace InstallerUI.XamlResources.Pages.SimpleInstallation
{
    /// <summary>
    /// Interaction logic for SoftConfirmation.xaml
    /// </summary>
    public partial class SoftConfirmation : Page
    {
        private void BackBtn_Click(object sender, RoutedEventArgs e)
        {
            _main.GoToPage(typeof(LCSSettings));
        }

        private void NextBtn_Click(object sender, RoutedEventArgs e)
        {
            _main.GoToPage(typeof(ToolsConfirmation));
        }
    }
}
