using InstallerUI.XamlResources.Windows;
using Serilog;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
namespace InstallerUI.XamlResources.Pages
{
    /// <summary>
    /// Interaction logic for SettingsPage.xaml
    /// </summary>
    public partial class SettingsPage : Page
    {
        private MainWindow _main;
        public static int PageNum = 111;

        public SettingsPage(MainWindow main)
        {
            this._main = main;
            InitializeComponent();

            AgPort.Text = _main.Installer.AgentPort.ToString();
            CSPort.Text = _main.Installer.CSPort.ToString();
            CSWSPort.Text = _main.Installer.CSWebSocketPort.ToString();
            DownPath.Text = _main.Installer.DownloadPath;
            Address.Text = _main.Installer.Address;
            Protocol.Text = _main.Installer.ConnectionProtocol;
            Recource.Text = _main.Installer.RecourcePath;
            CSInstallPath.Text = _main.Updater.PathToInstallCS;
            AgentInstallPath.Text = _main.Updater.PathToInstallAgent;
            LauncherInstallPath.Text = _main.Updater.PathToInstallLauncher;
            DownTimeout.Text = _main.Updater.DownloadTimeout.ToString();
        }

        private void ButtonBack_Click(object sender, RoutedEventArgs e)
        {
            SetOptions();
            _main.GoToPage(typeof(WelcomePage));
        }

        private void SetOptions()
        {
            App.Current.Dispatcher.Invoke(() =>
            {
                _main.Installer.AgentPort = int.Parse(AgPort.Text);
                _main.Installer.CSPort = int.Parse(CSPort.Text);
                _main.Installer.CSWebSocketPort = int.Parse(CSWSPort.Text);
                _main.Installer.DownloadPath = DownPath.Text;
                _main.Updater.DownloadTimeout = int.Parse(DownTimeout.Text);

                _main.Installer.Address = Address.Text;
                _main.Installer.ConnectionProtocol = Protocol.Text;
                _main.Installer.RecourcePath = Recource.Text;
                _main.Updater.PathToInstallCS = CSInstallPath.Text;
                _main.Updater.PathToInstallAgent = AgentInstallPath.Text;
                _main.Updater.PathToInstallLauncher = LauncherInstallPath.Text;
            }); 
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsNumber(e.Text);
        }

        private bool IsNumber(string text)
        {
            return int.TryParse(text, out var n);
        }
    }
}
