using System;
using System.Configuration;
using System.IO;
using System.Windows;
using EvveBex.Main;
using OMSqlite2020a;
using Settings = EvveBex.Properties.Settings;

namespace EvveBex
{
	/// <summary>
	/// The program's start. There is no App.xaml: the main window takes arguments, so it is made
	/// here, and no application resources are needed (every XAML file defines its own).
	/// </summary>
	public sealed class App : Application
	{
		private const string DatabaseName = "OM2020a.db";
		private const string DatabaseScript = "BuildOM2020a.sql";

		[STAThread]
		public static void Main()
		{
			var app = new App();
			app.Run();
		}

		/// <summary>
		/// The main window closes itself after an await (it copies the database first) and then
		/// calls Shutdown, and it can hide in the tray, so closing a window never ends the program.
		/// The data folder is set before the main window is built, because its XAML already makes
		/// objects that read the database.
		/// </summary>
		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);
			ShutdownMode = ShutdownMode.OnExplicitShutdown;

			var dataDir = Path.Combine(
				Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "GARVARENOrderManager");
			Directory.CreateDirectory(dataDir);
			AppDomain.CurrentDomain.SetData("DataDirectory", dataDir);
			BuildDatabase(Path.Combine(dataDir, DatabaseName));

			var message = CheckUserSettings();
			Settings.Default.FillAppSettings();

			var mainWindow = new MainWindow(e.Args, message);
			MainWindow = mainWindow;
			mainWindow.Show();
		}

		/// <summary>
		/// On the first run there is no database: it is built from the schema script shipped beside
		/// the program. A failed build leaves no half-made file, so the main window's database check
		/// reports it as missing.
		/// </summary>
		private static void BuildDatabase(string dbFile)
		{
			if (File.Exists(dbFile))
			{
				return;
			}

			try
			{
				new BuildOm2020a(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DatabaseScript), dbFile).BuildDb();
			}
			catch (Exception)
			{
				try
				{
					File.Delete(dbFile);
				}
				catch (Exception)
				{
					//
				}
			}
		}

		/// <summary>
		/// A damaged user.config throws on the first read of a setting. The file is deleted and the
		/// settings read again (defaults); the returned message makes the main window restore the
		/// settings from the database backup and tell the user. Null when the settings are fine.
		/// </summary>
		private static string CheckUserSettings()
		{
			try
			{
				var unused = Settings.Default.FirstRun;
				return null;
			}
			catch (ConfigurationErrorsException ex)
			{
				var fileName = ex.Filename ?? (ex.InnerException as ConfigurationErrorsException)?.Filename;
				if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
				{
					File.Delete(fileName);
				}

				Settings.Default.Reload();
				return "Configuration file was corrupt and has been reset.";
			}
		}
	}
}
