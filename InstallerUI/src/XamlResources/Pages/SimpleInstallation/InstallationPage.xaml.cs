using System.Windows;
using System.Windows.Controls;

namespace InstallerUI.XamlResources.Pages.SimpleInstallation
{
    /// <summary>
    /// Interaction logic for InstallationPage.xaml
    /// </summary>
    public partial class InstallationPage : Page
    {
        private MainWindow mainWindow => _main;

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.Close();
        }
    }
}
