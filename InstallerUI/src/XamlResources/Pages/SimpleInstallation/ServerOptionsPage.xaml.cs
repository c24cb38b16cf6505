using System.Windows;
using System.Windows.Controls;

namespace InstallerUI.XamlResources.Pages.SimpleInstallation
{
    /// <summary>
    /// Interaction logic for ServerOptionsPage.xaml
    /// </summary>
    public partial class ServerOptionsPage : Page
    {
        private MainWindow mainWindow => _main;

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.IsServerPC = true;
            mainWindow.GoToPage(typeof(SoftConfirmation));
        }

        private void ClientButton_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.IsServerPC = false;
            mainWindow.GoToPage(typeof(SoftConfirmation));
        }
    }
}
