/*
 * System confirmation step. Back leads to the settings page and Next leads to the tools
 * confirmation page, both through the main window's page cache.
 */
using System.Windows;
using System.Windows.Controls;

namespace InstallerUI.XamlResources.Pages.SimpleInstallation
{
    /// <summary>
    /// Interaction logic for SysConfirmation.xaml
    /// </summary>
    public partial class SysConfirmation : Page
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
