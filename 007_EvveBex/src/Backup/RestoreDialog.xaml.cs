using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using EvveBex.Updates;

namespace EvveBex.Backup
{
	/// <summary>
	/// Lists the backups found and lets the user pick one. SelectedBackupFileInfo stays null when
	/// the dialog is cancelled or closed without a choice.
	/// </summary>
	public partial class RestoreDialog
	{
		public RestoreDialog(List<BackupFileInfo> backupFileInfos)
		{
			InitializeComponent();
			listViewBackups.ItemsSource = backupFileInfos;
			if (backupFileInfos != null && backupFileInfos.Count > 0)
			{
				listViewBackups.SelectedIndex = 0;
			}
		}

		public BackupFileInfo SelectedBackupFileInfo { get; private set; }

		private void buttonRestore_Click(object sender, RoutedEventArgs e)
		{
			Choose();
		}

		private void listViewBackups_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			Choose();
		}

		private void Choose()
		{
			if (!(listViewBackups.SelectedItem is BackupFileInfo info))
			{
				return;
			}

			SelectedBackupFileInfo = info;
			DialogResult = true;
		}
	}
}
