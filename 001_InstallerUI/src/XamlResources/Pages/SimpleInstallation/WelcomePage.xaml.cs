using System.Windows;
using System.Windows.Controls;

namespace InstallerUI.XamlResources.Pages.SimpleInstallation
{
    /// <summary>
    /// Interaction logic for WelcomePage.xaml
    /// </summary>
    public partial class WelcomePage : Page
    {
        public WelcomePage(MainWindow window)
        {
            InitializeComponent();
            mainWindow = window;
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
