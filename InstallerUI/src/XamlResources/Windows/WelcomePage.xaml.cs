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
        private MainWindow mainWindow => _main;

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            _ = new InstallerUI.MainWindow();
        }

        private void StartButton_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.GoToPage(typeof(LCSSettings));
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.Close();
        }
    }
}
