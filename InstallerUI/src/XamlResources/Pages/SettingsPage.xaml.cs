using System.Windows;
using System.Windows.Controls;
using Updater;

namespace InstallerUI.XamlResources.Pages
{
    /// <summary>
    /// Interaction logic for SettingsPage.xaml
    /// </summary>
    public partial class SettingsPage : Page
    {
    }
}
