using TalmetiaInstaller.Interfaces;
using TalmetiaInstaller.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace InstallerUI.XamlResources.Pages.SimpleInstallation
{
	/// <summary>
	/// Interaction logic for SoftConfirmation.xaml
	/// </summary>
	public partial class SoftConfirmation : Page
	{
		private MainWindow _main;
		public static int PageNum = 3;

		public SoftConfirmation(MainWindow main)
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

		private List<ISoftware> GetOtherSoftList() => this._main.Installer.SoftwareList.Where(s => s.SoftwareType == SoftwareType.Optional).ToList();

		private void ButtonBack_Click(object sender, RoutedEventArgs e)
		{
			if (_main.IsServerPC)
				_main.GoToPage(typeof(ServerOptionsPage));
			else
				_main.GoToPage(typeof(SelectHMD));
		}

		private void ButtonNext_Click(object sender, RoutedEventArgs e) => _main.GoToPage(typeof(SysConfirmation));

		public void SelectSoftwareButton(object sender, EventArgs e)
		{
			// If every optional item is already marked, all are cleared; otherwise all are marked.
			// With 2 of 3 marked, one press marks all three and the next press clears them, and an
			// empty list counts as all marked.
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
