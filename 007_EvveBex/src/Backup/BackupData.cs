/*
 * Creates and restores backups of the application's SQLite database, which lives in the data
 * directory as OM2020a.db. A backup first saves the settings, then runs the database backup on the
 * thread pool, then vacuums the database and copies it to app data. Only one backup runs at a
 * time, because they all share a static semaphore. A restore picks a method by the backup's
 * database version and holds the order collection lock while it runs. Every restore that gets as
 * far as writing the database then reloads settings from the backup through RestoreSettings.
 */
using EvveBex.Updates;
using Notify;
using OMInterfaces;
using OMInterfaces.Messages;
using OMInterfaces.Progress;
using OMSqlite2020a;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using MessageBox = System.Windows.MessageBox;

namespace EvveBex.Backup
{
	/// <summary>
	/// Reads and writes the progress view's grid visibility around each restore. Instance members
	/// use the view data passed to the constructor, while the static backup path takes its own.
	/// </summary>
	[SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "<Pending>")]
	class BackupData
	{
		private readonly ProgressViewData _progressViewData;

		public BackupData(ProgressViewData progressViewData)
		{
			_progressViewData = progressViewData;
		}

		public static async Task BackupAsync(bool silent, string backupFolder, ProgressViewData progressViewData)
		{
			var messageLog = MessageLog.MessageLogInstance;
			// The name is built from a two-digit year, month, day, hour and minute. Two backups
			// made in the same minute get the same name and therefore reach the overwrite prompt
			// below.
			var filename = DateTime.Now.ToString("yyMMdd_HHmm") + ".om7backup";
			var folder = backupFolder;
			if (!silent)
			{
				using (var folderBrowserDialog = new FolderBrowserDialog())
				{
					folderBrowserDialog.Description = "Select a folder to save the backup file." + System.Environment.NewLine + "Backup file will be named: " + filename;
					folderBrowserDialog.SelectedPath = folder;
					// If the user cancels, the method returns before any settings or files are
					// touched.
					if (DialogResult.OK != folderBrowserDialog.ShowDialog()) return;

					Properties.Settings.Default.BackupFolder = folderBrowserDialog.SelectedPath;
					// The interactive path combines the name with the selected folder; in silent mode
					// the configured backup folder is used below.
					filename = Path.Combine(Properties.Settings.Default.BackupFolder, filename);
				}
			}
			else if (!string.IsNullOrEmpty(folder))
			{
				// With silent set and an empty folder, the bare timestamp name is passed on
				// unchanged.
				filename = Path.Combine(folder, filename);
			}
			// Path.Combine returns the second argument unchanged when it is rooted, so a full path
			// is checked as is and a bare name is checked under Personal.
			if (GetBackupFile(filename) == null
				|| MessageBoxResult.Yes == MessageBox.Show("The backup file exists, overwrite?" + System.Environment.NewLine + "Backup file: " + filename, "Backup", MessageBoxButton.YesNo,
				MessageBoxImage.Question))
			{
				// Settings are backed up before the database backup starts.
				await SettingsUpdate.BackupSettings();
				// The backup runs off the calling thread. Visibility is collapsed again only after
				// Backup2SqlFileAsync returns, and that method catches its own exceptions after it
				// acquires the semaphore.
				var res = await Task.Run(async () =>
				{
					progressViewData.UpdateGridVisibility = System.Windows.Visibility.Visible;
					progressViewData.ShowCancel = false;
					var ret = await Backup2SqlFileAsync(filename, progressViewData);
					progressViewData.UpdateGridVisibility = System.Windows.Visibility.Collapsed;
					return ret;
				});

				// In silent mode the result is neither logged nor shown.
				if (!silent)
				{
					if (res.success)
					{
						var msg = string.IsNullOrWhiteSpace(res.msg) ?
									("Settings backed up to " + filename)
									: ("Settings backed up to " + filename + System.Environment.NewLine + res.msg);
						messageLog.AddMessage(msg, MessageStatus.Information);
						MessageBox.Show(msg, "Backup", MessageBoxButton.OK,
								MessageBoxImage.Asterisk);
					}
					else
					{
						messageLog.AddMessage("There were some errors encountered: " + res.msg, MessageStatus.Warning);
						MessageBox.Show("There were some errors encountered: " + System.Environment.NewLine + res.msg, "Error", MessageBoxButton.OK,
							MessageBoxImage.Exclamation);
					}
				}
			}
		}

		/// <summary>
		/// A count of 1 serialises backups, so a second call waits at WaitAsync until the first
		/// releases the semaphore in its finally block.
		/// </summary>
		static SemaphoreSlim slimLock = new SemaphoreSlim(1, 1);

		/// <summary>
		/// Returns the tuple from Backup2020Sql, with any messages collected through the ref msg.
		/// </summary>
		static async Task<(bool success, string msg)> Backup2SqlFileAsync(string filename, ProgressViewData ucProgress)
		{
			string msg = null;
			await slimLock.WaitAsync().ConfigureAwait(false);
			try
			{
				var dbFileName = Path.Combine(Upgrade.DataDirectory(), "OM2020a.db");
				var backupRestore = new UpgradeData.BackupRestoreSql();
				var ret = backupRestore.Backup2020Sql(dbFileName, filename, ucProgress, ref msg);
				// Vacuum and copy run only after Backup2020Sql returns. If either of them throws,
				// the backup's own result is discarded and the method returns (false, "Backup
				// error") instead.
				UpgradeData.SqlHelpers.VacuumDb(dbFileName);
				await Upgrade.CopyDb2AppData(dbFileName).ConfigureAwait(false);
				return ret;
			}
			catch (Exception e)
			{
				MessageLog.MessageLogInstance.AddMessage(e, "Backup error");
				msg = "Backup error";
			}
			finally
			{
				slimLock.Release();
			}
			// This line is reached only from the catch block.
			return (false, msg);
		}

		/// <summary>
		/// A null from RestoreFile means the dialog closed with no selection or the user declined
		/// the confirmation. That case returns false with no error box.
		/// </summary>
		public async Task<bool> RestoreBackupAsync(List<BackupFileInfo> backupFileInfos)
		{
			var res = await RestoreFile(backupFileInfos);
			if (res == null) return false;

			if (res == false)
			{
				MessageBox.Show("There was an error restoring data", "Restore", MessageBoxButton.OK,
				MessageBoxImage.Exclamation);
			}

			return res.Value;
		}

		public async Task<bool> RestoreDataAsync(List<string> backupFolders)
		{
			// Restores from the first entry that GetLatestBackups returns for the given folders.
			// With no entry, the method returns false silently.
			var backupFile = Upgrade.GetLatestBackups(backupFolders).FirstOrDefault();
			if (backupFile == null) return false;

			var ret = await RestoreFile(backupFile);
			if (ret == false)
			{
				MessageBox.Show("There is no data file to restore from", "Restore", MessageBoxButton.OK,
				MessageBoxImage.Exclamation);
			}
			return ret;
		}

		/// <summary>
		/// Any exception from SqlRestoreFile is logged here and turned into false.
		/// </summary>
		private async Task<bool> RestoreFile(BackupFileInfo backupFileInfo)
		{
			try
			{
				return await SqlRestoreFile(backupFileInfo.FileName, backupFileInfo.Version);
			}
			catch (Exception e)
			{
				MessageLog.MessageLogInstance.AddMessage(e, "Restore file error");
				return false;
			}
		}

		private async Task<bool?> RestoreFile(List<BackupFileInfo> backupFileInfos)
		{
			var d = new RestoreDialog(backupFileInfos);
			d.ShowDialog();
			var info = d.SelectedBackupFileInfo;
			if (info != null && MessageBox.Show("Restore data from " + info.FileName + " to overwrite current data?", "Restore", MessageBoxButton.YesNo,
				MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
			{
				return await RestoreFile(info);
			}
			// default for bool? is null, which tells RestoreBackupAsync that nothing was
			// attempted.
			return default;
		}

		/// <summary>
		/// The version cases for V2015 and for any unknown version throw. The catch inside the task
		/// logs that exception, shows "The data restore failed." and returns false.
		/// </summary>
		private async Task<bool> SqlRestoreFile(string filename, DatabaseVersion dbVersion)
		{
			var messageLog = MessageLog.MessageLogInstance;
			bool ret = false;
			string msg = null;
			await Task.Run(() =>
			{
				// The visibility is set on the worker thread and is collapsed again in finally on
				// every path.
				_progressViewData.UpdateGridVisibility = System.Windows.Visibility.Visible;
				try
				{
					if (dbVersion == DatabaseVersion.Latest)
					{
						ret = Restore2020aSqlFile(filename, _progressViewData);
					}
					else if (dbVersion == DatabaseVersion.V2017)
					{
						ret = Restore2017aSqlFile(filename, _progressViewData,
							Properties.Settings.Default.PicProTempFolder, out msg);
					}
					else if (dbVersion == DatabaseVersion.V2015)
					{
						throw new Exception("Invalid database");
					}
					else if (dbVersion == DatabaseVersion.V2016)
					{
						ret = Restore2016aSqlFile(filename, _progressViewData, out msg);
					}
					else
					{
						throw new Exception("Invalid database");
					}

					if (ret)
					{
						MessageBox.Show("Data restored from " + filename, "Restore", MessageBoxButton.OK,
							MessageBoxImage.Asterisk);
					}

					// The finally block still runs after this return.
					return;
				}
				catch (Exception e)
				{
					messageLog.AddMessage("", "The data restore failed.", e);
					MessageBox.Show("The data restore failed.", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
					ret = false;
				}
				finally
				{
					_progressViewData.UpdateGridVisibility = System.Windows.Visibility.Collapsed;
				}
			}).ConfigureAwait(false);
			// msg is only set by the 2016 and 2017 paths. For example, a 2017 restore that throws
			// sets msg to "Restore error on old database" and returns false. This block then logs
			// that text and shows it, and no other failure box appears.
			if (!string.IsNullOrEmpty(msg))
			{
				messageLog.AddMessage(msg, MessageStatus.Warning);
				MessageBox.Show("There were some errors encountered: " + System.Environment.NewLine + msg, "Error", MessageBoxButton.OK,
					MessageBoxImage.Exclamation);
			}

			return ret;
		}

		#region restore from different db version

		private static bool Restore2015SqlFile(string filename, ProgressViewData ucProgress, out string msg)
		{
			// Holding the order collection lock keeps other code that locks the same object
			// waiting while the database is replaced.
			lock (MeldaNia.OrderCollection.orderLock)
			{

				try
				{
					msg = null;
					var dbFileName = Path.Combine(Upgrade.DataDirectory(), "OM2020a.db");
					var backupRestore = new UpgradeData.BackupRestoreSql();
					backupRestore.Restore2015To2020Sql(filename, dbFileName, ucProgress, ref msg);
					RestoreSettings(Properties.Settings.Default.UserName);
					return true;
				}
				catch (Exception e)
				{
					MessageLog.MessageLogInstance.AddMessage(e, "Restore error");
					msg = "Restore error";
				}
			}
			return false;
		}

		private static bool Restore2016aSqlFile(string filename, ProgressViewData ucProgress, out string msg)
		{
			// Failing to read either folder setting is ignored. The restore then continues with
			// empty strings for those folders.
			lock (MeldaNia.OrderCollection.orderLock)
			{
				msg = null;
				var jobImageFolder = string.Empty;
				var picProTempFolder = string.Empty;

				try
				{
					jobImageFolder = Properties.Settings.Default.JobImageFolder;
					picProTempFolder = Properties.Settings.Default.PicProTempFolder;
				}
				catch (Exception) { }

				try
				{
					var dbFileName = Path.Combine(Upgrade.DataDirectory(), "OM2020a.db");
					var backupRestore = new UpgradeData.BackupRestoreSql();
					// This line fills msg through ref, and the value reaches SqlRestoreFile
					// through the out parameter.
					backupRestore.Restore2016To2020Sql(filename, dbFileName, ucProgress, jobImageFolder, picProTempFolder, ref msg);
					RestoreSettings(Properties.Settings.Default.UserName);
					return true;
				}
				catch (Exception e)
				{
					msg = "Restore error";
					MessageLog.MessageLogInstance.AddMessage(e, msg);
				}
			}
			return false;
		}

		private static bool Restore2017aSqlFile(string filename, ProgressViewData ucProgress, string fujiPicProTempFolder, out string msg)
		{
			lock (MeldaNia.OrderCollection.orderLock)
			{
				try
				{
					msg = null;
					var dbFileName = Path.Combine(Upgrade.DataDirectory(), "OM2020a.db");
					var backupRestore = new UpgradeData.BackupRestoreSql();
					backupRestore.Restore2017To2020Sql(filename, dbFileName, ucProgress, fujiPicProTempFolder, ref msg);
					RestoreSettings(Properties.Settings.Default.UserName);
					return true;
				}
				catch (Exception e)
				{
					msg = "Restore error on old database";
					MessageLog.MessageLogInstance.AddMessage(e, msg);
				}
			}
			return false;
		}

		private static bool Restore2020aSqlFile(string filename, ProgressViewData ucProgress)
		{
			lock (MeldaNia.OrderCollection.orderLock)
			{
				try
				{
					var dbFileName = Path.Combine(Upgrade.DataDirectory(), "OM2020a.db");
					var backupRestore = new UpgradeData.BackupRestoreSql();
					var ret = backupRestore.Restore2020Sql(filename, dbFileName, ucProgress);
					// Settings are reloaded from the backup before ret.success is checked, so they
					// are restored even when the database restore reports failure.
					RestoreSettings(Properties.Settings.Default.UserName);
					if (!string.IsNullOrWhiteSpace(ret.msg))
					{
						MessageBox.Show(ret.msg, "Error", MessageBoxButton.OK,
							MessageBoxImage.Exclamation);
					}
					return ret.success;
				}
				catch (Exception e)
				{
					MessageLog.MessageLogInstance.AddMessage(e, "Restore error");
				}
			}
			return false;
		}

		#endregion

		/// <summary>
		/// Asks before taking the backup's user settings only when the backup names a user that
		/// differs from the current one. The comparison is case-sensitive, and the default button
		/// is No.
		/// </summary>
		public static void RestoreSettings(string userName)
		{
			//Settings
			try
			{
				ISettingsDataBackup settingsBackup = new SettingsDataBackup();
				var backupUserName = settingsBackup.GetUserName();
				var restore = false;
				if (backupUserName != string.Empty && !backupUserName.Equals(userName)
					&& MessageBoxResult.Yes == MessageBox.Show("This backup is from " + backupUserName + System.Environment.NewLine + "Overwrite current user " + userName + " settings?",
					"User setting",
					MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No))
				{
					restore = true;
				}
				// The answer is passed on as restore, so GetAllSettings decides what changes for
				// each choice. Any exception here or in SetSettings is logged and does not stop
				// the database restore that called this method.
				var dataSetting = settingsBackup.GetAllSettings(restore);
				SettingsUpdate.SetSettings(dataSetting);
			}
			catch (Exception e)
			{
				MessageLog.MessageLogInstance.AddMessage(e, "There was an error restoring some settings");
			}
		}

		/// <summary>
		/// 存在则返回文件名，不存在返回null
		/// </summary>
		private static string GetBackupFile(string filename)
		{
			// A file that exists yields the full combined path. Only the null or non-null result
			// is used by BackupAsync.
			var backupFileName = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), filename);
			if (File.Exists(backupFileName)) return backupFileName;
			return null;
		}
	}
}
