using Microsoft.Win32;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace InstallerUI.XamlResources.Windows
{
    /// <summary>
    /// Interaction logic for WingetLoadingWindow.xaml
    /// </summary>
    public partial class WingetLoadingWindow : Page
    {
        public WingetLoadingWindow(TalmetiaInstaller.Installer installer, MainWindow window)
        {
            InitializeComponent();

            mainWindow = window;
            Installer = installer;
            DataContext = mainWindow;

            Mydownloading = Task.Run(() => DownloadFileAsync("https://github.com/microsoft/winget-cli/releases/download/v1.6.2771/DesktopAppInstaller_Dependencies.zip", "DesktopAppInstaller_Dependencies.zip", cancelTokenSource.Token));
        }
    }
}
