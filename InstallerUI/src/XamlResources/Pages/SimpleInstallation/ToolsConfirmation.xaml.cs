/*
 * Tools confirmation step. Back returns to the software confirmation page and Next opens the
 * installation page through the main window.
 */
using System.Windows;
using System.Windows.Controls;

namespace InstallerUI.XamlResources.Pages.SimpleInstallation
{
    /// <summary>
    /// Interaction logic for ToolsConfirmation.xaml
    /// </summary>
    public partial class ToolsConfirmation : Page
    {
        private void BackBtn_Click(object sender, RoutedEventArgs e)
        {
            _main.GoToPage(typeof(SoftConfirmation));
        }

        private void NextBtn_Click(object sender, RoutedEventArgs e)
        {
            _main.GoToPage(typeof(InstallationPage));
        }
    }
}
