/*
 * Offers the machine's local IPv4 addresses as choices for the server agent address and stores the
 * selected one on the main window's Updater. GetLocalIps builds the list in the constructor and
 * the first entry is preselected. The selection handler copies each new choice across, while Next
 * and Back only navigate.
 */
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;

namespace InstallerUI.XamlResources.Pages.SimpleInstallation
{
    /// <summary>
    /// Interaction logic for ServerOptionsPage.xaml
    /// </summary>
    public partial class ServerOptionsPage : Page
    {
        private MainWindow _main;

        public ServerOptionsPage(MainWindow main)
        {
            _main = main;
            InitializeComponent();
            AddressBox.ItemsSource = GetLocalIps();
            AddressBox.SelectedIndex = 0;
        }

        private List<string> GetLocalIps()
        {
            List<string> AddressList = new List<string>();
            foreach (NetworkInterface Interface in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Keeps only interfaces that are up and are not loopback, tunnel or unknown, and
                // drops any whose lower-cased description contains virtual, vmware or vpn, so
                // virtual and VPN adapters are not offered.
                if (Interface.OperationalStatus == OperationalStatus.Up
                    && Interface.NetworkInterfaceType != NetworkInterfaceType.Loopback
                    && Interface.NetworkInterfaceType != NetworkInterfaceType.Tunnel
                    && Interface.NetworkInterfaceType != NetworkInterfaceType.Unknown
                    && !Interface.Description.ToLower().Contains("virtual")
                    && !Interface.Description.ToLower().Contains("vmware")
                    && !Interface.Description.ToLower().Contains("openvpn")
                    && !Interface.Description.ToLower().Contains("vpn"))
                {
                    foreach (UnicastIPAddressInformation ip in Interface.GetIPProperties().UnicastAddresses)
                    {
                        // Only IPv4 addresses are listed; IPv6 addresses on the same adapters are
                        // skipped.
                        if (ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        {
                            AddressList.Add(ip.Address.ToString());
                        }
                    }
                }
            }

            return AddressList;
        }

        private void ButtonNext_Click(object sender, RoutedEventArgs e) => _main.GoToPage(typeof(SoftConfirmation));

        private void ButtonBack_Click(object sender, RoutedEventArgs e) => _main.GoToPage(typeof(LCSSettings));

        private void AddressBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With an empty list nothing is selected, so the stored address is left as it was.
            if (AddressBox.SelectedItem != null)
                _main.Updater.ServerAgentAddress = AddressBox.SelectedItem?.ToString();
        }
    }
}
