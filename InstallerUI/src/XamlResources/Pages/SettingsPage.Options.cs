/*
 * Edits installer and updater options. The constructor copies the current values into the text
 * boxes, and SetOptions writes them back when the user leaves through Back. Numeric fields are
 * parsed with TryParse, so text that is not an int keeps the previous value. The same filter also
 * limits what can be typed into the numeric boxes.
 */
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

            // Runs after InitializeComponent because the named text boxes exist only after it.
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
            // Saving before navigation means WelcomePage and later pages see the edited values.
            SetOptions();
            _main.GoToPage(typeof(WelcomePage));
        }

        private void SetOptions()
        {
            App.Current.Dispatcher.Invoke(() =>
            {
                // A failed parse, such as "" or "99999999999", which overflows int, leaves the
                // stored port as it was. Text fields below are copied as typed, even when empty.
                if (int.TryParse(AgPort.Text, out int agentPort)) _main.Installer.AgentPort = agentPort;
                if (int.TryParse(CSPort.Text, out int csPort)) _main.Installer.CSPort = csPort;
                if (int.TryParse(CSWSPort.Text, out int csWebSocketPort)) _main.Installer.CSWebSocketPort = csWebSocketPort;
                _main.Installer.DownloadPath = DownPath.Text;
                if (int.TryParse(DownTimeout.Text, out int downloadTimeout)) _main.Updater.DownloadTimeout = downloadTimeout;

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
            // Setting Handled to true drops the typed text. Each typed chunk is checked on its
            // own, so "7" passes while "a" and "-" are rejected, and a negative number cannot be
            // typed.
            e.Handled = !IsNumber(e.Text);
        }

        private bool IsNumber(string text)
        {
            return int.TryParse(text, out var n);
        }
    }
}
