using TalmetiaInstaller.Interfaces;
using TalmetiaInstaller.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace InstallerUI.XamlResources.Pages.SimpleInstallation
{
	/// <summary>
	/// Interaction logic for ToolsConfirmation.xaml
	/// </summary>
	public partial class ToolsConfirmation : Page
	{
		private MainWindow _main;
		public static int PageNum = 5;

		public ToolsConfirmation(MainWindow main)
		{
			_main = main;
			InitializeComponent();
			this.Loaded += OnLoaded;
			this.SoftwareList.ItemsSource = this.GetOtherSoftList();
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			this.SoftwareList.ItemsSource = this.GetOtherSoftList();
		}

		/// <summary>
		/// The filter runs anew on every call, so each method sees the installer's current Tools
		/// entries rather than a stored copy.
		/// </summary>
		private List<ISoftware> GetOtherSoftList() => this._main.Installer.SoftwareList.Where(s => s.SoftwareType == SoftwareType.Tools).ToList();

		private void ButtonBack_Click(object sender, RoutedEventArgs e) => _main.GoToPage(typeof(SysConfirmation));

		private void ButtonNext_Click(object sender, RoutedEventArgs e) => _main.GoToPage(typeof(InstallationPage));

		public void SelectSoftwareButton(object sender, EventArgs e)
		{
			if (GetOtherSoftList().All(s => s.ToDo))
				Set(GetOtherSoftList(), false);
			else
				Set(GetOtherSoftList(), true);
		}
		private void Set(List<ISoftware> list, bool value)
		{
			foreach (var item in list)
				item.ToDo = value;
			this.Update(this, EventArgs.Empty);
		}

		private void Update(object sender, object obj)
		{
			try
			{
				var softwareList = new ObservableCollection<ISoftware>();
				foreach (var soft in GetOtherSoftList())
				{
					softwareList.Add(soft);
				}
				// Finds the first tool whose status is Started so the rebuilt list can scroll it
				// into view; when there is none, IndexOf gives -1 and no scroll happens.
				var working = GetOtherSoftList().FirstOrDefault(s => s.Status == Installer.ExecutionResult.Started);
				var softIndex = SoftwareList.Items.IndexOf(working);
				Application.Current.Dispatcher.Invoke(delegate
				{
					this.SoftwareList.ItemsSource = softwareList;
					if (softIndex != -1)
						SoftwareList.ScrollIntoView(this.SoftwareList.Items[softIndex]);
				});
			}
			catch { }
		}
	}
}
