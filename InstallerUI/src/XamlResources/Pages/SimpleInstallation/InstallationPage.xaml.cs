/*
 * Its button closes the main window, which ends the installer from the installation step.
 */
using System.Windows;
using System.Windows.Controls;

namespace InstallerUI.XamlResources.Pages.SimpleInstallation
{
    /// <summary>
    /// Interaction logic for InstallationPage.xaml
    /// </summary>
    public partial class InstallationPage : Page
    {
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            _main.Close();
        }
    }
}
