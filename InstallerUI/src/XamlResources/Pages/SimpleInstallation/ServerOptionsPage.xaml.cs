/*
 * Asks whether this machine is the server. Each button stores the answer in the main window's
 * IsServerPC flag and then moves to the software confirmation page.
 */
using System.Windows;
using System.Windows.Controls;

namespace InstallerUI.XamlResources.Pages.SimpleInstallation
{
    /// <summary>
    /// Interaction logic for ServerOptionsPage.xaml
    /// </summary>
    public partial class ServerOptionsPage : Page
    {
        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            _main.IsServerPC = true;
            _main.GoToPage(typeof(SoftConfirmation));
        }

        private void ClientButton_Click(object sender, RoutedEventArgs e)
        {
            _main.IsServerPC = false;
            _main.GoToPage(typeof(SoftConfirmation));
        }
    }
}
