using System.Windows;
using System.Windows.Controls;

namespace InstallerUI.XamlResources.Pages.SimpleInstallation
{
    /// <summary>
    /// Interaction logic for ToolsConfirmation.xaml
    /// </summary>
    public partial class ToolsConfirmation : Page
    {
        private MainWindow mainWindow => _main;

        private void BackBtn_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.GoToPage(typeof(SoftConfirmation));
        }

        private void NextBtn_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.GoToPage(typeof(InstallationPage));
        }
    }
}
