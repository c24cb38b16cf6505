using System.Windows;
using System.Windows.Controls;

namespace InstallerUI.XamlResources.Pages.SimpleInstallation
{
    /// <summary>
    /// Interaction logic for ToolsConfirmation.xaml
    /// </summary>
    public partial class ToolsConfirmation : Page
    {
        public ToolsConfirmation(MainWindow window)
        {
            InitializeComponent();
            mainWindow = window;
            DataContext = mainWindow;
        }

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
