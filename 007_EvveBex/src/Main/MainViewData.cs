/*
 * Acts as the WPF view model for the main order window, holding bindable flags, popup text, the
 * cursor and update message, and exposing Prism commands for assigning or removing a print
 * channel, cancelling a job, printing, marking orders printed, previewing and burning a CD. Tree
 * view and tab selection handlers fill SelectedOrderJob, then EnablePrint recomputes PrintEnabled,
 * CdEnabled and PrintedEnabled, whose setters requery the commands that depend on them. Printing
 * goes through PrintManage with the shared _printerStatusManage, and SetOrderPrinted then updates
 * the order's Printing flag and IsPrinted value. Incoming orders pass through ProcessAddedOrder
 * and AddOrderAsync, which may start automatic printing according to GetAutoprint. Digits typed on
 * the keyboard collect in a static buffer that Return uses to look up an order and optionally
 * print it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using BurnMediaWpf;
using CdUserControl.Annotations;
using EvveBex.Activation;
using EvveBex.Printing;
using EvveBex.ProcessYML;
using EvveBex.Properties;
using EvveBex.UserControls;
using EvveBex.Viewdata;
using MeldaNia;
using Prism.Commands;
using OMInterfaces;
using OMInterfaces.Enums;
using OMInterfaces.MinilabInterfaces;
using Notify;
using Output;
using OMPrintInterfaces;
using OMSqlite2020a;
using OutputData;
using UserReg;
using Settings = EvveBex.Properties.Settings;

namespace EvveBex.Main
{
	public sealed class MainViewData : INotifyPropertyChanged
	{
		private string _updateMessage;
		private bool _menuEnabled;
		private readonly MessageLog _messageLog = MessageLog.MessageLogInstance;
		private bool _isExpanded;
		/// <summary>
		/// Shared by every print call and cancellation in this class, including the static print
		/// and cancel entry points.
		/// </summary>
		private static IPrinterStatusManage _printerStatusManage = PrinterStatusManage.PrinterStatusManageInstance;
		/// <summary>
		/// Bound by the UI and filled from other threads, so every write here takes ThumbNailLock,
		/// the same lock that the constructor registers with WPF.
		/// </summary>
		public static readonly ObservableCollection<UcThumbnail> ImageThumbnails = new ObservableCollection<UcThumbnail>();
		private static readonly object ThumbNailLock = new object();
		/// <summary>
		/// Keyed by order number: an entry marks an order removed through RemoveOrderAsync, and
		/// ProcessAddedOrder consumes it so the order is not printed automatically when it comes
		/// back.
		/// </summary>
		private readonly ConcurrentDictionary<string, bool> _orderRemovedList = new ConcurrentDictionary<string, bool>();
		private bool _tabPendingSelected;
		private bool _tabPrintedSelected;
		private bool _hideNotFulfilled;
		private readonly AddImages _addimages;
		private static BurnMediaWpf.MainBurnWindow _burnMainBurnWindow;
		/// <summary>
		/// Set when an order is selected in the tree and cleared when a job is selected.
		/// </summary>
		private static RalrenoOrder _firstSelectedRalrenoOrder;
		/// <summary>
		/// Static, so the typed search text is shared by every instance; only
		/// MainWindow_OnKeyDownAsync changes it.
		/// </summary>
		private static readonly StringBuilder SearchBuilder = new StringBuilder();
		private Visibility _printedVisible;
		private bool _ordersLoaded;
		private bool _printedEnabled;

		private bool _printEnabled;
		private bool _cdEnabled;
		private static RalrenoOrder _reviewedRalrenoOrder;
		private Cursor _mainCursor;
		private bool _mainIsEnabled;
		private bool _treeviewPendingIsEnabled;
		private bool _treeviewPrintedIsEnabled;
		private bool _popupOpen;
		private string _popupText;
		private SelectedOrderJob _selectedOrderJob1;
		private bool _isPrintAll;
		/// <summary>
		/// Job whose images were last requested; SelectedRalrenoJobImages compares against it to
		/// skip a repeat load.
		/// </summary>
		private static RalrenoJob _selectedRalrenoJob;

		public MainViewData()
		{
			// Registering the lock lets WPF take it while reading the collection, so AddThumbNail
			// and ClearThumbNails can change it from worker threads.
			BindingOperations.EnableCollectionSynchronization(ImageThumbnails, ThumbNailLock);
			_addimages = AddImages.AddImagesInstance;
			// Each image update refreshes the detail panel and the enabled print state.
			_addimages.UpdateImages += _addimages_updateImages;
			MainIsEnabled = true;
			// Prism commands re-evaluate their CanExecute delegates only when
			// RaiseCanExecuteChanged is called, which the flag setters below and OnPrintAll do.
			AssignCommand = new DelegateCommand<object>(OnAssign);
			RemoveCommand = new DelegateCommand<object>(OnRemove, CanRemove);
			CancelCommand = new DelegateCommand<object>(OnCancel, CanCancel);
			PrintCommand = new DelegateCommand(OnPrint, CanPrint);
			PrintAllCommand = new DelegateCommand(OnPrintAll, CanPrintAll);
			PrintedCommand = new DelegateCommand(OnPrinted, CanPrinted);
			ReviewCommand = new DelegateCommand(OnReview, CanReview);
			CdCommand = new DelegateCommand(OnCd, CanCd);
			ReloadCommand = new DelegateCommand<object>(OnReload, CanReload);
		}
		private bool CanReload(object arg)
		{
			return true;
		}

		private async void OnReload(object obj)
		{
			// Only an order parameter triggers a reload; the order folder at its Path is processed
			// again and re-added to the collection.
			if (obj is RalrenoOrder o)
			{
				var path = o.Path;
				await AddOrderAsync(path);
			}
		}

		/// <summary>
		/// The CD command needs both flags, so switching either one off disables it.
		/// </summary>
		private bool CanCd()
		{
			if (!PrintEnabled)
			{
				return false;
			}

			return CdEnabled;
		}

		private void OnCd()
		{
			BurnCd();
		}

		private bool CanReview()
		{
			return PrintEnabled;
		}

		/// <summary>
		/// An order selection takes precedence over a job selection; the order overload copies its
		/// adjustments to every job.
		/// </summary>
		private void OnReview()
		{
			if (SelectedOrderJob.MeldaNiaelected != null)
			{
				ShowReview(SelectedOrderJob.MeldaNiaelected);
			}
			else if (SelectedOrderJob.RalrenoJobSelected != null)
			{
				ShowReview(SelectedOrderJob.RalrenoJobSelected);
			}
		}

		private bool CanPrinted()
		{
			return PrintedEnabled;
		}

		/// <summary>
		/// SetOrdersPrintedAsync reports failure through its result rather than throwing, so only
		/// the message box or a refresh follows here.
		/// </summary>
		private async void OnPrinted()
		{
			var result = await SetOrdersPrintedAsync();
			if (result)
			{
				await RefreshViewAsync();
			}
			else
			{
				MessageBox.Show("Cannot set order printed", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
		}

		public ICommand ReloadCommand { get; set; }			//	need to be public, otherwise will not work
		public ICommand AssignCommand { get; set; }			//	need to be public, otherwise will not work	
		public ICommand RemoveCommand { get; private set; }
		public ICommand CancelCommand { get; private set; }
		public ICommand PrintCommand { get; private set; }
		public ICommand PrintAllCommand { get; private set; }
		public ICommand PrintedCommand { get; private set; }
		public ICommand ReviewCommand { get; private set; }
		public ICommand CdCommand { get; set; }				//	need to be public, otherwise will not work
		public ObservableCollection<RalrenoOrder> Orders => OrderCollection.Orders;

		private bool CanPrint()
		{
			return PrintEnabled;
		}

		/// <summary>
		/// On the printed tab Print All stays off; otherwise it depends on there being at least one
		/// unprinted order whose status is exactly New.
		/// </summary>
		private bool CanPrintAll()
		{
			if (TabPrintedSelected)
				return false;
			else
				return AllPrintEnabled;
		}

		private async void OnPrint()
		{
			await PrintOneOrder();
		}

		/// <summary>
		/// No property setter covers AllPrintEnabled, so the command is requeried here after the
		/// pending orders have changed state.
		/// </summary>
		private async void OnPrintAll()
		{
			await PrintPendingOrders();
			((DelegateCommand)PrintAllCommand).RaiseCanExecuteChanged();
		}

		private bool IsPrintAll
		{
			get { return _isPrintAll; }
			set { _isPrintAll = value; }
		}

		private async void OnAssign(object args1)
		{
			// A direct cast, so the command parameter has to be an OutputSetting.
			var args = (OutputSetting)args1;
			var chanArgs = args.GetChannelEventArgs();

			await AssignChannelAsync(chanArgs.MlName, chanArgs.MlType, chanArgs.Channel,
				chanArgs.Option, chanArgs.indexprintId, chanArgs.indexPrintName).ConfigureAwait(false);

		}

		private bool CanRemove(object arg)
		{
			return true;
		}

		private async void OnRemove(object obj)
		{
			// RemoveOutputAsync is queued on the dispatcher of the thread that runs the command.
			if (obj is RalrenoJob selJob)
			{
				await Dispatcher.CurrentDispatcher.InvokeAsync(async () =>
				{
					await RemoveOutputAsync(selJob).ConfigureAwait(false);
				});
			}
		}

		private bool CanCancel(object arg)
		{
			return true;
		}

		/// <summary>
		/// Only a job that has an entry in PrintManage.printingJobTokens can be cancelled; its
		/// token is signalled and the status shown as Cancelling until the print code reacts.
		/// </summary>
		private void OnCancel(object obj)
		{
			if (obj is RalrenoJob selJob && PrintManage.printingJobTokens.ContainsKey(selJob))
			{
				PrintManage.printingJobTokens[selJob].Cancel();
				_printerStatusManage.SetJobStatus(selJob, "Cancelling.", SuccessStatus.Cancelling);
			}
		}

		/// <summary>
		/// Works on the selected orders of the pending list; the first exception stops the loop and
		/// yields false, leaving orders already handled marked printed.
		/// </summary>
		private async Task<bool> SetOrdersPrintedAsync()
		{
			try
			{
				var orders = OrderCollection.GetSelectedOrders(false);
				foreach (var order in orders)
				{
					if (order != null)
					{
						PrintEnabled = false;
						await SetOrderXmlPrintedAsync(order).ConfigureAwait(false);
					}
				}
				return true;

			}
			catch (Exception)
			{
				return false;
			}
		}

		public static void AddThumbNail(UcThumbnail thumbnail)
		{
			lock (ThumbNailLock)
			{
				ImageThumbnails.Add(thumbnail);
			}
		}
		public static void ClearThumbNails()
		{
			lock (ThumbNailLock)
			{
				ImageThumbnails.Clear();
			}
		}

		/// <summary>
		/// Read straight from AppSettings with no change notification.
		/// </summary>
		public bool IsPro
		{
			get { return AppSettings.IsPro; }
		}

		public bool HideNotFulfilled
		{
			get { return _hideNotFulfilled; }
			set
			{
				if (value == _hideNotFulfilled) return;
				_hideNotFulfilled = value;
				OnPropertyChanged(nameof(HideNotFulfilled));
			}
		}

		public bool IsExpanded
		{
			get { return _isExpanded; }
			set
			{
				if (value == _isExpanded) return;
				_isExpanded = value;
				OnPropertyChanged(nameof(IsExpanded));
			}
		}

		public bool MenuEnabled
		{
			get { return _menuEnabled; }
			set
			{
				if (value.Equals(_menuEnabled)) return;
				_menuEnabled = value;
				OnPropertyChanged(nameof(MenuEnabled));
			}
		}

		public string PopupText
		{
			get { return _popupText; }
			set
			{
				if (value == _popupText) return;
				_popupText = value;
				OnPropertyChanged(nameof(PopupText));
			}
		}

		public bool PopupOpen
		{
			get { return _popupOpen; }
			set
			{
				if (value == _popupOpen) return;
				_popupOpen = value;
				OnPropertyChanged(nameof(PopupOpen));
			}
		}
		/// <summary>
		/// For example, status "Watching" with a folder named Orders and ShowDays 7 gives
		/// "Watching: Orders (7 days)".
		/// </summary>
		public void SetUpdateMessage(string status)
		{
			UpdateMessage = $"{status}: {Settings.Default.RalrenoFolder} ({Settings.Default.ShowDays} days)";
		}

		public string UpdateMessage
		{
			get { return _updateMessage; }
			set
			{
				if (value == _updateMessage) return;
				_updateMessage = value;
				OnPropertyChanged(nameof(UpdateMessage));
			}
		}

		public Cursor MainCursor
		{
			get { return _mainCursor; }
			set
			{
				if (Equals(value, _mainCursor)) return;
				_mainCursor = value;
				OnPropertyChanged(nameof(MainCursor));
			}
		}

		public bool MainIsEnabled
		{
			get { return _mainIsEnabled; }
			set
			{
				if (value == _mainIsEnabled) return;
				_mainIsEnabled = value;
				OnPropertyChanged(nameof(MainIsEnabled));
			}
		}

		/// <summary>
		/// Private but still raises PropertyChanged; IsWatching switches it together with
		/// TreeviewPrintedIsEnabled.
		/// </summary>
		private bool TreeviewPendingIsEnabled
		{
			get { return _treeviewPendingIsEnabled; }
			set
			{
				if (value == _treeviewPendingIsEnabled) return;
				_treeviewPendingIsEnabled = value;
				OnPropertyChanged(nameof(TreeviewPendingIsEnabled));
			}
		}

		private bool TreeviewPrintedIsEnabled
		{
			get { return _treeviewPrintedIsEnabled; }
			set
			{
				if (value == _treeviewPrintedIsEnabled) return;
				_treeviewPrintedIsEnabled = value;
				OnPropertyChanged(nameof(TreeviewPrintedIsEnabled));
			}
		}


		/// <summary>
		/// Nothing happens unless a tab is selected and a job is selected on it; the tree views are
		/// disabled and the cursor set to Wait while the channel is assigned. Width and height
		/// default to 0 and are passed through as given.
		/// </summary>
		private async Task AssignChannelAsync(string mlName, string mlType, string channel, CheckOption option, Guid? indexprintId, string indexPrintName, double? width = 0, double? height = 0)
		{
			if (IsPrintedTabSelected == null)
				return;

			var ralrenoJob = OrderCollection.GetFirstSelectedJob(!TabPendingSelected);
			if (ralrenoJob == null)
				return;

			await IsWatching(false);
			MainCursor = Cursors.Wait;
			try
			{
				await ProcessOrder.AddJobPrintChannelAsync(ralrenoJob, mlName, mlType, channel, option, indexprintId,
					indexPrintName, width, height).ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				// The error is shown but the flow continues so that the print state is recomputed,
				// the tree views re-enabled and the cursor restored.
				MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}

			EnablePrint();

			await IsWatching(true);

			MainIsEnabled = true;
			MainCursor = Cursors.Arrow;
		}

		/// <summary>
		/// Both assignments are marshalled to the application dispatcher, so this can be awaited
		/// from code that resumed on a pool thread after ConfigureAwait(false).
		/// </summary>
		private async Task IsWatching(bool isWatching)
		{
			await Application.Current.Dispatcher.InvokeAsync(() =>
			{
				TreeviewPendingIsEnabled = isWatching;
			});
			await Application.Current.Dispatcher.InvokeAsync(() =>
			{
				TreeviewPrintedIsEnabled = isWatching;
			});
		}

		/// <summary>
		/// An order already Printing or Fulfilled, or with any job carrying HasMessage, is skipped.
		/// Otherwise GrayedOut is swapped for Printing before the print starts, and SetOrderPrinted
		/// runs after success or failure so the flags are settled either way.
		/// </summary>
		private async Task PrintSelectedOrderAsync(RalrenoOrder ralrenoOrder, bool clicked)
		{
			if (ralrenoOrder.MeldaNiatatus.OrderStatus.HasFlag(OrderChannelStatus.Printing) ||
				ralrenoOrder.MeldaNiatatus.OrderStatus.HasFlag(OrderChannelStatus.Fulfilled))
			{
				return;
			}

			if (ralrenoOrder.JobsinOrder.Any(p => p.JobStatusProperty.Status.HasFlag(OrderChannelStatus.HasMessage)))
				return;

			ralrenoOrder.RemoveStatusFlag(OrderChannelStatus.GrayedOut);
			ralrenoOrder.AddStatusFlag(OrderChannelStatus.Printing);
			try
			{
				await PrintManage.PrintSelectedOrderAsync(ralrenoOrder, _printerStatusManage, clicked).ConfigureAwait(false);
				RefreshJobs(ralrenoOrder.JobsinOrder);
			}
			catch (Exception ex)
			{
				// A failure is recorded against every job of the order rather than rethrown.
				_printerStatusManage.SetJobStatuses(ralrenoOrder.JobsinOrder, "Printing error", ex);
			}
			SetOrderPrinted(ralrenoOrder);
		}

		/// <summary>
		/// The first pass marks every order not already Printing as GrayedOut so the whole batch
		/// shows as queued; the second pass prints them one after another, swapping GrayedOut for
		/// Printing on each. Unlike PrintSelectedOrderAsync, no Fulfilled or HasMessage check is
		/// made here.
		/// </summary>
		private async Task PrintSelectedOrdersAsync(List<RalrenoOrder> orders, bool clicked)
		{
			PrintEnabled = false;

			var servOrders = OrderCollection.GetOrderList(orders);
			// Masking and comparing with the Printing bit keeps orders whose status has Printing
			// set, whatever other flags it carries, out of the batch. For example, an order with
			// status New is grayed out and printed, while one already Printing is left alone in
			// both passes.
			var selOrders = servOrders.Where(order => ((int)order.MeldaNiatatus.OrderStatus & (int)OrderChannelStatus.Printing) != (int)OrderChannelStatus.Printing);
			foreach (var ralrenoOrder in selOrders)
			{
				ralrenoOrder.MeldaNiatatus.OrderStatus |= OrderChannelStatus.GrayedOut;
			}

			foreach (var order in servOrders)
			{
				if (((int)order.MeldaNiatatus.OrderStatus & (int)OrderChannelStatus.Printing) != (int)OrderChannelStatus.Printing)
				{
					order.RemoveStatusFlag(OrderChannelStatus.GrayedOut);
					order.AddStatusFlag(OrderChannelStatus.Printing);
					try
					{
						await PrintManage.PrintSelectedOrderAsync(order, _printerStatusManage, clicked)
							.ConfigureAwait(false);
						RefreshJobs(order.JobsinOrder);
					}
					catch (Exception ex)
					{
						_printerStatusManage.SetJobStatuses(order.JobsinOrder, "Printing error", ex);
					}
					SetOrderPrinted(order);
				}
			}

		}

		/// <summary>
		/// Static event handler that cancels a printing job the same way OnCancel does, but without
		/// changing its shown status.
		/// </summary>
		public static void MessageNotify_cancelPrint(object sender, object ralrenoJob)
		{
			if (ralrenoJob is RalrenoJob job && PrintManage.printingJobTokens.ContainsKey(job))
				PrintManage.printingJobTokens[job].Cancel();
		}

		/// <summary>
		/// The print itself runs on a thread pool thread; awaiting this waits until PrintManage
		/// finishes the job.
		/// </summary>
		public static async Task PrintSelectedJobAsync(RalrenoJob ralrenoJob, bool clicked, bool jobIsCopy)
		{
			await Task.Run(async () =>
			{
				await PrintManage.PrintSelectedJobAsync1(ralrenoJob, _printerStatusManage, clicked, jobIsCopy);
			});
		}

		/// <summary>
		/// Jobs still active are left out of the IsPrinted test, and any Error keeps the Printing
		/// flag. For jobs [Printed, Error], IsPrinted becomes false, Printing stays set and the
		/// result is false.
		/// </summary>
		private static bool SetOrderPrinted(RalrenoOrder order)
		{
			// If every job is still active, the filtered sequence is empty and All returns true,
			// so IsPrinted is set to true.
			var jobs = order.JobsinOrder.Where(p => p.JobStatusProperty.PrintedSuccess != SuccessStatus.active);
			order.MeldaNiatatus.IsPrinted = jobs.All(p => p.JobStatusProperty.PrintedSuccess == SuccessStatus.Printed);
			if (order.JobsinOrder.All(p => p.JobStatusProperty.PrintedSuccess != SuccessStatus.Error))
			{
				order.RemoveStatusFlag(OrderChannelStatus.Printing);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Writes the currently selected job back to SelectedOrderJob when it is among the given
		/// jobs; otherwise the selection is left as it is.
		/// </summary>
		private void RefreshJobs(IList<RalrenoJob> ralrenoJobs)
		{
			var job = ralrenoJobs.FirstOrDefault(p => p == SelectedOrderJob.RalrenoJobSelected);
			if (job != null)
			{
				SelectedOrderJob.RalrenoJobSelected = job;
			}
		}
		private void RefreshJob(RalrenoJob ralrenoJob)
		{
			if (SelectedOrderJob.RalrenoJobSelected == ralrenoJob)
			{
				SelectedOrderJob.RalrenoJobSelected = ralrenoJob;
			}
		}


		/// <summary>
		/// Acts only on orders still in the collection: every job is marked Printed, the printed
		/// status is written to the order's XML, the order is closed when AutoCloseOrders is set,
		/// and the order is then flagged printed in the collection on the UI thread.
		/// </summary>
		private static async Task SetOrderXmlPrintedAsync(RalrenoOrder ralrenoOrder)
		{
			if (OrderCollection.Contains(ralrenoOrder))
			{
				foreach (var job in ralrenoOrder.JobsinOrder)
				{
					job.JobStatusProperty.PrintedSuccess = SuccessStatus.Printed;
				}
				await XmlPrintedStatus.SetXmlPrintedAsync(ralrenoOrder);

				if (Settings.Default.AutoCloseOrders)
				{
					ProcessOrder.SetClosed(ralrenoOrder.Path);
				}
				await Application.Current.Dispatcher.InvokeAsync(() =>
				{
					OrderCollection.SetIsPrinted(ralrenoOrder, true);
				});
			}
		}
		/// <summary>
		/// A single-job order is handled as a whole order; for larger orders only this job's status
		/// is written, with no auto close and no change to the collection.
		/// </summary>
		private static async Task SetOrderXmlPrintedAsync(RalrenoJob job)
		{
			if (job.RalrenoOrder.JobsinOrder.Count == 1)
			{
				await SetOrderXmlPrintedAsync(job.RalrenoOrder);
			}
			else
			{
				if (OrderCollection.GetOrdersList().Contains(job.RalrenoOrder))
					await XmlPrintedStatus.SetXmlPrintedAsync(job.RalrenoOrder.Path, job);
			}
		}
		/// <summary>
		/// Writes the job's status for its order path, but only while the order is in the
		/// collection.
		/// </summary>
		private static async Task SetOrderXmlNotPrintedAsync(RalrenoJob job)
		{
			if (OrderCollection.GetOrdersList().Contains(job.RalrenoOrder))
				await XmlPrintedStatus.SetXmlPrintedAsync(job.RalrenoOrder.Path, job);
		}

		/// <summary>
		/// True while a burn window exists and has not been disposed, so only one burn window is
		/// open at a time.
		/// </summary>
		private static bool IsCd
		{
			get
			{
				if (_burnMainBurnWindow == null)
					return false;
				if (_burnMainBurnWindow.IsDisposed)
					return false;
				return true;
			}
		}
		/// <summary>
		/// A new window needs an order selection, because CdImages and the customer name both read
		/// SelectedOrderJob.MeldaNiaelected; when a window is already open it is restored and
		/// brought forward instead.
		/// </summary>
		private void BurnCd()
		{
			if (!IsCd)
			{
				var images = CdImages();
				// CdImages returns null for a missing, unreadable or empty folder and an empty
				// array when no image matches, and both cases end here.
				if (images == null || !images.Any())
				{
					MessageBox.Show("No images to process", "Warning", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
					return;
				}

				try
				{
					_burnMainBurnWindow = new BurnMediaWpf.MainBurnWindow(images, Settings.Default.CdWriter,
						SelectedOrderJob.MeldaNiaelected.Customer.CustomerName, Settings.Default.CdEject);
					_burnMainBurnWindow.MediaWriteEvent += _burnMainBurnWindow_MediaWriteEvent;
					_burnMainBurnWindow.Show();
				}
				catch (Exception e)
				{
					MessageBox.Show("CD/DVD error, please try again", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
					MessageLog.MessageLogInstance.AddMessage(e, "CD/DVD error, please try again");
				}
			}
			else
			{
				if (_burnMainBurnWindow.WindowState == WindowState.Minimized)
				{
					_burnMainBurnWindow.WindowState = WindowState.Normal;
				}
				_burnMainBurnWindow.Activate();
			}
		}

		/// <summary>
		/// On closing, the chosen writer and eject option are kept in the in-memory settings and
		/// the handler detaches; any other event restores and activates the window.
		/// </summary>
		private void _burnMainBurnWindow_MediaWriteEvent(object sender, WriteMediaEventArgs writeMediaEventArgs)
		{
			if (writeMediaEventArgs.IsClosing)
			{
				Settings.Default.CdEject = writeMediaEventArgs.IsEject;
				Settings.Default.CdWriter = writeMediaEventArgs.CdWriter;
				_burnMainBurnWindow.MediaWriteEvent -= _burnMainBurnWindow_MediaWriteEvent;
				return;
			}

			if (_burnMainBurnWindow.WindowState == WindowState.Minimized)
			{
				_burnMainBurnWindow.WindowState = WindowState.Normal;
			}
			_burnMainBurnWindow.Activate();
		}

		private void _addimages_updateImages(object sender, EventArgs e)
		{
			// A new CancellationToken can never be cancelled, so this image load runs to
			// completion.
			CancellationToken ct = new CancellationToken();
			SelectedOrderJob.UpdateDetails();
			EnablePrint();
			if (sender is UcThumbnail thumbnail)
			{
				thumbnail.LoadImage(ct);
			}
		}

		public SelectedOrderJob SelectedOrderJob
		{
			get { return _selectedOrderJob1; }
			set
			{
				if (Equals(value, _selectedOrderJob1)) return;
				_selectedOrderJob1 = value;
				OnPropertyChanged(nameof(SelectedOrderJob));
			}
		}
		/// <summary>
		/// With no SelectedOrderJob this reports true; a selected job is checked before a selected
		/// order, and an empty or whitespace PreRenderedFile means not prerendered.
		/// </summary>
		public bool IsPreRendered
		{
			get
			{
				if (SelectedOrderJob == null)
					return true;

				if (SelectedOrderJob.RalrenoJobSelected != null)
					return !string.IsNullOrWhiteSpace(SelectedOrderJob.RalrenoJobSelected.RalrenoOrder.PreRenderedFile);

				if (SelectedOrderJob.MeldaNiaelected != null)
					return !string.IsNullOrWhiteSpace(SelectedOrderJob.MeldaNiaelected.PreRenderedFile);

				return false;

			}
		}

		public Visibility PrintedVisible
		{
			get { return _printedVisible; }
			set
			{
				if (_printedVisible != value)
				{
					_printedVisible = value;
					OnPropertyChanged(nameof(PrintedVisible));
				}
			}
		}

		public bool OrdersLoaded
		{
			get { return _ordersLoaded; }
			set
			{
				if (_ordersLoaded == value) return;
				_ordersLoaded = value;
				OnPropertyChanged(nameof(OrdersLoaded));
			}
		}
		/// <summary>
		/// Changing this requeries the Printed command, whose CanExecute returns it.
		/// </summary>
		private bool PrintedEnabled
		{
			get { return _printedEnabled; }
			set
			{
				if (_printedEnabled != value)
				{
					_printedEnabled = value;
					OnPropertyChanged(nameof(PrintedEnabled));
					((DelegateCommand)PrintedCommand).RaiseCanExecuteChanged();
				}
			}
		}
		/// <summary>
		/// Computed on each read with no notification; the status must equal New exactly, so New
		/// combined with any other flag does not count.
		/// </summary>
		private bool AllPrintEnabled
		{
			get
			{
				return OrderCollection.Orders.Any(p => !p.MeldaNiatatus.IsPrinted
				&& p.MeldaNiatatus.OrderStatus == OrderChannelStatus.New);

			}
		}
		/// <summary>
		/// The CD, Print and Review commands all read this flag, so each is requeried when it
		/// changes.
		/// </summary>
		private bool PrintEnabled
		{
			get { return _printEnabled; }
			set
			{
				if (_printEnabled == value) return;
				_printEnabled = value;
				OnPropertyChanged(nameof(PrintEnabled));
				((DelegateCommand)CdCommand).RaiseCanExecuteChanged();
				((DelegateCommand)PrintCommand).RaiseCanExecuteChanged();
				((DelegateCommand)ReviewCommand).RaiseCanExecuteChanged();
			}
		}
		private bool CdEnabled
		{
			get { return _cdEnabled; }
			set
			{
				if (_cdEnabled == value) return;
				_cdEnabled = value;
				OnPropertyChanged(nameof(CdEnabled));
				((DelegateCommand)CdCommand).RaiseCanExecuteChanged();
			}
		}
		/// <summary>
		/// Relies on the numeric order of OrderChannelStatus values, using less-than comparisons as
		/// thresholds. For an order: below HasMessage all three flags are on; from HasMessage up to
		/// below Printed only Printed is on, with CD also on unless AutoClose is set; from Printed
		/// up all are off. With nothing selected, no flag changes. RefreshViewAsync runs this on a
		/// pool thread, so the setters may raise notifications there.
		/// </summary>
		public void EnablePrint()
		{
			if (SelectedOrderJob?.MeldaNiaelected != null)
			{
				OrderChannelStatus order = SelectedOrderJob.MeldaNiaelected.MeldaNiatatus.OrderStatus;

				if (order < OrderChannelStatus.HasMessage)
				{
					PrintEnabled = true;
					CdEnabled = true;
					PrintedEnabled = true;
				}
				else
				{
					if (order < OrderChannelStatus.Printed)
					{
						PrintedEnabled = true;
						PrintEnabled = false;
						if (order.HasFlag(OrderChannelStatus.AutoClose))
						{
							CdEnabled = false;
						}
						else
						{
							CdEnabled = true;
						}

					}
					else
					{
						PrintedEnabled = false;
						CdEnabled = false;
						PrintEnabled = false;
					}

				}


			}
			//  one output
			else if (SelectedOrderJob != null && SelectedOrderJob.RalrenoJobSelected != null)
			{
				// Jobs whose channel MinilabType is "I" cannot be printed from here; only the
				// selection state is refreshed.
				if (SelectedOrderJob.RalrenoJobSelected.JobChannel.MinilabType == "I")
				{
					PrintEnabled = false;
					SelectedOrderJob.UpdateSelectionEnabled();
					return;
				}

				OrderChannelStatus order = SelectedOrderJob.RalrenoJobSelected.RalrenoOrder.MeldaNiatatus.OrderStatus;
				OrderChannelStatus job = SelectedOrderJob.RalrenoJobSelected.JobStatusProperty.Status;

				// A single job never enables CD or mark-as-printed.
				CdEnabled = false;
				PrintedEnabled = false;

				// A job below HasMessage in an order below GrayedOut can print; a job in a
				// grayed-out order falls through and can print only if its own status is exactly
				// New.
				if (job < OrderChannelStatus.HasMessage && order < OrderChannelStatus.GrayedOut)
				{
					PrintEnabled = true;
					SelectedOrderJob.UpdateSelectionEnabled();
					return;
				}

				if (job == OrderChannelStatus.New)
				{
					PrintEnabled = true;
				}
				else
					PrintEnabled = false;

				SelectedOrderJob.UpdateSelectionEnabled();
			}
		}

		/// <summary>
		/// Prerendered jobs cannot be previewed. The dialog is modal, and after it closes its
		/// adjustments are written back to this job; any exception is logged.
		/// </summary>
		private void ShowReview(RalrenoJob ralrenoJob)
		{
			if (ralrenoJob.IsPrerendered)
			{
				MessageBox.Show("Cannot preview prerendered files");
				return;
			}

			_reviewedRalrenoOrder = ralrenoJob.RalrenoOrder;
			var isSimplex = _reviewedRalrenoOrder.JobsinOrder.Count <= 1;

			var window = new WindowViewImage(ralrenoJob,
				_reviewedRalrenoOrder.OrderNumber,
				_reviewedRalrenoOrder.Path,
				Registration.Instance.IsRegistered,
				isSimplex,
				Settings.Default.LowResWarning,
				Settings.Default.CorrIncrement
				);

			try
			{
				window.ShowDialog();
				var localAdjusts = window.ViewImageData.Adjusts;
				window.ViewImageData.UpdateAdjustValues(ralrenoJob, localAdjusts);
			}
			catch (Exception ex)
			{
				MessageLog.MessageLogInstance.AddMessage(ex, "Preview has encountered an error");
			}
		}

		/// <summary>
		/// Refused with a message when any job is prerendered, and skipped silently when the order
		/// has HasMessage, Closed or PreRender set. After the dialog closes its adjustments are
		/// applied to every job, and on an exception the window is closed.
		/// </summary>
		private void ShowReview(RalrenoOrder ralrenoOrder)
		{
			if (ralrenoOrder.JobsinOrder.Any(p => p.IsPrerendered))
			{
				MessageBox.Show("Cannot preview prerendered files");
				return;
			}

			if (!ralrenoOrder.MeldaNiatatus.OrderStatus.HasFlag(OrderChannelStatus.HasMessage) &&
				 !ralrenoOrder.MeldaNiatatus.OrderStatus.HasFlag(OrderChannelStatus.Closed) &&
				 !ralrenoOrder.MeldaNiatatus.OrderStatus.HasFlag(OrderChannelStatus.PreRender)
				)
			{
				_reviewedRalrenoOrder = ralrenoOrder;
				var isSimplex = _reviewedRalrenoOrder.JobsinOrder.Count <= 1;
				var window = new WindowViewImage(ralrenoOrder,
					Registration.Instance.IsRegistered,
					isSimplex,
					Settings.Default.LowResWarning,
					Settings.Default.CorrIncrement
					);

				try
				{
					window.ShowDialog();
					var localAdjusts = window.ViewImageData.Adjusts;

					// The adjustments made in the dialog are copied to every job in the order.
					foreach (var job in ralrenoOrder.JobsinOrder)
					{
						window.ViewImageData.UpdateAdjustValues(job, localAdjusts);
					}
				}
				catch (Exception ex)
				{
					MessageLog.MessageLogInstance.AddMessage(ex, "Preview has encountered an error");
					window.Close();
				}
			}
		}

		/// <summary>
		/// Switching tabs switches off Print and Printed until a new selection runs EnablePrint;
		/// Print All is requeried here because its CanExecute reads the tab state.
		/// </summary>
		public bool TabPendingSelected
		{
			get { return _tabPendingSelected; }
			set
			{
				if (value == _tabPendingSelected) return;
				_tabPendingSelected = value;
				OnPropertyChanged(nameof(TabPendingSelected));
				PrintEnabled = false;
				PrintedEnabled = false;
				((DelegateCommand)PrintAllCommand).RaiseCanExecuteChanged();
			}
		}

		public bool TabPrintedSelected
		{
			get { return _tabPrintedSelected; }
			set
			{
				if (value == _tabPrintedSelected) return;
				_tabPrintedSelected = value;
				OnPropertyChanged(nameof(TabPrintedSelected));
				PrintEnabled = false;
				PrintedEnabled = false;
			}
		}

		/// <summary>
		/// Tri-state: the printed tab wins if both flags are set, and null means no tab is
		/// selected, which callers treat as a reason to do nothing.
		/// </summary>
		private bool? IsPrintedTabSelected
		{
			get
			{
				if (TabPrintedSelected)
					return true;

				if (TabPendingSelected)
					return false;

				return null;
			}
		}

		/// <summary>
		/// Either the left or the right key counts; the state is read at the moment of the call.
		/// </summary>
		private static bool IsCtrlPressed
		{
			get
			{
				if (Keyboard.IsKeyDown(Key.RightCtrl))
					return true;
				if (Keyboard.IsKeyDown(Key.LeftCtrl))
					return true;
				return false;
			}
		}

		private static bool IsShiftPressed
		{
			get
			{
				if (Keyboard.IsKeyDown(Key.RightShift))
					return true;
				if (Keyboard.IsKeyDown(Key.LeftShift))
					return true;
				return false;
			}
		}

		/// <summary>
		/// EnablePrint runs on the thread pool, so callers need not be on the UI thread.
		/// </summary>
		public async Task RefreshViewAsync()
		{
			await Task.Run(EnablePrint).ConfigureAwait(false);
		}

		/// <summary>
		/// The previous job loses its active mark before the new item is handled; exceptions from
		/// handling the new item are swallowed so the async void handler cannot crash the app.
		/// </summary>
		public async void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			if (e.OldValue is RalrenoJob ralrenoJob)
			{
				ralrenoJob.JobStatusProperty.isActive = false;
			}
			try
			{
				await TreeView_ItemChangedAsync(e.NewValue).ConfigureAwait(false);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Works on the order list of the current tab and does nothing when no tab is selected.
		/// </summary>
		private async Task TreeView_ItemChangedAsync(object newValue)
		{
			if (newValue == null)
				return;

			var isPrintedTabSelected = IsPrintedTabSelected;
			if (isPrintedTabSelected == null)
				return;

			var meldaNia = OrderCollection.GetOrdersList((bool)isPrintedTabSelected);

			RalrenoJob ralrenoJob = newValue as RalrenoJob;
			// Job selection: every order on the tab loses IsSelected, the job is marked active,
			// and its images are requested with resetImages true.
			if (ralrenoJob != null)
			{
				SelectedOrderJob.RalrenoJobSelected = ralrenoJob;
				_firstSelectedRalrenoOrder = null;
				foreach (var ralrenoOrder in meldaNia)
				{
					ralrenoOrder.MeldaNiatatus.IsSelected = false;
				}
				ralrenoJob.JobStatusProperty.isActive = true;
				EnablePrint();
				await DisplayDetailsAsync(false, true).ConfigureAwait(false);
				return;
			}

			// Any non-job item reaches here; an item that is not an order sets MeldaNiaelected to
			// null.
			var ralrenoOrder1 = newValue as RalrenoOrder;
			if (SelectedOrderJob != null)
			{
				SelectedOrderJob.MeldaNiaelected = ralrenoOrder1;
				foreach (var ralrenoOrder in meldaNia)
				{
					ralrenoOrder.MeldaNiatatus.IsSelected = false;
					foreach (var job in ralrenoOrder.JobsinOrder)
					{
						job.JobStatusProperty.isActive = false;
					}
				}

				// When the new item is an order, it becomes the first selected order in either
				// case; when it is not and nothing was stored before, the stored value stays null.
				if (_firstSelectedRalrenoOrder == null)
				{
					_firstSelectedRalrenoOrder = ralrenoOrder1;
				}
				if (ralrenoOrder1 != null)
				{
					ralrenoOrder1.MeldaNiatatus.IsSelected = true;
					_firstSelectedRalrenoOrder = ralrenoOrder1;
				}
			}
			// Details are refreshed without reloading images, then the print state is recomputed
			// for the new order.
			await DisplayDetailsAsync(false, false).ConfigureAwait(false);
			EnablePrint();
		}

		/// <summary>
		/// The pending tab takes its selection from the pending list and shows PrintedVisible; the
		/// printed tab uses the methods' default argument and hides it.
		/// </summary>
		public async void tabControlOrders_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			if (IsPrintedTabSelected != null)
			{
				if (!(bool)IsPrintedTabSelected)
				{
					SelectedOrderJob.MeldaNiaelected = OrderCollection.GetFirstSelectedOrder(false);
					SelectedOrderJob.RalrenoJobSelected = OrderCollection.GetFirstSelectedJob(false);
					PrintedVisible = Visibility.Visible;
				}
				else
				{
					SelectedOrderJob.MeldaNiaelected = OrderCollection.GetFirstSelectedOrder();
					SelectedOrderJob.RalrenoJobSelected = OrderCollection.GetFirstSelectedJob();
					PrintedVisible = Visibility.Hidden;
				}
			}
			await DisplayDetailsAsync(false, true).ConfigureAwait(false);
			EnablePrint();
		}
		/// <summary>
		/// An order selection clears the selected job for image purposes without loading any
		/// images, and the given reset flags are not used for it; a job selection goes to the job
		/// overload; no SelectedOrderJob loads images for no job.
		/// </summary>
		public async Task DisplayDetailsAsync(bool reset, bool resetImages)
		{
			if (SelectedOrderJob != null)
			{
				if (SelectedOrderJob.MeldaNiaelected != null)
				{
					await SelectedRalrenoJobImages(null, true, false);
				}
				else
				{
					var job = SelectedOrderJob?.RalrenoJobSelected;
					if (job != null)
					{
						await DisplayDetailsAsync(job, reset, resetImages).ConfigureAwait(false);
					}
				}
			}
			else
				await SelectedRalrenoJobImages(null, true, true);
		}
		/// <summary>
		/// While the order is Printing or GrayedOut, or the job is already Printed, images are
		/// requested for no job instead of this one.
		/// </summary>
		private async Task DisplayDetailsAsync(RalrenoJob ralrenoJob, bool reset,
			bool resetImages)
		{
			var order = ralrenoJob.RalrenoOrder;

			if (order == null)
			{
				return;
			}
			if (order.MeldaNiatatus.OrderStatus.HasFlag(OrderChannelStatus.Printing) || order.MeldaNiatatus.OrderStatus.HasFlag(OrderChannelStatus.GrayedOut) || ralrenoJob.JobStatusProperty.Status.HasFlag(OrderChannelStatus.Printed))
			{
				await SelectedRalrenoJobImages(null, true, resetImages);
			}
			else
			{
				await SelectedRalrenoJobImages(ralrenoJob, reset, resetImages);
			}
		}
		/// <summary>
		/// The job is recorded even when resetImages is false. For example, a call with job A and
		/// resetImages false stores A without loading; a later call with A, reset false and
		/// resetImages true then returns early without loading.
		/// </summary>
		private async Task SelectedRalrenoJobImages(RalrenoJob ralrenoJob, bool reset, bool
			resetImages)
		{
			if (_selectedRalrenoJob == ralrenoJob && !reset)
			{
				return;
			}
			_selectedRalrenoJob = ralrenoJob;
			if (!resetImages)
				return;
			await _addimages.LoadImagesAsync(_selectedRalrenoJob).ConfigureAwait(false);
		}

		/// <summary>
		/// ContinueWith runs after processing; t.Result rethrows a processing failure wrapped in an
		/// AggregateException, and Unwrap makes the await also wait for CheckOrderAsync, so either
		/// failure reaches the catch. A null order adds nothing.
		/// </summary>
		private async Task AddOrderAsync(string path)
		{
			try
			{
				await ProcessOrder.ProcessOneOrderAsync(path).ContinueWith(async t =>
				{
					var order = t.Result;
					if (order != null)
					{
						OrderCollection.AddOrder(order);
						await ProcessOrder.CheckOrderAsync(order);
					}
				}).Unwrap().ConfigureAwait(false);
			}
			catch (Exception)
			{
				MessageBox.Show("Error encountered while reloading order", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
		}

		/// <summary>
		/// Already printed orders are added without printing; an order recorded as removed has its
		/// entry consumed and IsPrinted reset to false, and is also added without automatic
		/// printing.
		/// </summary>
		public async Task ProcessAddedOrder(RalrenoOrder ralrenoOrder, bool showMessage)
		{
			if (ralrenoOrder.MeldaNiatatus.IsPrinted)
			{
				await AddOrderAsync(ralrenoOrder, showMessage, true);
				return;
			}

			var dontPrint = false;

			if (_orderRemovedList.ContainsKey(ralrenoOrder.OrderNumber))
			{
				dontPrint = true;
				ralrenoOrder.MeldaNiatatus.IsPrinted = false;
				_orderRemovedList.TryRemove(ralrenoOrder.OrderNumber, out _);
			}
			await AddOrderAsync(ralrenoOrder, showMessage, dontPrint);
		}
		/// <summary>
		/// Records the order number and its IsPrinted value before removal so ProcessAddedOrder can
		/// recognise the order if it returns, and clears the order selection if it pointed at this
		/// order.
		/// </summary>
		public void RemoveOrderAsync(RalrenoOrder ralrenoOrder)
		{
			if (ralrenoOrder == null)
				return;

			_orderRemovedList.AddOrUpdate(ralrenoOrder.OrderNumber, ralrenoOrder.MeldaNiatatus.IsPrinted,
				(key, newValue) => ralrenoOrder.MeldaNiatatus.IsPrinted);

			if (SelectedOrderJob.MeldaNiaelected == ralrenoOrder)
			{
				SelectedOrderJob.MeldaNiaelected = null;
			}

			if (ralrenoOrder.OrderNumber != null)
			{
				_orderRemovedList.AddOrUpdate(ralrenoOrder.OrderNumber, ralrenoOrder.MeldaNiatatus.IsPrinted,
					(key, newValue) => ralrenoOrder.MeldaNiatatus.IsPrinted);
			}

			OrderCollection.RemoveOrder(ralrenoOrder);
			MessageLog.MessageLogInstance.AddAlertMessage("Removed", ralrenoOrder.OrderNumber + " Removed");
		}

		/// <summary>
		/// After ProcessOrder.AddOrderAsync, a printed order only refreshes the view; otherwise a
		/// Received alert is logged if requested, and the order is printed automatically unless
		/// dontPrint is set or GetAutoprint refuses.
		/// </summary>
		private async Task AddOrderAsync(RalrenoOrder ord, bool showmessage, bool dontPrint)
		{
			await ProcessOrder.AddOrderAsync(ord);
			if (ord.MeldaNiatatus.IsPrinted)
			{
				await RefreshViewAsync();
				return;
			}

			if (showmessage)
			{
				MessageLog.MessageLogInstance.AddAlertMessage(ord.OrderNumber + " Received",
					ord.OrderNumber + " Received");
			}

			if (dontPrint)
			{
				await RefreshViewAsync();
				return;
			}

			if (GetAutoprint(ord))
			{
				await PrintSelectedOrderAsync(ord, false);
			}
			else
				await RefreshViewAsync();
		}

		/// <summary>
		/// The first four checks must all pass, and AutoPrintAll then prints everything. Otherwise,
		/// a print order that is not a photo gift, with AutoPrintPrints on, prints when its channel
		/// is "kiosk" in any case, paid or not, or when it has been paid. Photo gifts, and print
		/// orders with AutoPrintPrints off, print only with AutoPrintOnline on and BeenPaid true.
		/// </summary>
		private static bool GetAutoprint(RalrenoOrder ralrenoOrder)
		{
			if (!Registration.Instance.IsRegistered)
			{
				return false;
			}

			if (!Settings.Default.AutoPrint)
			{
				return false;
			}

			if (ralrenoOrder.MeldaNiatatus.IsPrinted)
			{
				return false;
			}
			if (ralrenoOrder.MeldaNiatatus.OrderStatus != OrderChannelStatus.New)
			{
				return false;
			}
			if (Settings.Default.AutoPrintAll)
			{
				return true;
			}

			if (!ralrenoOrder.IsPhotoGift && Settings.Default.AutoPrintPrints)
			{
				if (ralrenoOrder.Channel.ToLower()=="kiosk" || ralrenoOrder.BeenPaid)
				{
					return true;
				}
			}
			else if (Settings.Default.AutoPrintOnline && ralrenoOrder.BeenPaid)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Covers only the registration and AutoPrint checks of GetAutoprint.
		/// </summary>
		private static bool IsAutoprint()
		{
			if (!Registration.Instance.IsRegistered)
			{
				return false;
			}

			if (!Settings.Default.AutoPrint)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Selected orders on the current tab are printed as a batch on the thread pool; without an
		/// order selection the first selected job is printed alone after the user confirms in a
		/// dialog.
		/// </summary>
		private async Task PrintOneOrder()
		{
			var isPrintedTabSelected = IsPrintedTabSelected;
			if (isPrintedTabSelected == null)
				return;

			var orders = OrderCollection.GetSelectedOrders((bool)isPrintedTabSelected);
			if (orders.Count > 0)
			{
				try
				{
					await Task.Run(async () =>
					{
						await PrintSelectedOrdersAsync(orders, true);
					}).ConfigureAwait(false);
				}
				catch (Exception e)
				{
					_messageLog.AddMessage("", "Printing error (P-12607)", e);
				}
			}
			else
			{
				var job = OrderCollection.GetFirstSelectedJob((bool)isPrintedTabSelected);
				if (job != null)
				{
					var ord = job.RalrenoOrder;
					if (ord == null)
					{
						// The cursor and tree views are restored before leaving, because no print
						// runs for a job without an order.
						MainCursor = Cursors.Arrow;
						await IsWatching(true);
						return;
					}
					var result = MessageBox.Show($"{job.Name}{Environment.NewLine}Print this item only?", "Print selection", MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.OK);
					if (result == MessageBoxResult.OK)
					{
						// Image loading is cancelled before the job is sent to print.
						AddImages.CancelAddImages();
						PrintEnabled = false;
						try
						{
							await PrintSelectedJobAsync(job, true, false);
							RefreshJob(job);
							SelectedOrderJob.RalrenoJobSelected = job;
						}
						catch (Exception e)
						{
							_messageLog.AddMessage(ord.OrderNumber, "Printing error (P-12639)", e);
						}
					}
				}
			}
		}
		//  called by print all

		private async Task PrintPendingOrders()
		{
			// ToList takes a snapshot with the same filter as AllPrintEnabled, so status changes
			// made while printing do not alter the set; orders are printed one after another.
			var selOrders = OrderCollection.Orders.Where(p => !p.MeldaNiatatus.IsPrinted && p.MeldaNiatatus.OrderStatus == OrderChannelStatus.New).ToList();
			foreach (var order in selOrders)
			{
				await PrintSelectedOrderAsync(order, false);
			}
		}

		/// <summary>
		/// Collects top-level files from the order's OriginalPath, skipping hidden, system and
		/// directory entries, and keeps only .jpg, .jpeg and .png in any letter case.
		/// </summary>
		private string[] CdImages()
		{
			var path = SelectedOrderJob.MeldaNiaelected.OriginalPath;
			if (!Directory.Exists(path))
				return null;

			var list = new List<string>();

			var dirInfo = new DirectoryInfo(path);
			FileSystemInfo[] fileSystemInfos;
			try
			{
				fileSystemInfos = dirInfo.GetFileSystemInfos("*.*", SearchOption.TopDirectoryOnly);
			}
			catch (Exception)
			{
				return null;
			}

			if (!fileSystemInfos.Any())
				return null;

			foreach (var fileSystemInfo in fileSystemInfos)
			{
				if (fileSystemInfo.Attributes.HasFlag(FileAttributes.Hidden))
					continue;
				if (fileSystemInfo.Attributes.HasFlag(FileAttributes.System))
					continue;
				if (fileSystemInfo.Attributes.HasFlag(FileAttributes.Directory))
					continue;

				var ext = fileSystemInfo.Extension.ToLower();
				if (ext != ".jpg" && ext != ".jpeg" && ext != ".png")
					continue;

				list.Add(fileSystemInfo.FullName);
			}

			return list.ToArray();
		}

		/// <summary>
		/// Matches against the full order list, trying order number, then kiosk order ID, then
		/// transaction ID, and takes the first hit of the first field that matches. A hit becomes
		/// the sole selection, its tab is switched to, and it goes through the normal item-change
		/// path.
		/// </summary>
		private async Task<RalrenoOrder> SearchOrderAsync(string orderData)
		{
			var meldaNia = OrderCollection.GetOrdersList();

			//	search by order number
			var orderSelected = meldaNia.Where(p => p.OrderNumber == orderData).FirstOrDefault();
			// search by kiosk order ID
			if (orderSelected == null)
				orderSelected = meldaNia.Where(p => p.KioskOrderId == orderData).FirstOrDefault();
			//  search by transaction ID
			if (orderSelected == null)
				orderSelected = meldaNia.Where(p => p.TransactionId == orderData).FirstOrDefault();

			//  not found
			if (orderSelected == null)
				return null;


			OrderCollection.UnselectOrders();

			SelectedOrderJob.MeldaNiaelected = orderSelected;

			if (orderSelected.MeldaNiatatus.IsPrinted)
				TabPrintedSelected = true;
			else
				TabPendingSelected = true;

			await TreeView_ItemChangedAsync(orderSelected);

			orderSelected.SelectedOrderJobStatus.IsActive = true;
			return orderSelected;

		}

		/// <summary>
		/// Ignored while output selection is enabled. Only the top-row digit keys add to the search
		/// text; Escape clears it and Delete or Back removes the last digit. For example, typing 1,
		/// 2, Back, 3 leaves "13" and shows "Order search  13".
		/// </summary>
		public async Task MainWindow_OnKeyDownAsync(KeyEventArgs e)
		{
			if (SelectedOrderJob.OutputSelectionEnabled)
				return;

			if (e.Key == Key.Return)
			{
				// On no match the message stays for 1.5 seconds before the popup closes and the
				// text is cleared; on a match the popup closes and the order prints if
				// AutoprintBarcode is above zero.
				var result = await SearchOrderAsync(SearchBuilder.ToString());
				if (result == null)
				{
					PopupText = "Not found: " + SearchBuilder.ToString();
					await Task.Delay(1500);
					PopupOpen = false;
					SearchBuilder.Clear();
					return;
				}
				else
				{
					PopupText = null;
					PopupOpen = false;
					SearchBuilder.Clear();
					if (Settings.Default.AutoprintBarcode > 0)  //  Yes and Yes(all)
					{
						await PrintSelectedOrderAsync(result, true);
					}
				}
			}
			else
			{
				if (e.Key == Key.Escape)
				{
					SearchBuilder.Clear();
				}

				else if (e.Key == Key.Delete || e.Key == Key.Back)
				{
					if (SearchBuilder.Length > 0)
						SearchBuilder.Remove(SearchBuilder.Length - 1, 1);
				}

				else if (e.Key >= Key.D0 && e.Key <= Key.D9)
				{
					switch (e.Key)
					{
						case Key.D0:
							SearchBuilder.Append("0");
							break;
						case Key.D1:
							SearchBuilder.Append("1");
							break;
						case Key.D2:
							SearchBuilder.Append("2");
							break;
						case Key.D3:
							SearchBuilder.Append("3");
							break;
						case Key.D4:
							SearchBuilder.Append("4");
							break;
						case Key.D5:
							SearchBuilder.Append("5");
							break;
						case Key.D6:
							SearchBuilder.Append("6");
							break;
						case Key.D7:
							SearchBuilder.Append("7");
							break;
						case Key.D8:
							SearchBuilder.Append("8");
							break;
						case Key.D9:
							SearchBuilder.Append("9");
							break;
					}
				}

				if (SearchBuilder.Length > 0)
				{
					PopupText = "Order search  " + SearchBuilder.ToString();
					PopupOpen = true;
				}
				else
				{
					PopupText = null;
					PopupOpen = false;
				}
			}
		}

		/// <summary>
		/// Both symbols are chosen once, on first read, from the OS major version; below 6 plain
		/// letters are used instead of check and cross marks.
		/// </summary>
		static class AlertText
		{

			static string _ok;
			static string _notOk;

			public static string Ok
			{
				get
				{
					if (string.IsNullOrEmpty(_ok))
					{
						var v = Environment.OSVersion.Version;
						_ok = v.Major < 6 ? "ok" : "✓";
					}
					return _ok;
				}
			}

			public static string NotOk
			{
				get
				{
					if (string.IsNullOrEmpty(_notOk))
					{
						var v = Environment.OSVersion.Version;
						_notOk = v.Major < 6 ? "X" : "✗";
					}
					return _notOk;
				}
			}


		}

		/// <summary>
		/// Returns one line per failed check, or an empty string when all pass; the lab name is
		/// flagged only when it equals "", and the folder when it is null or empty.
		/// </summary>
		public static async Task<string> CheckSettings()
		{
			var sb = new StringBuilder();
			if (Settings.Default.LabName == "")
			{
				sb.AppendLine("! No lab name specified");
			}
			if (string.IsNullOrEmpty(Settings.Default.RalrenoFolder))
			{
				sb.AppendLine("! No Ralreno folder");
			}
			if (!await ((IMinilab)new MinilabData()).IsThereOutputsAsync())
			{
				sb.AppendLine("! No output devices defined");
			}

			return sb.ToString();
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Setters in this class pass nameof explicitly, so CallerMemberName only fills the name
		/// when it is omitted.
		/// </summary>
		[NotifyPropertyChangedInvocator]
		private void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
		/// <summary>
		/// Refused while the order is Printing or GrayedOut. The tree views stay disabled while the
		/// channel is removed; errors are shown without stopping, then the print state is
		/// recomputed and details refreshed with reset set and images not reloaded.
		/// </summary>
		public async Task RemoveOutputAsync(RalrenoJob ralrenoJob)
		{
			if (ralrenoJob.RalrenoOrder.MeldaNiatatus.OrderStatus.HasFlag(OrderChannelStatus.Printing) || ralrenoJob.RalrenoOrder.MeldaNiatatus.OrderStatus.HasFlag(OrderChannelStatus.GrayedOut))
			{
				return;
			}
			await IsWatching(false);
			try
			{
				await ProcessOrder.RemovePrintChannelAsync(ralrenoJob).ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}

			EnablePrint();
			await IsWatching(true);
			await DisplayDetailsAsync(true, false);
		}
	}
}
