using System;
using System.Collections.ObjectModel;
using System.Windows;
using MainSettings;
using MainSettings.BusinessNames;
using MainSettings.MinilabType;
using Notify;
using OMInterfaces.BackPrint;
using OMSqlite2020a;
using OutputData;
using Settings = EvveBex.Properties.Settings;

namespace EvveBex.Views
{
	/// <summary>
	/// The settings dialog: the main settings, the outputs, the channel list, business names,
	/// categories, index prints and image sorting. The pages edit OutputData.AppSettings (filled
	/// from the settings when the dialog opens) and the database; on close the main window copies
	/// AppSettings back into the settings and reloads what the flags below say changed. Backup and
	/// Restore are done by the main window through the backup and restore events.
	/// </summary>
	public partial class DSettings
	{
		public DSettings()
		{
			Settings.Default.FillAppSettings();
			InitializeComponent();
		}

		/// <summary>
		/// The output setup pages choose their backprint from the list the outputs page hands them.
		/// </summary>
		private async void DSettings_OnLoaded(object sender, RoutedEventArgs e)
		{
			try
			{
				ucOutputs.BackPrintsList = new ObservableCollection<BackprintList>(await BackPrints.GetBackprintListAsync());
			}
			catch (Exception ex)
			{
				MessageLog.MessageLogInstance.AddMessage(ex, "Database error");
			}
		}

		/// <summary>
		/// Raised by Backup...; the argument is "silent" (false: the user picks the folder).
		/// </summary>
		public event EventHandler<bool> backup;

		/// <summary>
		/// Raised by Restore..., after the dialog closed: the main window restores and reloads.
		/// </summary>
		public event EventHandler restore;

		/// <summary>
		/// Set when the dialog was left through Restore; the main window then keeps the restored
		/// settings instead of saving the dialog's.
		/// </summary>
		public bool IsRestore { get; set; }

		/// <summary>
		/// The order folder or how orders are read changed: the orders are loaded again.
		/// </summary>
		public bool InputsChanged { get; set; }

		/// <summary>
		/// Formats or channels changed: the orders are checked against them again.
		/// </summary>
		public bool FormatsChanged { get; set; }

		/// <summary>
		/// Outputs were added, removed or renamed: the output picker is reloaded.
		/// </summary>
		public bool OutputsChanged { get; set; }

		private void RalrenoSettings_settingsChanged(object sender, RalrenoSettings.SettingsChangedArgs e)
		{
			if (e.item == "inputs")
			{
				InputsChanged = e.changed;
			}
			else if (e.item == "minilabs")
			{
				OutputsChanged = true;
			}
		}

		private void UcOutputs_onOutputsChanged(object sender, bool isChanged)
		{
			if (isChanged)
			{
				OutputsChanged = true;
			}
		}

		/// <summary>
		/// "Edit outputs" on the outputs page: choose the output types to set up; the page then
		/// reloads its tree with them.
		/// </summary>
		private void UcOutputs_onOutputsEdit(object sender)
		{
			var window = new WindowMinilabType { Owner = this };
			if (window.ShowDialog() == true)
			{
				OutDataMvm.MinilabTypes = window.MiniLabType;
				OutputsChanged = true;
			}
		}

		private void UCChannelLookup_format_changed(object sender, EventArgs e)
		{
			FormatsChanged = true;
		}

		private void UCBusinessNames_input_changed(object sender, UCBusinessNames.FormatHandlerArgs e)
		{
			InputsChanged = true;
			AppSettings.BusinessChanged = true;
		}

		private void buttonBackup_Click(object sender, RoutedEventArgs e)
		{
			backup?.Invoke(this, false);
		}

		private void buttonRestore_Click(object sender, RoutedEventArgs e)
		{
			IsRestore = true;
			Close();
			restore?.Invoke(this, EventArgs.Empty);
		}

		private void buttonClose_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
