/*
 * Runs the main window of the order manager. On load it checks the configuration and the outputs,
 * may restore data, sets the app identity and starts watching the configured Ralreno order folder
 * through a DownloadPoller, loading the orders already there. Poller events for added or removed
 * orders go straight to ProcessOrder while watching is on. While it is off they are parked in
 * _storedOrders with the tree views disabled, and SetIsWatchingAsync(true) replays them.
 * ProcessOrder's OrderAddedEvent then updates MainViewData, which backs the Pending and Printed
 * tabs that the two collection-view filters split by printed state. Menu handlers open the
 * settings, sort, registration and about dialogs, and settings changes flow back into watching and
 * order checks through AdjustSettingsAsync; closing disposes the poller, saves settings, deletes
 * the temp folder with retries and copies the database before shutdown.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using ColorConvert;
using EvveBex.Activation;
using EvveBex.Backup;
using EvveBex.ProcessYML;
using EvveBex.Properties;
using EvveBex.Updates;
using EvveBex.UserControls;
using EvveBex.Views;
using MeldaNia;
using ErrorReporter;
using OMInterfaces;
using OMInterfaces.Messages;
using OMInterfaces.MinilabInterfaces;
using OMInterfaces.Progress;
using OMInterfaces.ProcessStart;
using OMInterfaces.WindowPlacement;
using OMPrintInterfaces;
using Notify;
using OutputData;
using RUser;
using OMSqlite2020a;
using UpgradeData;
using Watcher;
using static OMInterfaces.StaticLists;
using Logger = ErrorReporter.Logger;
using WebActivate = EvveBex.Activation.WebActivate;
using Upgrade = EvveBex.Updates.Upgrade;


namespace EvveBex.Main
{
	using Settings = EvveBex.Properties.Settings;

	/// <summary>
	/// Order Manager main window
	/// </summary>
	// ReSharper disable once RedundantExtendsListEntry
	public sealed partial class MainWindow : Window
	{
		/// <summary>
		/// Each value is a power of two so several problems combine into one value, e.g.
		/// NoOutputDevicesDefined | NoLabNameSpecified is 9, while Ok (0) means no bit is set.
		/// </summary>
		[Flags]
		public enum AppStatus
		{
			Ok = 0,
			NoOutputDevicesDefined = 1,
			InvalidRalrenoFolder = 2,
			NoRalrenoFolder = 4,
			NoLabNameSpecified = 8,
			InvalidOutputFolder = 16
		}

		/// <summary>
		/// Assigned by SetMessage during Window_LoadedAsync; HideMe and the tray handlers depend on
		/// it, so SetMessage must have run before the window can be hidden.
		/// </summary>
		private Message MessageInstance;
		private readonly MainViewData _mainViewData ;
		private readonly ProgressViewData _progressViewData;
		private MessageLog _messageLog;
		private WindowAbout _windowAbout;
		/// <summary>
		/// Subfolder of the user's temp path that KillTemp deletes recursively when the window
		/// closes.
		/// </summary>
		private const string Tempfolder = "IPSTEMP";

        /// <summary>
        /// Configured by SetTimer once loading finishes; each tick repeats web activation and the
        /// update check.
        /// </summary>
        private readonly DispatcherTimer _dispatcherTimer = new DispatcherTimer();
		private DownloadPoller _downloadPollerInstance;

		/// <summary>
		/// Poller events that arrive while _isWatching is false, keyed by order folder. A later
		/// event for the same folder overwrites the earlier status, so only the last status per
		/// folder is replayed by ProcessWatchedOrders; ResetWatchAsync discards them.
		/// </summary>
		private readonly ConcurrentDictionary<string, MeldaNiatatus> _storedOrders =
			new ConcurrentDictionary<string, MeldaNiatatus>();
		/// <summary>
		/// Replaced on every SetEvents call, which first detaches the handler from the previous
		/// instance so each order event is handled once.
		/// </summary>
		private ProcessOrder _processOrder;

		/// <summary>
		/// Holds the startup configuration problem text; when non-empty, LoadWindowAsync attempts a
		/// settings restore and shows this text with the result.
		/// </summary>
		private readonly string _configMessage;
		/// <summary>
		/// Starts false and changes only through SetIsWatchingAsync; it decides whether Added and
		/// Removed poller events are processed at once or stored, and mirrors the tree views'
		/// enabled state.
		/// </summary>
		private bool _isWatching;

		/// <summary>
		/// Sets the DataDirectory value before anything else reads it, wires the message notifier
		/// from the XAML resources and upgrades settings. An upgrade failure is appended to the
		/// config message rather than thrown, so the window still opens and LoadWindowAsync reports
		/// it.
		/// </summary>
		public MainWindow(string[] args, string message)
		{
			InitializeComponent();

			var dataDir =
				Path.Combine(
					Environment.GetFolderPath(
						Environment.SpecialFolder.CommonApplicationData), "GARVARENOrderManager");
			// Stored on the AppDomain so other code can read the shared data folder through
			// AppDomain.GetData instead of recomputing it.
			AppDomain.CurrentDomain.SetData( "DataDirectory", dataDir);

			var messageNotify = Resources["MessageNotify"] as MessageNotify;
			_progressViewData = Resources["ProgressViewData"] as ProgressViewData;

			// Set on the static MessageLog before any message is logged, so notifications raised
			// during loading reach the XAML notifier.
			MessageLog.MessageNotify = messageNotify;
			
			_configMessage = message;
			try
			{
				UpgradeProperties();
			}
			catch (Exception)
			{
				// Making the config message non-empty routes LoadWindowAsync into its
				// settings-restore branch.
				_configMessage += " Cannot upgrade settings";
			}

			_mainViewData = Resources["MainViewData"] as MainViewData;
			_mainViewData.SelectedOrderJob =Resources["SelectedOrderJob"] as SelectedOrderJob;
            // The cancel-print notification is handled by a static MainViewData method, so it does
            // not depend on the window instance.
            messageNotify.cancelPrint += MainViewData.MessageNotify_cancelPrint;
		}

		/// <summary>
		/// Configures the tray icon of the shared Message instance. Both the icon click and the
		/// balloon click only call Show, which is how the window returns after HideMe.
		/// </summary>
		private void SetMessage()
		{
			MessageInstance = Message.MessageInstance;
			MessageInstance.NotifyIcon1.BalloonTipTitle = Properties.Resources.MainWindow_MainWindow_Order_Manager;
			MessageInstance.NotifyIcon1.Text = Properties.Resources.MainWindow_MainWindow_Click_to_open_Order_Manager;
			MessageInstance.NotifyIcon1.Icon = Properties.Resources.print_icon;
			MessageInstance.NotifyIcon1.MouseClick += notifyIcon1_MouseClick;
			MessageInstance.NotifyIcon1.BalloonTipClicked += notifyIcon1_BalloonTipClicked;
			MessageInstance.NotifyIcon1.Visible = true;
		}

		
		/// <summary>
		/// FirstRun is true until this first pass, when ApplicationSettingsBase.Upgrade copies user
		/// settings forward from a previous version; clearing and saving the flag makes the upgrade
		/// run once.
		/// </summary>
		private static void UpgradeProperties()
		{
			if (Settings.Default.FirstRun)
			{
				Settings.Default.Upgrade();
				Settings.Default.FirstRun = false;
				Settings.Default.Save();
			}
		}
        /// <summary>
        /// Runs after the window handle exists, which placement restoration needs; an empty value
        /// keeps the default position, and any exception from a bad stored string is ignored.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e) 
        { 
            base.OnSourceInitialized(e); 
            // load persisted window placement from user settings 
            try
            {
	            var placement = Settings.Default.MainWindowPlacement;
	            if (!string.IsNullOrEmpty(placement))
	            {
		            WindowPlacement.SetPlacement(this, placement);
	            }
            }
            catch (Exception)
            {
	            //
            }
        } 


		/// <summary>
		/// Order matters: the log and tray icon must exist before LoadWindowAsync, because
		/// CompleteLoadingAsync may call HideMe. Sorting is applied after loading, and
		/// StartWatchAsync(true) comes last because it may keep retrying until the order folder is
		/// reachable.
		/// </summary>
		private async void Window_LoadedAsync(object sender, RoutedEventArgs e)
		{
			_messageLog = MessageLog.MessageLogInstance;
			SetMessage();
			await LoadWindowAsync();
			SetSort(Settings.Default.SortOrdersName, Settings.Default.SortOrdersAscending);
			await Updater.AppUpdater.CheckUpdatesAsync(true);
			await StartWatchAsync(true);
		}

		/// <summary>
		/// If WebGuid does not parse as a Guid, AppSettings.WebId keeps whatever value it already
		/// had; the same user, lab and version are then pushed to both the activation and logging
		/// components.
		/// </summary>
		private void SetAppSettings()
		{
			var winver = GetWinVer.WinVer();
			AppSettings.AppVersion = ActivateOmApi.GetAppVersion();

			if (Guid.TryParse(Settings.Default.WebGuid, out var guid))
			{
				AppSettings.WebId = guid;
			}

			WebUserActivate.SetUserData(Settings.Default.UserName, Settings.Default.LabName, Settings.Default.WebGuid,
				AppSettings.AppVersion);

			Logger.SetValues(AppSettings.WebId, Settings.Default.UserName, Settings.Default.LabName,
				AppSettings.AppVersion, winver);
		}

		/// <summary>
		/// Status text on MainViewData tracks each stage. A configuration error triggers a settings
		/// restore first, then identity setup, the output check, an optional data restore and
		/// CompleteLoadingAsync. The timer is started even if loading failed.
		/// </summary>
		private async Task LoadWindowAsync()
		{
			_mainViewData.UpdateMessage = "Checking config...";
			if (!string.IsNullOrEmpty(_configMessage))
			{
				_mainViewData.UpdateMessage = "Updating config...";
				// ReSharper disable once MethodSupportsCancellation
				await Dispatcher.InvokeAsync(() =>
				{
					string msg;
					try
					{
						// ReSharper disable once StringLiteralTypo
						BackupData.RestoreSettings(Settings.Default.UserName);
						msg = "Settings restored.";
					}
					catch (Exception)
					{
						msg = "Settings restore failed.";
					}
					MessageLog.MessageLogInstance.AddMessage(
						"Configuration Error", _configMessage + Environment.NewLine + msg, true);
					MessageBox.Show(this, _configMessage + Environment.NewLine + msg,
						"Configuration Error", MessageBoxButton.OK, MessageBoxImage.Warning);
				});
			}
			_mainViewData.UpdateMessage = "Loading...";
			SetAppSettings();
			_mainViewData.UpdateMessage = "Checking outputs...";

			// CheckOutputs returns a nullable bool: null closes the window and abandons loading,
			// false triggers the data-restore attempt, and true skips restoring.
			var outputsOk = await DbInfo.CheckOutputs(Upgrade.DataDirectory());
			if (!outputsOk.HasValue)
			{
				// Close raises Window_Closing, which performs the full shutdown sequence.
				Dispatcher.Invoke(Close);
				return;
			}

			if (outputsOk == false)
			{
				_mainViewData.UpdateMessage = "Checking restore...";
				try
				{
					await CheckRestoreAsync();
				}
				catch (Exception)
				{
					// A failed restore is not fatal; the user is told and loading continues with
					// whatever data is present.
					await MessageMain(
						$"Restore failed.{Environment.NewLine} continue with new data.", "Error", true);
				}
			}

			try
			{
				await CompleteLoadingAsync();
			}
			catch (System.IO.FileLoadException exfile)
			{
				// A FileLoadException gets its own fixed message; any other failure shows the
				// exception text. Both are logged under the same tag, and neither stops SetTimer
				// below.
				await Dispatcher.InvokeAsync(() =>
				{
					MessageBox.Show(this,
						$"A System file cannot be loaded.{Environment.NewLine} Cannot continue.", "Error");
				});
				MessageLog.MessageLogInstance.AddMessage(exfile, "FileLoad");
			}
			catch (Exception ex)
			{
				await Dispatcher.InvokeAsync(() => { MessageBox.Show(this, ex.Message, "Error"); });
				MessageLog.MessageLogInstance.AddMessage(ex, "FileLoad");
			}
			SetTimer();
		}

		/// <summary>
		/// TimeSpan(days, hours, minutes, seconds) with 2 as the first argument gives an interval
		/// of two days. Each call adds another Tick handler, so it is called once, at the end of
		/// LoadWindowAsync.
		/// </summary>
		private void SetTimer()
		{
			// ReSharper disable once InconsistentNaming
			const int _timerValue = 2;
			_dispatcherTimer.Interval = new TimeSpan(_timerValue, 0, 0, 0);
			_dispatcherTimer.Tick += dispatcherTimer_TickAsync;
			_dispatcherTimer.Start();
		}

		/// <summary>
		/// Removing each handler before adding it keeps a single subscription even though
		/// CompleteLoadingAsync, and so this method, runs again after a successful restore.
		/// </summary>
		private void SetEvents()
		{
			TreeViewPending.SelectedItemChanged -= _mainViewData.TreeView_SelectedItemChanged;
			TreeViewPending.SelectedItemChanged += _mainViewData.TreeView_SelectedItemChanged;
			TreeViewPrinted.SelectedItemChanged -= _mainViewData.TreeView_SelectedItemChanged;
			TreeViewPrinted.SelectedItemChanged += _mainViewData.TreeView_SelectedItemChanged;
			TabControlOrders.SelectionChanged -= _mainViewData.tabControlOrders_SelectionChanged;
			TabControlOrders.SelectionChanged += _mainViewData.tabControlOrders_SelectionChanged;
			if (_processOrder != null)
			{
				_processOrder.OrderAddedEvent -= _processOrder_OrderAddedEvent;
			}
			_processOrder = new ProcessOrder();
			_processOrder.OrderAddedEvent += _processOrder_OrderAddedEvent;
		}

		/// <summary>
		/// Handler for the current ProcessOrder. Cancellation is swallowed, and other exceptions
		/// propagate out of this async void method. ConfigureAwait(false) lets the handling
		/// continue off the UI thread.
		/// </summary>
		private async void _processOrder_OrderAddedEvent(object sender, ProcessYML.OrderEventArgs e)
		{
			try
			{
				await _processOrder_orderAddedEventAsync(e.isAdded, e.ralrenoOrder, e.showMessage).ConfigureAwait(false);
			}
			// ReSharper disable once EmptyGeneralCatchClause
			catch (TaskCanceledException)
			{
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Detaches from the previous poller before asking the factory for an instance built with
		/// the current ShowDays, so events are not received twice.
		/// </summary>
		private void GetDownloadPoller()
		{
			if (_downloadPollerInstance != null)
			{
				_downloadPollerInstance.OrderEvent -= DownloadPollerInstanceOrderEvent;
				_downloadPollerInstance.WatchEvent -= DownloadPollerInstanceWatchEvent;
			}
			_downloadPollerInstance = DownloadPoller.GetDownloadPollerInstance(Settings.Default.ShowDays);
			_downloadPollerInstance.OrderEvent += DownloadPollerInstanceOrderEvent;
			_downloadPollerInstance.WatchEvent += DownloadPollerInstanceWatchEvent;
		}

		/// <summary>
		/// Does nothing before GetDownloadPoller has created a poller, for example during a restore
		/// that runs before watching started.
		/// </summary>
		private async Task SetWatch(bool watch)
		{
			if (_downloadPollerInstance != null)
			{
				if (watch)
				{
					await _downloadPollerInstance.StartWatch();
				}
				else
				{
					await _downloadPollerInstance.StopWatch();
				}
			}
		}

		/// <summary>
		/// Uses the dispatcher of the calling thread and shows the box without an owner window; the
		/// error flag only picks the icon.
		/// </summary>
		private static async Task MessageMain(string message, string caption, bool error)
		{
			await Dispatcher.CurrentDispatcher.InvokeAsync(() =>
				MessageBox.Show(message, caption, MessageBoxButton.OK,
					error ? MessageBoxImage.Error : MessageBoxImage.Information));
		}

		/// <summary>
		/// Restores from the configured backup folder and the Personal folder, in that order; see
		/// GetBackupFolders.
		/// </summary>
		private async Task CheckRestoreAsync()
		{
			_mainViewData.UpdateMessage = "Restoring data...";

			var backupData = new BackupData(_progressViewData);

			var backupfolder = GetBackupFolders();
			
			await backupData.RestoreDataAsync(backupfolder);
		}

		/// <summary>
		/// Turns watching off for the duration of setup so poller events are stored, then checks
		/// outputs, settings and registration, checks free space and turns watching on again, which
		/// replays any stored events. The menu stays disabled until this runs to completion.
		/// </summary>
		private async Task CompleteLoadingAsync()
		{
			FormatValueGroups.Clear();

			// On the first load _isWatching is already false, so this returns at once; after a
			// restore it disables the tree views.
			await SetIsWatchingAsync(false);
			Output.CheckOutputs.RunCheckOutputConnections();
			RalrenoOrder.UseBusinessName = Settings.Default.UseBusinessName;
			_mainViewData.MenuEnabled = false;
			_mainViewData.IsExpanded = Settings.Default.IsExpanded;
			_mainViewData.UpdateMessage = "Checking settings...";

			var settingsMessages = await MainViewData.CheckSettings();

			if (!string.IsNullOrEmpty(settingsMessages))
			{
				MessageLog.MessageLogInstance.AddMessage(
					"Some settings are missing. You need to go to settings to add them.",
					settingsMessages, false);
			}

			SetEvents();
			_mainViewData.UpdateMessage = "Checking registration...";

			// ReSharper disable once MethodSupportsCancellation
			Dispatcher.InvokeAsync(async () =>
			{

				try
				{
					await CheckRegistrationAsync(Settings.Default.UserName,
						Settings.Default.Key, Settings.Default.LabName, AppSettings.AppVersion);
				}
				catch (Exception)
				{
					await MessageMain(
						"Activation error; try clicking Registration and activating again.", "Activation", true);
				}
			});

			await FileHelper.CheckFreeSpace();
			_mainViewData.UpdateMessage = "Start watching...";
			await SetIsWatchingAsync(true);
			IsEnabled = true;
			StaticLists.UseCategory = Settings.Default.UseCategories;
			_mainViewData.SetUpdateMessage("Checking");
			_mainViewData.MenuEnabled = true;
			// Hiding goes through the dispatcher because HideMe changes window visibility and the
			// tray icon.
			if (Settings.Default.Hide)
			{
				// ReSharper disable once MethodSupportsCancellation
				await Dispatcher.InvokeAsync(HideMe);
			}
		}

		/// <summary>
		/// e.Cancel is never set, so the window always closes. The handler then stops the timer,
		/// disposes the poller, tray icon and image tokens, saves settings, cleans the temp folder,
		/// copies the database and calls Shutdown after its awaits.
		/// </summary>
		private async void Window_Closing(object sender, CancelEventArgs e)
		{
			_dispatcherTimer.Stop();
			if (_downloadPollerInstance != null)
			{
				_downloadPollerInstance.OrderEvent -= DownloadPollerInstanceOrderEvent;
				_downloadPollerInstance.WatchEvent -= DownloadPollerInstanceWatchEvent;
				_downloadPollerInstance.Dispose();
			}
			Settings.Default.FirstRun = false;
			Settings.Default.Save();
			_dispatcherTimer.Stop();
			MessageInstance?.Dispose();
			AddImages.TokenSources?.Dispose();
			var count = 0;
			// Makes up to four delete attempts, sleeping one second after each failure on the UI
			// thread. If all four fail, closing is held for about four seconds before moving on.
			do
			{
				if (KillTemp())
				{
					break;
				}
				Thread.Sleep(1000);
				count++;
			} while (count < 4);

			try
			{
				IMinilab outputData = new MinilabData();
				// The database is copied to the data directory only when outputs are defined; any
				// failure is ignored so shutdown still happens.
				if (await outputData.IsThereOutputsAsync())
				{
					var localpath = Path.Combine(Upgrade.DataDirectory(), "OM2020a.db");
					
					await Upgrade.CopyDb2AppData(localpath);
				}
			}
			catch (Exception)
			{
				//
			}
			Application.Current.Shutdown();
		}

		/// <summary>
		/// GC.Collect runs first so objects still holding files in the temp folder can be collected
		/// before the recursive delete. Returns true when the folder is absent or was deleted, and
		/// false on any exception.
		/// </summary>
		private static bool KillTemp()
		{
			try
			{
				GC.Collect();
				var tempfolder = Path.Combine(Path.GetTempPath(), Tempfolder);
				if (Directory.Exists(tempfolder))
				{
					Directory.Delete(tempfolder, true);
				}
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		private void notifyIcon1_BalloonTipClicked(object sender, EventArgs e)
		{
			Show();
		}

		private void notifyIcon1_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			Show();
		}

		private async void _processOrder_orderAddedEvent(object sender, ProcessOrder.OrderEventEnum isAdded, RalrenoOrder ralrenoOrder, bool showMessage)
		{
			try
			{
				await _processOrder_orderAddedEventAsync(isAdded, ralrenoOrder, showMessage).ConfigureAwait(false);
			}
			// ReSharper disable once EmptyGeneralCatchClause
			catch (TaskCanceledException)
			{
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Branches on the event kind: an Added failure is logged as an alert naming the order,
		/// Removed failures are swallowed, and both render events refresh the view. Every branch
		/// ends by redisplaying details on the UI dispatcher.
		/// </summary>
		private async Task _processOrder_orderAddedEventAsync(ProcessOrder.OrderEventEnum orderEvent, RalrenoOrder ralrenoOrder,
			bool showMessage)
		{
			if (orderEvent == ProcessOrder.OrderEventEnum.Added)
			{
				try
				{
					await _mainViewData.ProcessAddedOrder(ralrenoOrder, showMessage);
				}
				catch (Exception)
				{
					MessageLog.MessageLogInstance.AddAlertMessage(
						"Process order error", "An order cannot be added " + ralrenoOrder.OrderNumber, true);
				}
			}
			else if (orderEvent == ProcessOrder.OrderEventEnum.Removed)
			{
				try
				{
					await ProcessRemovedOrder(ralrenoOrder);
				}
				catch (Exception)
				{
					//
				}
			}
			else if (orderEvent == ProcessOrder.OrderEventEnum.UnRendered)
			{
				MessageLog.MessageLogInstance.AddAlertMessage(ralrenoOrder.OrderNumber + " UnRendered",
					ralrenoOrder.OrderNumber + " UnRendered", false);
				await _mainViewData.RefreshViewAsync();
			}
			else if (orderEvent == ProcessOrder.OrderEventEnum.Rendered)
			{
				await _mainViewData.RefreshViewAsync();
			}

			await Dispatcher.InvokeAsync(async () => { await _mainViewData.DisplayDetailsAsync(false, true); });
		}

		private async Task ProcessRemovedOrder(RalrenoOrder ralrenoOrder)
		{
			// A null order has nothing to remove from the view.
			if (ralrenoOrder == null)
			{
				return;
			}
			try
			{
				// Removal runs on the tree view's dispatcher because the caller may be on a worker
				// thread after ConfigureAwait(false).
				await TreeViewPrinted.Dispatcher.InvokeAsync(() =>
				{
					_mainViewData.RemoveOrderAsync(ralrenoOrder);
				});
			}
			catch (Exception)
			{
				//
			}
		}

		/// <summary>
		/// The timer is stopped while activation and the update check run, so a slow call cannot
		/// overlap the next tick; finally restarts it even after an error.
		/// </summary>
		private async void dispatcherTimer_TickAsync(object sender, EventArgs e)
		{
			try
			{
				_dispatcherTimer.Stop();
				await WebActivate.WebActivation(this, AppSettings.AppVersion);
				await Updater.AppUpdater.CheckUpdatesAsync(true);
			}
			catch (Exception ex)
			{
				MessageLog.MessageLogInstance.AddMessage(ex, "Timer error");
			}
			finally
			{
				_dispatcherTimer.Start();
			}
		}

		/// <summary>
		/// Checks three cases in order. A set Expiry in the past deactivates even with a valid key,
		/// and MinValue or MaxValue both mean no expiry. Otherwise a non-empty user with a verified
		/// key is marked registered and web-activated; anything else is treated as unregistered.
		/// </summary>
		private async Task CheckRegistrationAsync(string username, string key, string labName, string version)
		{
			if (Settings.Default.Expiry != DateTime.MinValue &&
			    Settings.Default.Expiry !=DateTime.MaxValue && DateTime.Now>Settings.Default.Expiry)
			{
				Deactivate(
					"This application registration has expired and will not print orders.\r\nClick Registration on the menu to enter a registration code.");
			}
			else if (!string.IsNullOrEmpty(username) && User.VerifyUser(username, key))
			{
				Registration.Instance.IsRegistered = true;
				await WebActivate.WebActivation(this, username, labName, key, version);
			}
			else
			{
				var msg =
					"This application is not registered and will not print orders.\r\nClick Registration on the menu to enter a registration code.";
				Deactivate(msg);
			}
		}

		/// <summary>
		/// Marks the app unregistered while keeping registration enabled, so the user can enter a
		/// code, then logs the text and shows it modally.
		/// </summary>
		private void Deactivate(string msg)
		{
			Registration.Instance.IsRegistered = false;
			Registration.Instance.IsEnabled = true;
			// ReSharper disable once MethodSupportsCancellation
			Dispatcher.CurrentDispatcher.Invoke(() =>
			{
				MessageLog.MessageLogInstance.AddMessage(
					"Registration required",
					msg, false);
				MessageBox.Show(this, msg, "Registration required",
					MessageBoxButton.OK, MessageBoxImage.Asterisk);
			});
		}

		/// <summary>
		/// Clears the order collection first, so a null or empty list leaves the view empty.
		/// Watching and error reporting are paused during the bulk load and restored afterwards,
		/// which also replays stored events.
		/// </summary>
		private async Task LoadAllOrdersAsync(IList<string> folders)
		{
			OrderCollection.Clear();
			if (folders == null)
			{
				return;
			}

			if (!folders.Any())
			{
				// ReSharper disable once MethodSupportsCancellation
				return;
			}
			_mainViewData.MainCursor = Cursors.Wait;
			await SetIsWatchingAsync(false);
			_mainViewData.OrdersLoaded = false;
			Errors.ReportErrors = false;

			Progress<LoadProgressEventArgs> progress = null;
			var cancellationTokenSource = new CancellationTokenSource();
			
			// Progress and a cancel button appear only for large loads: 41 folders show the
			// progress panel, 40 load without it.
			if (folders.Count > 40)
			{
				progress = new Progress<LoadProgressEventArgs>();
				_progressViewData.UpgradeDescription = "Loading orders...";
				_progressViewData.ShowCancel = true;

				// The lambda captures this call's token source, so the cancel button cancels only
				// the load started here.
				_progressViewData.CancelClick += (sender, e) =>
				{
					cancellationTokenSource?.Cancel();
				};
				progress.ProgressChanged += Progress_ProgressChanged;
			}

			try
			{
				// ConfigureAwait(false) means the remaining statements, including the view-data
				// updates, may run on a pool thread.
				await ProcessOrder.ProcessAllOrdersAsync(folders, _downloadPollerInstance,
					cancellationTokenSource.Token, progress).ConfigureAwait(false);;
			}
			catch (OperationCanceledException)
			{
				// Cancelling is logged and the method goes on to restore the normal state like a
				// finished load.
				MessageLog.MessageLogInstance.AddMessage("", "Loading orders Canceled", true, "", false);
			}
			catch (Exception ex)
			{
				MessageLog.MessageLogInstance.AddMessage(ex, "Load orders error");
			}
			finally
			{
				if (progress != null) progress.ProgressChanged -= Progress_ProgressChanged;
			}
			_progressViewData.UpgradeDescription = null;
			_progressViewData.UpdateGridVisibility = Visibility.Collapsed;
			await SetIsWatchingAsync(true);
			Errors.ReportErrors = true;
			_mainViewData.OrdersLoaded = true;
			_mainViewData.MainCursor = Cursors.Arrow;
		}

		/// <summary>
		/// Progress&lt;T&gt; raises this on the context captured when it was created in
		/// LoadAllOrdersAsync, so view data is updated from there.
		/// </summary>
		private void Progress_ProgressChanged(object sender, LoadProgressEventArgs value)
		{
			_progressViewData.UpdateGridVisibility = Visibility.Visible;
			_progressViewData.UpgradeProgress = value.Progress;
			_progressViewData.UpgradeMessage = value.Item;
		}

		private async void MenuSettings_ClickAsync(object sender, RoutedEventArgs e)
		{
			try
			{
				await GetSettingsAsync();
				_mainViewData.SetUpdateMessage("Watching");
			}
			catch (Exception)
			{
				MessageBox.Show(
					"There was an error encountered while accessing settings, try again later. Try re-starting the application and try again",
					"Error", MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		/// <summary>
		/// Opens the sort dialog modally, offset 100 units from the main window; a positioning
		/// error is ignored and the dialog opens where it defaults.
		/// </summary>
		private void MenuSort_OnClick(object sender, RoutedEventArgs e)
		{
			var isAscending = Settings.Default.SortOrdersAscending;
			var sortWindow = new SortSettingWindow(Settings.Default.SortOrdersName, isAscending);
			sortWindow.OrderSortEvent += SortSettingWindow_OrderSortEvent;
			try
			{
				sortWindow.Top = Top + 100;
				sortWindow.Left = Left + 100;
			}
			catch (Exception) {}

			try
			{
				sortWindow.ShowDialog();
			}
			catch (Exception)
			{
				MessageBox.Show("An error encountered sorting", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
			}

		}

		private void SortSettingWindow_OrderSortEvent(object sender, OrderSort e)
		{
			// Applies the chosen field and direction to both tabs and records them in settings.
			SetSort(e.SortNameDate, e.IsAscending);
		}

		/// <summary>
		/// Copies values edited in the settings dialog from AppSettings into persisted Settings and
		/// saves once at the end. The ref flags are only raised, never cleared: the folder and
		/// business-name changes set both, categories and ShowDays set inputs only, and SortImages
		/// sets formats only.
		/// </summary>
		private void SaveAppSettings(ref bool inputsChanged, ref bool formatsChanged)
		{
			if (Settings.Default.RalrenoFolder != AppSettings.RalrenoFolder)
			{
				Settings.Default.RalrenoFolder = AppSettings.RalrenoFolder;
				inputsChanged = true;
				formatsChanged = true;
			}

			if (Settings.Default.AdobeCMM != AppSettings.AdobeCmm)
			{
				Settings.Default.AdobeCMM = AppSettings.AdobeCmm;
				// The colour-management choice takes effect immediately, not only after restart.
				ColorConvert.CmmSelect.SelectAdobe(Settings.Default.AdobeCMM);
			}

			if (Settings.Default.AutoPrint != AppSettings.AutoPrint)
			{
				Settings.Default.AutoPrint = AppSettings.AutoPrint;
			}

			if (Settings.Default.AutoPrintAll != AppSettings.AutoPrintAll)
			{
				Settings.Default.AutoPrintAll = AppSettings.AutoPrintAll;
			}

			// Written on every save: 1 unless AutoPrintBarcode is false.
			Settings.Default.AutoprintBarcode = AppSettings.AutoPrintBarcode != false ? (byte)1 : (byte)0;
			if (Settings.Default.AutoPrintPrints != AppSettings.AutoPrintPrints)
			{
				Settings.Default.AutoPrintPrints = AppSettings.AutoPrintPrints;
			}
			
			if (Settings.Default.AutoPrintOnline != AppSettings.AutoPrintOnline)
			{
				Settings.Default.AutoPrintOnline = AppSettings.AutoPrintOnline;
			}

			if (Settings.Default.AutoCloseOrders != AppSettings.AutoCloseOrders)
			{
				Settings.Default.AutoCloseOrders = AppSettings.AutoCloseOrders;
			}

			if (Settings.Default.UseCategories != AppSettings.UseCategories)
			{
				Settings.Default.UseCategories = AppSettings.UseCategories;
				StaticLists.UseCategory = AppSettings.UseCategories;
				inputsChanged = true;
			}

			if (Settings.Default.ShowDays != AppSettings.ShowDays)
			{
				Settings.Default.ShowDays = AppSettings.ShowDays;
				inputsChanged = true;
			}

			if (Settings.Default.LabName == null ||
			    Settings.Default.LabName != AppSettings.LabName)
			{
				Settings.Default.LabName = AppSettings.LabName;
			}

			if (Settings.Default.LogoUrl == null ||
			    Settings.Default.LogoUrl != AppSettings.LogoUrl)
			{
				Settings.Default.LogoUrl = AppSettings.LogoUrl;
			}

			if (Settings.Default.IsExpanded != AppSettings.IsExpanded)
			{
				Settings.Default.IsExpanded = AppSettings.IsExpanded;
				_mainViewData.IsExpanded = AppSettings.IsExpanded;
			}

			if (Settings.Default.HideNotFulfilled != AppSettings.HideNotFulfilled)
			{
				Settings.Default.HideNotFulfilled = AppSettings.HideNotFulfilled;
				_mainViewData.HideNotFulfilled = AppSettings.HideNotFulfilled;
			}


			if (Settings.Default.UseBusinessName != AppSettings.UseBusinessName)
			{
				// Cached format ids are cleared because business-name use changes how orders are
				// grouped into formats.
				FormatIDs.Clear();
				Settings.Default.UseBusinessName = AppSettings.UseBusinessName;
				RalrenoOrder.UseBusinessName = AppSettings.UseBusinessName;
				inputsChanged = true;
				formatsChanged = true;
			}

			// These values are copied unconditionally since no reload depends on them changing.
			Settings.Default.Hide = AppSettings.Hide;
			Settings.Default.MinilabBrand = AppSettings.MinilabBrand;
			Settings.Default.DefaultOutput = AppSettings.DefaultOutput;
			Settings.Default.LowResWarning = AppSettings.LowResWarning;
			if (Settings.Default.SortImages != (int)AppSettings.MinilabOption)
			{
				formatsChanged = true;
				Settings.Default.SortImages = (int)AppSettings.MinilabOption;
			}
			Settings.Default.CorrIncrement = AppSettings.CorrectionMode;
			Settings.Default.Save();
		}

		/// <summary>
		/// Shows the settings dialog modally with backup and restore wired only for its lifetime.
		/// After a restore it returns early, because the restore path already reloaded everything.
		/// Otherwise it merges the dialog's change flags with SaveAppSettings, backs up settings
		/// and applies changes through AdjustSettingsAsync.
		/// </summary>
		private async Task GetSettingsAsync()
		{
			Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
			{
				Cursor = Cursors.Wait;
			}));
			_mainViewData.EnablePrint();

			Settings.Default.Save();
			AppSettings.CategoriesChanged = false;
			AppSettings.BusinessChanged = false;

			var dSettings = new DSettings();
			dSettings.backup += DSettings_backup;
			dSettings.restore += DSettings_restore;
			
			_messageLog.AddMessage("", "", "Settings are being updated", false);
			try
			{
				dSettings.ShowDialog();
				_messageLog.AddMessage("Settings updated", MessageStatus.Ok);
			}
			catch  (Exception)
			{
				_messageLog.AddMessage("Settings error", MessageStatus.Error);
			}

			dSettings.backup -= DSettings_backup;
			dSettings.restore -= DSettings_restore;

			if (dSettings.IsRestore)
			{
				Cursor = Cursors.Arrow;
				return;
			}

			var useChanged = dSettings.InputsChanged;
			
			var formatChanged = dSettings.FormatsChanged;
			// Forcing outputs as changed means every non-restore settings session resets outputs,
			// and AdjustSettingsAsync turns that into a full order recheck.
			dSettings.OutputsChanged = true;

			SaveAppSettings(ref useChanged, ref formatChanged);
			
			try
			{
				// A failed settings backup is ignored so applying the new settings still proceeds.
				await SettingsUpdate.BackupSettings();
			}
			catch (Exception)
			{
				//
			}

			// A business change forces the same reload as changed inputs and formats and resets
			// the business codes held by ProcessOrder.
			if (AppSettings.BusinessChanged)
			{
				FormatIDs.Clear();
				formatChanged = true;
				useChanged = true;
				ProcessOrder.ResetBusinessCodes();
			}
			try
			{
				await AdjustSettingsAsync(dSettings.OutputsChanged, useChanged, 
					formatChanged).ConfigureAwait(false);;
				// When inputs changed, the old selection may refer to orders that were reloaded,
				// so it is cleared before details are redisplayed.
				if (useChanged)
				{
					_mainViewData.SelectedOrderJob.MeldaNiaelected = null;
					_mainViewData.SelectedOrderJob.RalrenoJobSelected = null;
				}
				await _mainViewData.DisplayDetailsAsync(true, true);
			}
			catch (Exception exerr)
			{
				MessageLog.MessageLogInstance.AddMessage(exerr, "Settings error");
				// ReSharper disable once MethodSupportsCancellation
				MessageBox.Show("Restart application to implement settings", "Settings",
					MessageBoxButton.OK, MessageBoxImage.Warning);
			}
			finally
			{
				Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
				{
					Cursor = Cursors.Arrow;
				}));
			}
		}

		/// <summary>
		/// Orders are rechecked after the restore attempt whether it succeeded or failed.
		/// </summary>
		private async void DSettings_restore(object sender, EventArgs e)
		{
			try
			{
				await dSettings_restoreAsync();
			}
			catch (Exception exerr)
			{
				MessageLog.MessageLogInstance.AddMessage(exerr, "Restore error");
				// ReSharper disable once MethodSupportsCancellation
				MessageBox.Show("There was an error encountered during data restore", "Error", MessageBoxButton.OK,
					MessageBoxImage.Hand);
			}
			// ReSharper disable once MethodSupportsCancellation
			await ProcessOrder.CheckOrdersAsync(true);
		}



		/// <summary>
		/// Watching is paused during the backup so poller events are stored and replayed
		/// afterwards, not processed mid-copy.
		/// </summary>
		private async void DSettings_backup(object sender, bool silent)
		{
			await SetIsWatchingAsync(false);
			// ReSharper disable once MethodSupportsCancellation
			await BackupData.BackupAsync(silent, GetBackupFolder(), _progressViewData).ConfigureAwait(false);
			await SetIsWatchingAsync(true);

		}

		/// <summary>
		/// Applies settings in dependency order: colour management first, then outputs, whose reset
		/// forces a format check, then a folder reload, and last an order recheck. Cursor changes
		/// go through Dispatcher.Invoke because callers may continue off the UI thread.
		/// </summary>
		private async Task AdjustSettingsAsync(bool outputschanged, bool inputsChanged, bool formatChanged)
		{
			if (Settings.Default.AdobeCMM)
			{
				CmmSelect.SelectAdobe();
			}
			else
			{
				CmmSelect.ResetCmm();
			}
			// ReSharper disable once MethodSupportsCancellation
			Dispatcher.Invoke(() =>
			{
				Cursor = Cursors.Wait;
			});
			// ReSharper disable once InvertIf
			if (outputschanged)
			{
				await outputSelection1.Reset().ConfigureAwait(false);;
				formatChanged = true;
			}

			if (inputsChanged)
			{
				// Reloading inputs pauses watching around StartWatchAsync(false), so events
				// arriving during the reload are stored and replayed afterwards.
				await SetIsWatchingAsync(false);
				await StartWatchAsync(false);
				await SetIsWatchingAsync(true);
			}

			if (formatChanged)
			{
				try
				{
					await ProcessOrder.CheckOrdersAsync(true).ConfigureAwait(false);
				}
				catch (Exception ex)
				{
					MessageLog.MessageLogInstance.AddMessage(ex, "Error encountered while checking orders");
				}
			}

			// ReSharper disable once MethodSupportsCancellation
			Dispatcher.Invoke(() =>
			{
				Cursor = Cursors.Arrow;
			});
		}

		private void MenuHide_Click(object sender, RoutedEventArgs e)
		{
			HideMe();
		}

		/// <summary>
		/// The window is hidden, not minimized, and a one-second balloon tells the user to click
		/// the tray icon, whose handlers call Show.
		/// </summary>
		private void HideMe()
		{
			MessageInstance.NotifyIcon1.Visible = true;
			MessageInstance.NotifyIcon1.BalloonTipText =
				Properties.Resources.MainWindow_MainWindow_Click_to_open_Order_Manager;
			MessageInstance.NotifyIcon1.ShowBalloonTip(1000);

			Visibility = Visibility.Hidden;

		}
		/// <summary>
		/// Placement is recorded only on this exit path and written to disk by the Settings.Save
		/// call in Window_Closing.
		/// </summary>
		private void MenuExit_Click(object sender, RoutedEventArgs e)
		{
			// persist window placement before exit 
			try
			{
				var placement = WindowPlacement.GetPlacement(this);
				Settings.Default.MainWindowPlacement = placement;
			}
			catch
			{
			}
			Close();
		}

		/// <summary>
		/// Failures opening the alerts window are ignored.
		/// </summary>
		private void MenuNotifications_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				var alerts = new Alerts();
				alerts.Show();
			}
			catch 
			{
				
			}
		}

		/// <summary>
		/// Variant that receives the dialog itself, which gets a wait cursor and is disabled before
		/// the restore runs; orders are rechecked afterwards either way.
		/// </summary>
		private async void dSettings_restore(DSettings _dSettings, bool pre)
		{
			_dSettings.Cursor = Cursors.Wait;
			_dSettings.IsEnabled = false;

			try
			{
				await dSettings_restoreAsync();
			}
			catch (Exception exerr)
			{
				MessageLog.MessageLogInstance.AddMessage(exerr, "Restore error");
				// ReSharper disable once MethodSupportsCancellation
				MessageBox.Show("There was an error encountered during data restore", "Error", MessageBoxButton.OK,
					MessageBoxImage.Hand);
			}
			await ProcessOrder.CheckOrdersAsync(true);
		}

		/// <summary>
		/// A failure finding backup folders is shown and the restore goes on with an empty list.
		/// The poller is stopped during the restore. Success resets outputs, reruns
		/// CompleteLoadingAsync and restarts watching with a full reset; SetWatch(true) runs in
		/// every case.
		/// </summary>
		private async Task dSettings_restoreAsync()
		{
			var backupFolders = new List<string>();
			List<string> backupfolder = null;
			try
			{
				backupfolder = GetBackupFolders();

			}
			catch (Exception)
			{
				// ReSharper disable once MethodSupportsCancellation
				MessageBox.Show("There was an error getting backup folders, try performing a backup first", 
					"Error", MessageBoxButton.OK, MessageBoxImage.Hand);
			}
			if (backupfolder != null)
			{
				backupFolders.AddRange(backupfolder);
			}
            

			await SetWatch(false);
			var backupData = new BackupData(_progressViewData);
			var success = false;
			var latestBackups = new List<BackupFileInfo>();
			try
			{
				latestBackups = Upgrade.GetLatestBackups(backupFolders);

			}
			catch (Exception stex)
			{
				MessageLog.MessageLogInstance.AddMessage(stex, "Settings getting folders error");
				// ReSharper disable once MethodSupportsCancellation
				MessageBox.Show("There was an error getting restore folders", "Error", MessageBoxButton.OK,
					MessageBoxImage.Hand);
			}

			try
			{
				
				success = await backupData.RestoreBackupAsync( latestBackups);

			}
			catch (Exception exerr)
			{
				MessageLog.MessageLogInstance.AddMessage(exerr, "Settings restore error");
				// ReSharper disable once MethodSupportsCancellation
				MessageBox.Show("There was an error encountered during data restore", "Error", MessageBoxButton.OK,
					MessageBoxImage.Hand);
			}

			if (success)
			{
				await outputSelection1.Reset();
				await CompleteLoadingAsync();
				await StartWatchAsync(true);
			}
			await SetWatch(true);

		}

		private async void dSettings_backup(object sender, bool silent)
		{
			await SetIsWatchingAsync(false);
			// ReSharper disable once MethodSupportsCancellation
			await BackupData.BackupAsync(silent,GetBackupFolder(), _progressViewData).ConfigureAwait(false);
			await SetIsWatchingAsync(true);
		}

		/// <summary>
		/// Returns the configured backup folder when it is not blank, otherwise the user's Personal
		/// folder.
		/// </summary>
		private static string GetBackupFolder()
		{
			string folder;
			if (!string.IsNullOrWhiteSpace(Settings.Default.BackupFolder))
			{
				folder = Settings.Default.BackupFolder;
			}
			else
			{
				folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			}

			return folder;
		}

		/// <summary>
		/// Lists the configured folder first and then the Personal folder. Distinct compares the
		/// strings exactly, so a configured path equal to the Personal path gives one entry.
		/// </summary>
		private static List<string> GetBackupFolders()
		{
			var folders = new List<string>();
			if (!string.IsNullOrWhiteSpace(Settings.Default.BackupFolder))
			{
				folders.Add(Settings.Default.BackupFolder);
			}

			var folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			folders.Add(folder);

			return folders.Distinct().ToList();
		}

		/// <summary>
		/// Returns early when the state is unchanged, so stored events are not replayed twice. The
		/// tree views are enabled or disabled through their dispatchers, and only the false-to-true
		/// transition replays stored events, e.g. three stored folders are processed as one batch.
		/// </summary>
		private async Task SetIsWatchingAsync(bool isWatching)
		{
			if (_isWatching == isWatching)
			{
				return;
			}
			_isWatching = isWatching;
			// ReSharper disable once MethodSupportsCancellation
			await TreeViewPrinted.Dispatcher.InvokeAsync(() => 
			{
				TreeViewPrinted.IsEnabled = _isWatching;
			});
			await TreeViewPending.Dispatcher.InvokeAsync(() => 
			{
				TreeViewPending.IsEnabled = _isWatching;
			});
			if (isWatching)
			{
				await ProcessWatchedOrders().ConfigureAwait(false);;
			}
		}

		/// <summary>
		/// Rechecks the order folder every 10 seconds, logging each attempt, and this loop has no
		/// retry limit. Watching starts only once the folder is set and reachable.
		/// </summary>
		private async Task StartWatchAsync(bool reset)
		{
			var check = await CheckWatchFolderAsync();
			while (!check)
			{
				_messageLog.AddMessage("", "Checking Ralreno order folder...", MessageStatus.Ok);
				await Task.Delay(10000);
				// ReSharper disable once MethodSupportsCancellation
				check = await CheckWatchFolderAsync();
			}

			await StartWatchAsync1(reset);
		}

		/// <summary>
		/// Returns false with a logged reason when the folder setting is empty or the directory
		/// check on it fails.
		/// </summary>
		private async Task<bool> CheckWatchFolderAsync()
		{
			if (string.IsNullOrEmpty(Settings.Default.RalrenoFolder))
			{
				_messageLog.AddMessage("", "Ralreno order folder is not set", MessageStatus.Error);
				return false;
			}

			if (!await FileHelper.DirectoryExistsAsync(Settings.Default.RalrenoFolder,4))
			{
				_messageLog.AddMessage("", "Ralreno order folder inaccessible", MessageStatus.Error);
				return false;
			}

			return true;
		}

		/// <summary>
		/// With reset false, the folders are reloaded whether or not ShowDays or the watch path differs
		/// from the poller's current values. The order collection is cleared in both cases.
		/// </summary>
		private async Task<bool> StartWatchAsync1(bool reset)
		{
			OrderCollection.Clear();
			GetDownloadPoller();
			if (reset)
			{
				await ResetWatchAsync(Settings.Default.RalrenoFolder, Settings.Default.ShowDays);
			}
			else if (_downloadPollerInstance.ShowDays != Settings.Default.ShowDays ||
			         _downloadPollerInstance.WatchPath != Settings.Default.RalrenoFolder)
			{
				await ResetWatchAsync(Settings.Default.RalrenoFolder,Settings.Default.ShowDays);
			}
			else
			{
				await ResetWatchAsync(Settings.Default.RalrenoFolder, Settings.Default.ShowDays);
			}
			return true;
		}

		/// <summary>
		/// Stops the poller and discards stored events and loaded orders before reloading, so
		/// nothing from the previous folder or day range survives.
		/// </summary>
		private async Task ResetWatchAsync(string path, int showDays)
		{
			await SetWatch(false);
			_storedOrders.Clear();
			OrderCollection.Clear();
			await LoadFoldersAsync(path, showDays).ConfigureAwait(false);;
		}

		/// <summary>
		/// A null folder list is logged, and LoadAllOrdersAsync then leaves the collection empty.
		/// The watcher is started afterwards in every case, even after a load error.
		/// </summary>
		private async Task LoadFoldersAsync(string path, int showDays)
		{
			var folderList = await _downloadPollerInstance.GetResetFolders(path, showDays);
			if (folderList == null)
			{
				MessageLog.MessageLogInstance.AddMessage("Load1 folders error", 
					"Error encountered while re-loading orders", true);
			}
            
			try
			{
				_mainViewData.UpdateMessage = "Loading orders from " + path + "...";
				await LoadAllOrdersAsync(folderList).ConfigureAwait(false);;
				_mainViewData.SetUpdateMessage("Watching");
			}
			catch (Exception ex)
			{
				MessageLog.MessageLogInstance.AddMessage(
					ex, "Error encountered while re-loading orders");
			}

			await _downloadPollerInstance.StartWatcher();
		}

		/// <summary>
		/// Added and Removed follow the watching gate: processed when watching, stored otherwise,
		/// and Added waits three seconds first. Rendered and UnRendered are always processed at
		/// once, and any other value is ignored.
		/// </summary>
		private async void DownloadPollerInstanceOrderEvent(object sender, Watcher.OrderEventArgs e)
		{
			switch (e.Dakisevent)
			{
				case MeldaNiatatus.Added:
					if (_isWatching)
					{
						await Task.Delay(3000);
						await _processOrder.ProcessNewOrderAsync(e.Dakisevent, e.Folder);
					}
					else
					{
						StoreWatchedOrder(e.Dakisevent, e.Folder);
					}
					break;
				case MeldaNiatatus.Removed:
					if (_isWatching)
					{
						await _processOrder.ProcessNewOrderAsync(e.Dakisevent, e.Folder);
					}
					else
					{
						StoreWatchedOrder(e.Dakisevent, e.Folder);
					}
					break;
				case MeldaNiatatus.Rendered:
					await _processOrder.ProcessNewOrderAsync(e.Dakisevent, e.Folder);
					break;
				case MeldaNiatatus.UnRendered:
					await _processOrder.ProcessNewOrderAsync(e.Dakisevent, e.Folder);
					break;
			}
		}

		/// <summary>
		/// Started turns watching on, which replays stored events, shows the folder with its day
		/// count and logs whether auto-print is on. The other states only update status text or the
		/// log.
		/// </summary>
		private async void DownloadPollerInstanceWatchEvent(object sender, WatchEventArgs e)
		{
			var days = e.Days;
			var watchEvent = e.WatchEvent;
			var folder = e.Folder;
			switch (watchEvent)
			{
				case WatchEventStatus.Cancelled:
					_mainViewData.UpdateMessage = "Cancelled: " + Settings.Default.RalrenoFolder;
					break;
				case WatchEventStatus.Stopped:
					_mainViewData.UpdateMessage = "Stopped: " + Settings.Default.RalrenoFolder;
					break;
				case WatchEventStatus.Started:
					await SetIsWatchingAsync(true);

					string autoPrintMsg;
					if (Settings.Default.AutoPrint)
					{
						autoPrintMsg = "Watch started; Orders WILL be printed automatically";
					}
					else
					{
						autoPrintMsg = "Watch started; Orders will NOT be printed automatically";
					}

					_mainViewData.UpdateMessage =
						$"Watching: {Settings.Default.RalrenoFolder} ({days} days)";
					_messageLog.AddMessage(autoPrintMsg, MessageStatus.Ok);
					break;
				case WatchEventStatus.NotStarted:
					_mainViewData.UpdateMessage = "NOT watching: " + Settings.Default.RalrenoFolder;
					_messageLog.AddMessage("Not Watching " + Settings.Default.RalrenoFolder +
					                       ": Folder not accessible",
						MessageStatus.Error);
					break;
				case WatchEventStatus.Error:
					MessageLog.MessageLogInstance.AddMessage("Watch Error " + folder,
						"Error encountered while watching files", true);
					break;
			}
		}

		/// <summary>
		/// Passes a snapshot copy of the stored events as a plain dictionary, then empties the
		/// store.
		/// </summary>
		private async Task ProcessWatchedOrders()
		{
			if (_storedOrders.Count > 0)
			{
				var x = _storedOrders.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
				await _processOrder.ProcessWatchedOrders(x);
				_storedOrders.Clear();
			}
		}

		private void StoreWatchedOrder(MeldaNiatatus dakisevent, string orderfolder)
		{
			// The update delegate returns the new status, so for example Added then Removed for
			// one folder leaves Removed.
			_storedOrders.AddOrUpdate(orderfolder, dakisevent, (key, newValue) => dakisevent);
		}

		/// <summary>
		/// The menu item is disabled while the dialog is open, so a second click cannot open
		/// another; it is re-enabled after success or failure.
		/// </summary>
		private async void MenuRegister_Click(object sender, RoutedEventArgs e)
		{
			MenuRegister.IsEnabled = false;
			try
			{
				var name = Settings.Default.UserUsed;
				await RegisterAsync(true, name, name);
			}
			catch (Exception)
			{
				// ReSharper disable once MethodSupportsCancellation
				MessageBox.Show("Action could not be performed", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
			}

			MenuRegister.IsEnabled = true;
		}

		private async void dSettings_activationchanged(object sender, EventArgs e)
		{
			try
			{
				// Activation is offered when either the user name or the web id is blank.
				var showActivate = string.IsNullOrWhiteSpace(Settings.Default.UserName) ||
				                   string.IsNullOrWhiteSpace(Settings.Default.WebGuid);

				await RegisterAsync(showActivate, true, Settings.Default.UserUsed);
			}
			catch (Exception)
			{
				// ReSharper disable once MethodSupportsCancellation
				MessageBox.Show("Action could not be performed", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		/// <summary>
		/// Shows the registration dialog modally and acts only when it returns true. A deactivation
		/// clears and saves the key and user name, then notifies the web service with the old name
		/// when WebGuid parses. Otherwise the new credentials are saved with LastDate reset to
		/// MinValue, then web-activated.
		/// </summary>
		private static async Task RegisterAsync(bool allowsave, bool showActivate, bool showReset)
		{
			var winRegister = new UserReg.WindowRegister(Settings.Default.UserName, Settings.Default.Key,
				allowsave, showActivate, showReset);

			var ret = winRegister.ShowDialog();
			if (ret == true)
			{
				if (winRegister.Deactivate)
				{
					var oldname = Settings.Default.UserName;
					Settings.Default.Key = null;
					Settings.Default.UserName = null;
					Settings.Default.Save();

					if (Guid.TryParse(Settings.Default.WebGuid, out var webid))
					{
						await WebActivate.DeactivateNow(oldname, webid,
							"Deactivated. You can re-activate later on this or another computer");
					}
					else
					{
						WebActivate.DeactivateNow("Deactivated. You can re-activate later on this or another computer");
					}
				}
				else
				{
					Settings.Default.LastDate = DateTime.MinValue;
					Settings.Default.UserName = winRegister.Username;
					Settings.Default.Key = winRegister.Key;
					var isreset = winRegister.IsReset ?? false;
					Settings.Default.Save();

					await WebActivate.WebActivation(
						winRegister.Username, Settings.Default.LabName, winRegister.Key, isreset,
						AppSettings.AppVersion);
				}
			}
		}

		private void MenuHelp_Click(object sender, RoutedEventArgs e)
		{
			GetWebSite.StartProcess(UrlAddress.OrderManagerHelp);
		}

		/// <summary>
		/// Activation changes made from the About window use the same handler as settings; the
		/// subscription is removed once the modal dialog closes.
		/// </summary>
		private void MenuAbout_Click(object sender, RoutedEventArgs e)
		{
			_windowAbout = new WindowAbout();
			_windowAbout.activationchanged += dSettings_activationchanged;
			_windowAbout.ShowDialog();
			_windowAbout.activationchanged -= dSettings_activationchanged;
			_windowAbout = null;
		}

		/// <summary>
		/// Items that are not RalrenoOrder keep the default Accepted value. Pending and Printed split
		/// orders by IsPrinted, so each order shows on exactly one tab.
		/// </summary>
		private void CollectionViewSourcePending_Filter(object sender, FilterEventArgs e)
		{
			// ReSharper disable once AsExpressionInsteadOfIsExpression
			var ralrenoOrder = e.Item as RalrenoOrder;
			if (ralrenoOrder == null)
			{
				return;
			}
			if (!ralrenoOrder.MeldaNiatatus.IsPrinted)
				e.Accepted = true;
			else
				e.Accepted = false;
		}

		private void CollectionViewSourcePrinted_Filter(object sender, FilterEventArgs e)
		{
			// ReSharper disable once AsExpressionInsteadOfIsExpression
			var ralrenoOrder = e.Item as RalrenoOrder;
			if (ralrenoOrder == null)
			{
				return;
			}
			if (ralrenoOrder.MeldaNiatatus.IsPrinted)
				e.Accepted = true;
			else
				e.Accepted = false;
		}

		private async void UCOutputDetails_OnremoveAsync(object sender, ActionEventArgs eventargs)
		{
			var ralrenoJob = eventargs.SelectedRalrenoJob;
			if (ralrenoJob == null)
			{
				return;
			}
			// The confirmation names the job and its minilab, with Yes as the default button.
			if (MessageBox.Show(this, "'" + ralrenoJob.Name + "' to " +
				ralrenoJob.JobChannel.MinilabName +
				Environment.NewLine + " Remove this output assignment?",
				"Remove", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) ==
				    MessageBoxResult.Yes)
			{
				// ReSharper disable once MethodSupportsCancellation
				await Dispatcher.CurrentDispatcher.InvokeAsync(async () =>
				{
					await _mainViewData.RemoveOutputAsync(ralrenoJob).ConfigureAwait(false);;
				});
			}
		}

		/// <summary>
		/// The clicked url is treated as a folder path and opened through the shell only when the
		/// directory check succeeds; a start failure is reported as a missing folder.
		/// </summary>
		private async void UCOutputDetails_Onclick(object sender, UrlClickEventArgs eventargs)
		{
			var cmd = eventargs.url;
			if (await FileHelper.DirectoryExistsAsync(cmd, 4))
			{
				try
				{
					if (!string.IsNullOrWhiteSpace(cmd))
						Process.Start(cmd);
				}
				catch (Exception)
				{
					MessageBox.Show("This folder cannot be found", "Folder",
						MessageBoxButton.OK, MessageBoxImage.Asterisk);
				}
			}
			else
			{
				MessageBox.Show("This folder does not exist", "Folder",
					MessageBoxButton.OK, MessageBoxImage.Asterisk);
			}
		}
		private async void MainWindow_OnKeyDownAsync(object sender, KeyEventArgs e)
		{
			await _mainViewData.MainWindow_OnKeyDownAsync(e);
		}

		/// <summary>
		/// Applies one sort description to both the Pending and Printed views, replacing any
		/// earlier one. The choice is stored in settings but saved only by a later Save call, such
		/// as the one in Window_Closing.
		/// </summary>
		private void SetSort(string sort, bool isAscending)
		{
			var direction = isAscending ? ListSortDirection.Ascending : ListSortDirection.Descending;
			// ReSharper disable once PossibleNullReferenceException
			// ReSharper disable once UsePatternMatching
			var collectionViewSourcePending =
				(CollectionViewSource) TabControlOrders.FindResource("CollectionViewSourcePending");
			collectionViewSourcePending.SortDescriptions.Clear();
			collectionViewSourcePending.SortDescriptions.Add(new SortDescription(sort, direction));
			// ReSharper disable once PossibleNullReferenceException
			// ReSharper disable once UsePatternMatching
			var collectionViewSourcePrinted =
				(CollectionViewSource) TabControlOrders.FindResource("CollectionViewSourcePrinted");
			collectionViewSourcePrinted.SortDescriptions.Clear();
			collectionViewSourcePrinted.SortDescriptions.Add(new SortDescription(sort, direction));
			Settings.Default.SortOrdersAscending = isAscending;
			Settings.Default.SortOrdersName = sort;
		}
	}
}
