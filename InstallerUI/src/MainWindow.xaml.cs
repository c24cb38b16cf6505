/*
 * Hosts the installer wizard by setting up file logging, creating the installer and updater, and
 * swapping pages into a content frame. Pages are built once and cached by type, so each GoToPage
 * call reuses the same instance and whatever state it holds. The pages write the user's choices
 * into the selection properties. StartDeploy then deploys the system and installs the chosen
 * components in the order Agent, Control Service, Launcher, updating their status models and
 * raising events so listeners can refresh.
 */
using TalmetiaInstaller;
using Installer;
using Logger.Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Updater;
using InstallerUI.XamlResources.Windows;
using InstallerUI.XamlResources.Pages;
using Serilog;
using InstallerUI.XamlResources.Pages.SimpleInstallation;


namespace InstallerUI;

/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow : Window
{
    private readonly ILogger log = Log.ForContext<MainWindow>();

    /// <summary>
    /// Joins the parts into "&lt;LocalApplicationData&gt;\Talmetia\Location Control
    /// System\InstallerUI\Logs\InstallerUI.log". The static fields it reads are set before any
    /// static member runs, so they are ready when the constructor calls it.
    /// </summary>
    public static string BuildLogRoot() => Path.Combine(new string[6]
        {
            _rootFolder,
            _trademark,
            _productName,
            _componentName,
            "Logs",
            "InstallerUI.log"
        });

    /// <summary>
    /// Filled once by InitSimplePages. Dictionary.Add throws on a duplicate type, so it must not
    /// run twice for one window, and GoToPage throws for any type not registered here.
    /// </summary>
    public Dictionary<Type, Page> Pages = new();

    public TalmetiaInstaller.Installer Installer { get; set; }

    public Updater.Updater Updater { get; set; }


    /// <summary>
    /// Each status starts as "WaitToExecute". InstallSelected overwrites it with ExecutionResult
    /// values and raises LCSInstallUpdated so listeners can read the new value.
    /// </summary>
    public ShowInstallationModel AgentInstallation { get; set; } = new()
    { 
        Name = "Agent",
        Status = "WaitToExecute"
    };

    public ShowInstallationModel CSInstallation { get; set; } = new()
    {
        Name = "Control Service",
        Status = "WaitToExecute"
    };

    public ShowInstallationModel LauncherInstallation { get; set; } = new()
    {
        Name = "Launcher",
        Status = "WaitToExecute"
    };

    #region Install Selections

    public DownloadInfo SelectedAgentVersion { get; set; }

    public DownloadInfo SelectedCSVersion { get; set; }

    public DownloadInfo SelectedLauncherVersion { get; set; }

    /// <summary>
    /// Set by the wizard pages. The three install flags decide what DownloadLCS installs and are
    /// also copied onto the Updater.
    /// </summary>
    public bool IsServerPC { get; set; } = false;

    public bool AgentInstall { get; set; } = false;

    public bool CSInstall { get; set; } = false;
    
    public bool LauncherInstall { get; set; } = false;

    #endregion
    private static string _rootFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

    private static string _trademark = "Talmetia";

    private static string _productName = "Location Control System";

    private static string _componentName = "InstallerUI";

    public MainWindow()
    {
        // Logging is configured before the installer and updater are created.
        SerilogSetup.ConfigureLogger(null, BuildLogRoot());
        Installer = new();
        Updater = new();

        InitializeComponent();
        // This welcome page is a separate instance from the one cached in Pages, so going back to
        // WelcomePage later shows the cached copy.
        contentFrame.Content = new XamlResources.Windows.WelcomePage(this);
        UIVersionTextBlock.Text = "Version: " + Convert.ToString(typeof(InstallerUI.MainWindow).Assembly.GetName().Version);

        InitSimplePages();

        // When the package manager check returns false, a loading window replaces the welcome page
        // that was just shown.
        if(!Installer.CheckPMs())
        {
            var programs = new WingetLoadingWindow(Installer, this);
            contentFrame.Content = programs;
        }
    }

    private void InitSimplePages()
    {
        Pages.Add(typeof(XamlResources.Windows.WelcomePage), new XamlResources.Windows.WelcomePage(this));
        Pages.Add(typeof(LCSSettings), new LCSSettings(this));
        Pages.Add(typeof(SelectHMD), new SelectHMD(this));
        Pages.Add(typeof(SoftConfirmation), new SoftConfirmation(this));
        Pages.Add(typeof(SysConfirmation), new SysConfirmation(this));
        Pages.Add(typeof(ToolsConfirmation), new ToolsConfirmation(this));
        Pages.Add(typeof(InstallationPage), new InstallationPage(this));
        Pages.Add(typeof(AdvancedInstallation), new AdvancedInstallation(this));
        Pages.Add(typeof(SettingsPage), new SettingsPage(this));
        Pages.Add(typeof(ServerOptionsPage), new ServerOptionsPage(this));
    }

    public void GoToPage(Type pageType)
    {
        // Runs through the application dispatcher, so a caller on a background thread can still
        // change the frame content.
        System.Windows.Application.Current.Dispatcher.Invoke(() => contentFrame.Content = Pages[pageType]);
    }

    public event EventHandler OnDeployFinish;

    /// <summary>
    /// The method is async void, so every exception is caught here. OnDeployFinish fires on both
    /// success and failure, but only a full success leads to the restart prompt.
    /// </summary>
    public async void StartDeploy()
    {
        try
        {
            await Installer.DeploySystem();
            await DownloadLCS();
            OnDeployFinish?.Invoke(this, EventArgs.Empty);
            ShowRestartMessage();
        }
        catch (Exception exception)
        {
            log.Error(exception, "Deployment failed");
            OnDeployFinish?.Invoke(this, EventArgs.Empty);
            MessageBox.Show(exception.Message, "Deployment result", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
    private void ShowRestartMessage()
    {
        MessageBoxResult result = MessageBox.Show("The deployment is complete. Do you want to restart your computer?", "System Reboot", MessageBoxButton.YesNo, MessageBoxImage.Information);

        if (result == MessageBoxResult.Yes)
        {
            // The "-r -t 0" arguments request an immediate restart with no delay.
            Process.Start("shutdown.exe", "-r -t 0");
        }
    }

    /// <summary>
    /// A component is installed only if its flag is set, a version is selected and that version is
    /// not already installed. An Agent that is already installed is marked Done, while the other
    /// components keep "WaitToExecute" in that case. The steps run one after another.
    /// </summary>
    public async Task DownloadLCS()
    {
        if (AgentInstall && SelectedAgentVersion != null)
        {
            if (!SelectedAgentVersion.IsInstalled)
                await InstallSelected(SoftType.Agent);
            else AgentInstallation.Status = ExecutionResult.Done;
        }
        if (CSInstall && SelectedCSVersion != null && !SelectedCSVersion.IsInstalled)
            await InstallSelected(SoftType.ControlService);
        if (LauncherInstall && SelectedLauncherVersion != null && !SelectedLauncherVersion.IsInstalled)
            await InstallSelected(SoftType.LCSLauncher);

    }

    public event EventHandler LCSInstallUpdated;


    /// <summary>
    /// The install flags are copied onto the Updater on every call. For a matching type, the status
    /// is set to Started, listeners are notified, the synchronous DownloadVersion result becomes
    /// the status, and listeners are notified again. A type that matches no SoftType constant only
    /// copies the flags.
    /// </summary>
    public async Task InstallSelected(string type)
    {
        Updater.IsCreateLauncherStartupShortcut = LauncherInstall;
        Updater.InstallAgent = AgentInstall;
        Updater.InstallCS = CSInstall;
        if (type == SoftType.Agent)
        {

            AgentInstallation.Status = ExecutionResult.Started;
            LCSInstallUpdated?.Invoke(this, EventArgs.Empty);
            AgentInstallation.Status = this.Updater.DownloadVersion(SelectedAgentVersion);
            log.Information("Agent installation "+ AgentInstallation.Status);
            LCSInstallUpdated?.Invoke(this, EventArgs.Empty);
        }

        if (type == SoftType.ControlService)
        {
            CSInstallation.Status = ExecutionResult.Started;
            LCSInstallUpdated?.Invoke(this, EventArgs.Empty);
            CSInstallation.Status = this.Updater.DownloadVersion(SelectedCSVersion);
            log.Information("Control Service installation " + CSInstallation.Status);
            LCSInstallUpdated?.Invoke(this, EventArgs.Empty);
        }

        if (type == SoftType.LCSLauncher)
        {
            LauncherInstallation.Status = ExecutionResult.Started;
            LCSInstallUpdated?.Invoke(this, EventArgs.Empty);
            LauncherInstallation.Status = this.Updater.DownloadVersion(SelectedLauncherVersion);
            log.Information("Launcher installation " + LauncherInstallation.Status);

            LCSInstallUpdated?.Invoke(this, EventArgs.Empty);
        }
    }
}
