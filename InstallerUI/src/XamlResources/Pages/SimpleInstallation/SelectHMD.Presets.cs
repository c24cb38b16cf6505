/*
 * Lets the user pick a game-PC preset and a streaming program compatible with it, then hands both
 * to the installer and moves on to the software confirmation page. InitComboBoxes fills the preset
 * box once. It refills the software box from the chosen preset's compatible ids each time the
 * preset selection changes, and GetCompatibleSoftList resolves those ids against the installer's
 * software list.
 */
using TalmetiaInstaller.Interfaces;
using InstallerUI;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace InstallerUI.XamlResources.Pages.SimpleInstallation
{
    /// <summary>
    /// Interaction logic for SelectHMD.xaml
    /// </summary>
    public partial class SelectHMD : Page
    {
        private MainWindow _main;
        public static int PageNum = 2;

        public SelectHMD(MainWindow mainWindow)
        {
            _main = mainWindow;
            InitializeComponent();
            PresetsBox.SelectedIndex = 0;
            InitComboBoxes();
        }

        private void ButtonNext_Click(object sender, RoutedEventArgs e)
        {
            var preset = (KeyValuePair<ISoftwarePreset, string>)PresetsBox.SelectedItem;
            // With no preset key the installer is left untouched, but the page still advances.
            if (preset.Key != null)
            {
                _main.Installer.SetSetup(preset.Key);
                _main.Installer.SelectStreamingSoftWare(preset.Key, (ISoftware)SoftwareCombo.SelectedItem);

            }
            _main.GoToPage(typeof(SoftConfirmation));
        }
        private void ButtonBack_Click(object sender, RoutedEventArgs e) => _main.GoToPage(typeof(LCSSettings));

        private void PresetsBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.InitComboBoxes();
        }


        private void InitComboBoxes()
        {
            // Only presets whose key has ForGamePC set are offered; the Where query is deferred,
            // so the box re-evaluates it whenever it enumerates its source.
            var list = _main.Installer.GetPresetList().Where(p => p.Key.ForGamePC);
            // The preset source is assigned only on the first call, so later calls from the
            // selection handler keep the user's choice and only rebuild the software box.
            if (PresetsBox.ItemsSource == null)
            {
                PresetsBox.ItemsSource = list;
                PresetsBox.SelectedIndex = 0;
            }

            var selectedKeyValuePair = (System.Collections.Generic.KeyValuePair<TalmetiaInstaller.Interfaces.ISoftwarePreset, string>)PresetsBox.SelectedItem;
            var Softlist = this.GetCompatibleSoftList(selectedKeyValuePair);
            SoftwareCombo.IsEnabled = Softlist.Count > 0;
            SoftwareCombo.ItemsSource = Softlist;
            SoftwareCombo.SelectedIndex = 0;
        }

        private List<ISoftware> GetCompatibleSoftList(KeyValuePair<ISoftwarePreset, string> keyValuePair)
        {
            var result = new List<ISoftware>();
            // Ids keep their order and any id with no matching AppId is dropped, so ids [a, x, b]
            // with no software for x give [a, b].
            foreach (var id in keyValuePair.Key.CompatibleStreamingSoft)
            {
                var soft = _main.Installer.SoftwareList.FirstOrDefault(s => s.AppId == id);
                if (soft != null)
                    result.Add(soft);
            }

            return result;
        }
    }
}
