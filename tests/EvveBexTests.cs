using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using EvveBex.ProcessYML;
using EvveBex.Updates;
using MeldaNia;
using OMInterfaces;
using OMPrintInterfaces;
using OMSqlite2020a;
using Xunit;
using Settings = EvveBex.Properties.Settings;

namespace Tests
{
	/// <summary>
	/// The parts of the main program that load without WPF: the backup search, the settings backup
	/// in the database and the print status file. MainWindow, BackupData (message boxes) and the
	/// order-level print status (RalrenoOrder has WPF Brush fields) are checked by building only.
	/// </summary>
	public class EvveBexTests : IDisposable
	{
		/// <summary>
		/// xUnit makes a new instance for each test, so every test gets its own folder.
		/// </summary>
		private readonly string _dir;

		public EvveBexTests()
		{
			_dir = Path.Combine(Path.GetTempPath(), "evvebex_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(_dir);
		}

		public void Dispose()
		{
			// A failed delete must not fail the test.
			try { Directory.Delete(_dir, true); } catch (IOException) { }
		}

		private string Backup(string name, DateTime written)
		{
			var file = Path.Combine(_dir, name);
			File.WriteAllText(file, "backup");
			// Write times are set so each backup has a known age.
			File.SetLastWriteTime(file, written);
			return file;
		}

		[Fact]
		public void LatestBackupsPreferOm7ThenOm6AndNeverOfferOlderFormats()
		{
			var day = new DateTime(2024, 5, 1, 12, 0, 0);
			// om4 and om5 are the newest files but are never offered.
			var om4 = Backup("240401_1200.om4backup", day.AddDays(3));
			var om5 = Backup("240402_1200.om5backup", day.AddDays(2));
			var om6 = Backup("240403_1200.om6backup", day.AddDays(-1));
			var folders = new List<string> { _dir };

			var found = Upgrade.GetLatestBackups(folders);
			var ours = found.Where(p => Path.GetDirectoryName(p.FileName) == _dir).ToList();
			// With no om7 backup, the om6 one is offered, as V2017.
			Assert.Equal(new[] { om6 }, ours.Select(p => p.FileName));
			Assert.Equal(DatabaseVersion.V2017, ours[0].Version);

			var older = Backup("240404_1200.om7backup", day);
			var newer = Backup("240405_1200.om7backup", day.AddDays(1));
			found = Upgrade.GetLatestBackups(folders);
			// Once om7 backups exist, only they are offered, newest first, and the om6 one is
			// dropped.
			Assert.Equal(new[] { newer, older }, found.Select(p => p.FileName));
			// Backups are recognised as Current and restored as Latest: one value.
			Assert.All(found, p => Assert.Equal(DatabaseVersion.Latest, p.Version));

			File.Delete(om6);
			File.Delete(older);
			File.Delete(newer);
			found = Upgrade.GetLatestBackups(folders);
			// Only om4 and om5 are left, and neither is offered.
			Assert.DoesNotContain(found, p => p.FileName == om4 || p.FileName == om5);
		}

		[Fact]
		public async Task SettingsBackupInTheDatabaseRestoresEverySettingUnderItsOwnName()
		{
			// Points the database at the test folder.
			AppDomain.CurrentDomain.SetData("DataDirectory", _dir);
			new BuildOm2020a(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BuildOM2020a.sql"),
				Path.Combine(_dir, "OM2020a.db")).BuildDb();
			// Settings.Default is shared by the whole process, so the values are restored and
			// saved in finally.
			var settings = Settings.Default;
			var adobe = settings.AdobeCMM;
			var language = settings.YMLLanguage;
			var days = settings.ShowDays;
			var writer = settings.CdWriter;
			var imgBurn = settings.CdImgBurnPath;
			try
			{
				settings.AdobeCMM = true;
				settings.YMLLanguage = "de";
				settings.ShowDays = 12;
				settings.CdWriter = "E:";
				settings.CdImgBurnPath = "/imgburn/ImgBurn.exe";
				Assert.True(await SettingsUpdate.BackupSettings());

				settings.AdobeCMM = false;
				// Cleared, so the restored values can be told apart from what was set.
				settings.YMLLanguage = "";
				settings.ShowDays = 3;
				settings.CdWriter = "";
				settings.CdImgBurnPath = "";
				ISettingsDataBackup backup = new SettingsDataBackup();
				var stored = backup.GetAllSettings(false);
				// Settings are stored as strings, so a bool is "True".
				Assert.Equal("True", stored["AdobeCMM"]);
				Assert.True(SettingsUpdate.SetSettings(stored));

				Assert.True(settings.AdobeCMM);
				Assert.Equal("de", settings.YMLLanguage);
				Assert.Equal(12, settings.ShowDays);
				Assert.Equal("E:", settings.CdWriter);
				Assert.Equal("/imgburn/ImgBurn.exe", settings.CdImgBurnPath);
			}
			finally
			{
				settings.AdobeCMM = adobe;
				settings.YMLLanguage = language;
				settings.ShowDays = days;
				settings.CdWriter = writer;
				settings.CdImgBurnPath = imgBurn;
				settings.Save();
			}
		}

		[Fact]
		public async Task PrintStatusFileKeepsEachJobsResult()
		{
			// The status file is written to metadata/print_complete.
			Directory.CreateDirectory(Path.Combine(_dir, "metadata"));
			var printed = new RalrenoJob(OrderChannelStatus.Ok, "Main Street", "12", "4x6 Glossy",
				new List<JobImage>(), 2, 0, false, null, 6, 4);
			printed.JobChannel.MinilabName = "Lab printer";
			printed.JobStatusProperty.PrintedSuccess = SuccessStatus.Printed;
			printed.JobStatusProperty.PrintingMessage = "Sent";
			var failed = new RalrenoJob(OrderChannelStatus.Ok, "Main Street", "13", "5x7 Matte",
				new List<JobImage>(), 1, 0, false, null, 7, 5);
			failed.JobStatusProperty.PrintedSuccess = SuccessStatus.Error;

			Assert.True(await XmlPrintedStatus.SetXmlPrintedAsync(_dir, printed));
			Assert.True(await XmlPrintedStatus.SetXmlPrintedAsync(_dir, failed));
			failed.JobStatusProperty.PrintedSuccess = SuccessStatus.Printed;
			// Writing the same job again replaces its status: the file still holds two jobs, both
			// Printed.
			Assert.True(await XmlPrintedStatus.SetXmlPrintedAsync(_dir, failed));

			var file = Path.Combine(_dir, "metadata", "print_complete");
			Assert.Contains("<Success>Printed</Success>", File.ReadAllText(file));
			var status = await XmlPrint.LoadPrintOrderAsync(file);
			Assert.Equal(new[] { "4x6 Glossy", "5x7 Matte" }, status.JobStatuses.Select(p => p.JobName));
			Assert.All(status.JobStatuses, p => Assert.Equal(SuccessStatus.Printed, p.Success));
			Assert.Equal("Lab printer", status.JobStatuses[0].PrinterName);
			Assert.Equal("Sent", status.JobStatuses[0].Message);

			// A cut-off file loads as null instead of throwing.
			File.WriteAllText(file, "<PrintedStatus>");
			Assert.Null(await XmlPrint.LoadPrintOrderAsync(file));
		}
	}
}
