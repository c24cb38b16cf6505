using System.Windows;
using System.Windows.Controls;

namespace InstallerUI.XamlResources.Windows
{
    /// <summary>
    /// Interaction logic for WelcomePage.xaml
    /// </summary>
    public partial class WelcomePage : Page
    {
        public WelcomePage(MainWindow window)
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            _ = new InstallerUI.MainWindow();
        }
    }
}
