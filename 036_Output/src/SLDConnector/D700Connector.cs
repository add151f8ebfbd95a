/*
 * Sends print orders to a D700 printer as XML files in a shared folder and follows their progress
 * through events from one shared file watcher. WriteOrderAsync writes the order under a static
 * lock, then polls this instance's JobStatus, which the static watcher handler updates from order,
 * error and report files. Outcomes go out through SldEvent on the connector whose current order
 * number matches. Status requests write a check-status command and wait up to 30 seconds for the
 * status handler to fill the shared list. All registries are static; Dispose stops the watcher
 * only once no job status remains.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Converter;

namespace Output.SLDConnector
{
	public sealed class D700Connector : IDisposable
	{
		/// <summary>
		/// Maps order number to machine id to the latest progress text on that machine. GetMessage
		/// joins one order's texts into one message.
		/// </summary>
		private static readonly ConcurrentDictionary<string, ConcurrentDictionary<string, string>> DictOrders = new ConcurrentDictionary<string, ConcurrentDictionary<string, string>>();

		/// <summary>
		/// Last known status per printer id, added or updated whenever a printer status file
		/// arrives while the order handler is attached.
		/// </summary>
		private static ConcurrentBag<D700Printer> D700Printers { get; } = new ConcurrentBag<D700Printer>();
		/// <summary>
		/// OnSldEvent searches this list by order number to find the connector whose event to
		/// raise.
		/// </summary>
		private static readonly List<D700Connector> D700Connectors = new List<D700Connector>();

		/// <summary>
		/// Only one order at a time is written and waited on until start, across all instances,
		/// because the order file path comes from static settings.
		/// </summary>
		private static readonly SemaphoreSlim OrderLock = new SemaphoreSlim(1, 1);
		/// <summary>
		/// The one watcher shared by every instance, set by StartTimer or StartStatusTimer and
		/// cleared when stopped.
		/// </summary>
		private static DirectPrint.FileWatcher _printerPoller;

		/// <summary>
		/// This connector's current order. It is registered in JobStatuses so the static handlers
		/// can update it.
		/// </summary>
		private readonly JobStatus _jobStatus = new JobStatus();

		private readonly string _folder;
		private CancellationToken _token;
		private string _orderNumber;
		/// <summary>
		/// Time of the most recent watcher event for any order. TimerWaitPrint measures its
		/// timeouts from here.
		/// </summary>
		private static DateTime _lastStatusDateTime;

		/// <summary>
		/// Keyed by order number. Report handling looks entries up by task id, so a report only
		/// updates a job whose task id equals that key.
		/// </summary>
		public static readonly ConcurrentDictionary<string, JobStatus> JobStatuses = new ConcurrentDictionary<string, JobStatus>();

		public event ProgressDel SldEvent;

		/// <summary>
		/// The first connector whose current order number matches is both the target and the
		/// sender. If none matches, nothing is raised.
		/// </summary>
		private static void OnSldEvent(string messsage, string ordernumber, SuccessStatus jobProgress, string machineId, int? printedNum)
		  => D700Connectors.FirstOrDefault(p => p._orderNumber == ordernumber)?.SldEvent?.Invoke(D700Connectors.FirstOrDefault(p => p._orderNumber == ordernumber),
			  new SLDEvent { MachineID = machineId, Message = messsage, Progress = jobProgress, PrintedNum = printedNum });

		public D700Connector(string folder, OMInterfaces.OrderIndexEnum indexPrint)
		{
			this._folder = folder;
			// Registration lets OnSldEvent reach this instance; Dispose removes it.
			D700Connectors.Add(this);
		}

		public D700Connector(string folder)
		{
			this._folder = folder;
			D700Connectors.Add(this);
		}

		/// <summary>
		/// Writes a print-cancel command to command.xml in the given folder. It returns false
		/// instead of throwing when the save fails.
		/// </summary>
		private static bool CancelJob(string folder)
		{
			var command = new DirectPrint.Command { Instruction = DirectPrint.XmlFileResult.PrintCancel };
			try
			{
				DirectPrint.XmlFile.Save(command, Path.Combine(folder, "command.xml"));
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public async Task<DirectPrint.PrinterStatusList> GetPrinterStatusesAsync()
		{
			var command = new DirectPrint.Command { Instruction = DirectPrint.XmlFileResult.CheckStatus };
			try
			{
				DirectPrint.XmlFile.Save(command, Path.Combine(_folder, "command.xml"));
			}
			catch (Exception)
			{
				return null;
			}
			// The status handler sets StatusRead once a status file is read. Until then the loop
			// checks once a second for up to 30 seconds.
			StartStatusTimer(_folder);
			StatusRead = false;
			var timeout = DateTime.Now.AddSeconds(30);
			do
			{
				await Task.Delay(1000);
			} while (DateTime.Now <= timeout && !StatusRead);
			// After a timeout this is the list from an earlier request, or null if none was ever
			// read.
			return _printerStatusList;
		}

		public async Task<SuccessStatus> WriteOrderAsync(DirectPrint.PrintingOrderD700 order, string orderNumber, string minilabName, CancellationToken[] cancelTokensources)
		{
			// The linked source cancels as soon as any of the given tokens cancels.
			var cancelToken = CancellationTokenSource.CreateLinkedTokenSource(cancelTokensources);
			try
			{
				return await WriteOrderAsync(order, orderNumber, minilabName, cancelToken.Token);
			}
			catch (TaskCanceledException)
			{
				// Sends a cancel command, then waits until the job reaches a final state or the
				// watcher stays silent for 60 seconds.
				CancelJob(_folder);
				return await WaitForCancelled();
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
				throw;
			}
		}

		private async Task<SuccessStatus> WriteOrderAsync(DirectPrint.PrintingOrderD700 order, string orderNumber, string minilabName, CancellationToken token)
		{
			JobProgress result;
			// The wait loops read _token, and OnSldEvent finds this connector by _orderNumber, so
			// both are set before anything else.
			_token = token;
			_orderNumber = orderNumber;

			// Any existing entry for the same order number is replaced by this instance's status.
			JobStatuses.AddOrUpdate(_orderNumber, _jobStatus, (key, newValue) => _jobStatus);
			_jobStatus.LastTime = DateTime.Now;
			// The shared folder must be set before the order file path is read from the same
			// static settings.
			DirectPrint.RalrenoSettings.CommonFolder = _folder;
			var commandJobXmlFile = DirectPrint.RalrenoSettings.D700OrderXmlFile;
			// A per-order folder under the connector folder. It is created if missing and deleted
			// after the job ends or when cancelled while waiting for the lock.
			var orderfolderpath = Path.Combine(_folder, _orderNumber);
			var tempFolder = GetTempFolder(orderfolderpath);
			if (tempFolder == null)
			{
				OnSldEvent("Folder access error.", orderNumber, SuccessStatus.Error, "", 0);
				return SuccessStatus.Error;
			}
			_jobStatus.Progress = JobProgress.NotStarted;
			OnSldEvent("Waiting for response...", orderNumber, SuccessStatus.Waiting, "", 0);
			// If the token cancels here, the order was never written, so it ends as cancelled
			// without a cancel command, and Release is not called for a lock never taken.
			try
			{
				await OrderLock.WaitAsync(token);
			}
			catch (OperationCanceledException)
			{
				DeleteTempFolder(tempFolder);
				return SuccessStatus.Cancelled;
			}
			// Saving, the existence check, starting the watcher and waiting for the first order
			// message all run while holding the lock. The next order is written only after this
			// one started, timed out or failed.
			try
			{
				DirectPrint.XmlFile.Save(order, commandJobXmlFile);
				await FileExists(commandJobXmlFile);
				StartTimer(_folder);
				result = await WaitForStart();
			}
			catch (TaskCanceledException)
			{
				// A cancel during the start wait still goes on to ProcessSuccess, which sends the
				// cancel command.
				result = JobProgress.Cancelling;
			}
			catch (Exception)
			{
				OnSldEvent("Write to connector failed.", orderNumber, SuccessStatus.Error, "", 0);
				return SuccessStatus.Error;
			}
			finally
			{
				OrderLock.Release();
			}
			await ProcessSuccess(result, orderNumber, minilabName);
			DeleteTempFolder(tempFolder);
			// IsError holds whatever ProcessSuccess or the report handler last set. After a
			// timeout ProcessSuccess leaves it unchanged.
			return _jobStatus.IsError;
		}

		/// <summary>
		/// A started or cancelling job waits for the last print, polling every 5 seconds and timing
		/// out after 600 seconds without a watcher event. A cancellation there sends a cancel
		/// command and waits with a 60-second silence limit. The final progress then picks the
		/// event raised and the IsError value.
		/// </summary>
		private async Task ProcessSuccess(JobProgress success, string orderNumber, string minilabName)
		{
			if (success == JobProgress.Cancelling)
			{
				CancelJob(_folder);
			}
			if (success == JobProgress.Started || success == JobProgress.Cancelling)
			{
				try
				{
					success = await WaitForLastPrint();
				}
				catch (TaskCanceledException)
				{
					success = JobProgress.Cancelling;
				}

				if (success == JobProgress.Cancelling)
				{
					CancelJob(_folder);
					success = await WaitForCancel();
				}
			}
			switch (success)
			{
				// No event is raised here, because the report handler raises one when it marks a
				// job Cancelled.
				case JobProgress.Cancelled:

					_jobStatus.IsError = SuccessStatus.Cancelled;
					break;

				// Sends one more cancel command; the event text reports whether writing it
				// succeeded.
				case JobProgress.Cancelling:
					if (CancelJob(_folder))
					{
						OnSldEvent("Printing cancelled.", orderNumber, SuccessStatus.Cancelled, "", null);
					}
					else
					{
						OnSldEvent("Printing cancel failure.", orderNumber, SuccessStatus.Cancelled, "", null);
					}

					_jobStatus.IsError = SuccessStatus.Cancelled;
					break;

				// A timeout raises an error event but leaves IsError as it was.
				case JobProgress.TimedOut:
					OnSldEvent("Write to connector timed out.", orderNumber, SuccessStatus.Error, "", 0);
					break;

				// The report type stored in IsError decides between an Error, Warning or Printed
				// event carrying the report text.
				case JobProgress.Finished:
					if (_jobStatus.IsError == SuccessStatus.Error)
					{
						OnSldEvent(_jobStatus.Message ?? "", orderNumber, SuccessStatus.Error, "", 0);
					}
					else if (_jobStatus.IsError == SuccessStatus.Warning)
					{
						OnSldEvent(_jobStatus.Message ?? "", orderNumber, SuccessStatus.Warning, "", null);
					}
					else
					{
						OnSldEvent(_jobStatus.Message ?? "", orderNumber, SuccessStatus.Printed, "", null);
					}
					break;
			}
		}

		/// <summary>
		/// Removes only this order's status. The shared watcher and the per-machine texts are
		/// cleared only when no order is left registered.
		/// </summary>
		public void Dispose()
		{
			if (_orderNumber != null)
			{
				RemoveStatus(_orderNumber);
			}
			if (!JobStatuses.Any())
			{
				StopTimer();
				DictOrders.Clear();
			}
			D700Connectors.Remove(this);
		}

		private static async Task<bool> FileExists(string fileName)
		  => await Task.Run(() => File.Exists(fileName));

		/// <summary>
		/// Polls every 2 seconds until an order message marks the job Started or later. It returns
		/// TimedOut once LastTime is more than 120 seconds old. Cancellation of _token surfaces as
		/// an exception from Task.Delay.
		/// </summary>
		private async Task<JobProgress> WaitForStart()
		{
			do
			{
				await Task.Delay(2000, _token).ConfigureAwait(false);
				if (!TimerWait(_jobStatus, 120))
				{
					return JobProgress.TimedOut;
				}
			} while (_jobStatus.Progress < JobProgress.Started);
			return _jobStatus.Progress;
		}

		/// <summary>
		/// Polls every 5 seconds until progress reaches Finished or beyond, and gives up after 600
		/// seconds without any watcher event.
		/// </summary>
		private async Task<JobProgress> WaitForLastPrint()
		{
			do
			{
				await Task.Delay(5000, _token).ConfigureAwait(false);
				if (!TimerWaitPrint(600))
				{
					return JobProgress.TimedOut;
				}
			} while (_jobStatus.Progress < JobProgress.Finished);
			return _jobStatus.Progress;
		}

		/// <summary>
		/// Uses no token, so it keeps running after cancellation. It gives up after 60 seconds
		/// without a watcher event.
		/// </summary>
		private async Task<JobProgress> WaitForCancel()
		{
			do
			{
				await Task.Delay(1000).ConfigureAwait(false);
				if (!TimerWaitPrint(60))
				{
					return JobProgress.TimedOut;
				}
			} while (_jobStatus.Progress < JobProgress.Finished);
			return _jobStatus.Progress;
		}

		/// <summary>
		/// Watcher silence gives Error. After a final state, TimedOut maps to NotPrinted, Cancelled
		/// to Cancelled and anything else to Error.
		/// </summary>
		private async Task<SuccessStatus> WaitForCancelled()
		{
			do
			{ await Task.Delay(1000).ConfigureAwait(false);
				if (!TimerWaitPrint(60))
				{
					return SuccessStatus.Error;
				}
			} while (_jobStatus.Progress < JobProgress.Finished);
			switch (_jobStatus.Progress)
			{
				case JobProgress.TimedOut:
					return SuccessStatus.NotPrinted;

				case JobProgress.Cancelled:
					return SuccessStatus.Cancelled;
			}
			return SuccessStatus.Error;
		}

		/// <summary>
		/// True while LastTime lies within the last given seconds. For example, with 120 seconds, a
		/// LastTime 100 seconds ago gives true and 130 seconds ago gives false.
		/// </summary>
		private bool TimerWait(JobStatus jobStatus, int seconds)
		  => DateTime.Now.AddSeconds(-seconds) < jobStatus.LastTime;

		/// <summary>
		/// The same window test, but against the last watcher event of any order.
		/// </summary>
		private static bool TimerWaitPrint(int seconds)
		  => DateTime.Now.AddSeconds(-seconds) < _lastStatusDateTime;

		private static void RemoveStatus(string taskId)
		  => JobStatuses.TryRemove(taskId, out _);

		/// <summary>
		/// Removing before adding keeps the handler attached once. The watcher is only started if
		/// it is not already running.
		/// </summary>
		private void StartStatusTimer(string folder)
		{
			_printerPoller = DirectPrint.FileWatcher.GetFileWatcher(folder);
			_printerPoller.fileEvent -= PrinterPoller_fileEventStatus;
			_printerPoller.fileEvent += PrinterPoller_fileEventStatus;
			if (_printerPoller.IsSet) { return; }
			_printerPoller.StartWatch();
		}

		/// <summary>
		/// Same as StartStatusTimer, but it attaches the order handler and also sets the watched
		/// folder.
		/// </summary>
		private void StartTimer(string folder)
		{
			_printerPoller = DirectPrint.FileWatcher.GetFileWatcher(folder);
			_printerPoller.Folder = folder;
			_printerPoller.fileEvent -= PrinterPoller_fileEvent;
			_printerPoller.fileEvent += PrinterPoller_fileEvent;
			if (_printerPoller.IsSet) { return; }
			_printerPoller.StartWatch();
		}

		/// <summary>
		/// Detaches the status handler and sets StatusRead, which ends the wait in
		/// GetPrinterStatusesAsync.
		/// </summary>
		private void StopStatusTimer()
		{
			if (_printerPoller == null) { return; }
			_printerPoller.fileEvent -= PrinterPoller_fileEventStatus;
			StatusRead = true;
			// Registered orders still need the shared watcher.
			if (JobStatuses.Any()) { return; }
			_printerPoller.StopWatch();
			_printerPoller.Dispose();
			_printerPoller = null;
		}

		/// <summary>
		/// Called from Dispose when no statuses remain. It stops and discards the shared watcher.
		/// </summary>
		private void StopTimer()
		{
			if (_printerPoller == null) { return; }
			_printerPoller.fileEvent -= PrinterPoller_fileEvent;
			_printerPoller.StopWatch();
			_printerPoller.Dispose();
			_printerPoller = null;
		}

		/// <summary>
		/// Keeps only the first element of the tuple returned by the reader.
		/// </summary>
		private static DirectPrint.PrinterStatusList ReadPrinterStatuses(string fileName)
		  => DirectPrint.XmlFile.ReadPrintStatus(fileName, 5).Item1;

		/// <summary>
		/// Adds a D700Printer for each id not yet known and copies the status. PropertyChanged
		/// fires only when the text changes.
		/// </summary>
		private static void ReadPrinterStatus(string fileName)
		{
			foreach (var printer in DirectPrint.XmlFile.ReadPrintStatus(fileName, 5).Item1.Printers)
			{
				var printerToUpdate = D700Printers.FirstOrDefault(p => p.Id == printer.ID);
				if (printerToUpdate == null)
				{
					printerToUpdate = new D700Printer { Id = printer.ID };
					D700Printers.Add(printerToUpdate);
				}
				printerToUpdate.Status = printer.Status;
			}
		}

		/// <summary>
		/// Set false by GetPrinterStatusesAsync and true by StopStatusTimer once a status file has
		/// been read.
		/// </summary>
		private static bool StatusRead;
		private static DirectPrint.PrinterStatusList _printerStatusList;

		/// <summary>
		/// Every event refreshes _lastStatusDateTime. A status file stores the list and detaches
		/// this handler. An error file refreshes LastTime of every job, then shows a message box on
		/// a background task; when Recovery is "1", a recover command is written after the box is
		/// closed.
		/// </summary>
		private void PrinterPoller_fileEventStatus(object sender, DirectPrint.PrinterEventArgs printerEventArgs)
		{
			_lastStatusDateTime = DateTime.Now;
			switch (printerEventArgs.Event)
			{
				case DirectPrint.PrinterEvent.PrinterStatus:
					_printerStatusList = ReadPrinterStatuses(printerEventArgs.Filename);
					StopStatusTimer();
					break;

				case DirectPrint.PrinterEvent.Error:

					foreach (var jobStatusItem in JobStatuses)
					{
						jobStatusItem.Value.LastTime = DateTime.Now;
					}
					var (error, _) = DirectPrint.XmlFile.ReadErrorStatus(printerEventArgs.Filename, 5);
					var recovery = error.Recovery;
					var caption = recovery == "1" ? "Error" : "Warning";
					Task.Run(() =>
					{
						MessageBox.Show(error.ErrorNo + Environment.NewLine + error.ErrorString1 + Environment.NewLine + error.ErrorString2 + Environment.NewLine + error.ErrorString3, caption, MessageBoxButton.OK, MessageBoxImage.Warning);
						if (recovery == "1")
						{
							DirectPrint.XmlFile.Save(new DirectPrint.Command { Instruction = DirectPrint.XmlFileResult.RecoverNearEnd }, DirectPrint.RalrenoSettings.CommandXmlFile);
						}
					});
					break;
			}
		}

		/// <summary>
		/// Order handler, shared by every instance and attached while orders are running. Every
		/// event refreshes _lastStatusDateTime, which the print and cancel waits rely on.
		/// </summary>
		private static void PrinterPoller_fileEvent(object sender, DirectPrint.PrinterEventArgs printerEventArgs)
		{
			_lastStatusDateTime = DateTime.Now;
			switch (printerEventArgs.Event)
			{
				case DirectPrint.PrinterEvent.PrinterStatus:
					ReadPrinterStatus(printerEventArgs.Filename);
					return;

				case DirectPrint.PrinterEvent.OrderMessage:
					// A message for an unregistered order is ignored. For a registered one, the
					// job is marked Started and LastTime is refreshed, which ends WaitForStart.
					var (orderStatus, _) = DirectPrint.XmlFile.ReadOrderStatus(printerEventArgs.Filename, 5);
					var jobstatus = JobStatuses.FirstOrDefault(p => p.Key == orderStatus.OrderNo);
					if (jobstatus.Value == null) { return; }
					var order = orderStatus;
					var jobStatus = jobstatus.Value;
					jobStatus.Progress = JobProgress.Started;
					jobStatus.LastTime = DateTime.Now;
					string msg;
					SuccessStatus stat;
					// Without a machine id, the printer's status text is passed on as Waiting.
					// With one, the text shows printed and ordered counts on that machine, and a
					// status containing "cancelled" is reported as Cancelled.
					if (string.IsNullOrWhiteSpace(orderStatus.machineID))
					{
						stat = SuccessStatus.Waiting;
						msg = orderStatus.Status;
					}
					else
					{
						if (order.Status.Contains("cancelled"))
						{
							stat = SuccessStatus.Cancelled;
						}
						else
						{
							stat = SuccessStatus.Printing;
						}

						msg = $"Printed {order.printedNum}/{order.orderNum} on {order.machineID}";
						jobStatus.MachineId = orderStatus.machineID;
					}
					try
					{
						if (!string.IsNullOrEmpty(order.OrderNo))
						{
							// The latest text per machine is kept so an order spread over machines
							// reports them all. For example, machines A and B give "Printed 2/5 on
							// A,Printed 3/5 on B" in dictionary order.
							if (DictOrders.TryGetValue(order.OrderNo, out var dictMach))
							{
								if (order.machineID != null)
								{
									dictMach.AddOrUpdate(order.machineID, msg, (key, oldValue) => msg);
								}
							}
							else
							{
								if (order.machineID != null)
								{
									var dict = new ConcurrentDictionary<string, string>();
									dict.AddOrUpdate(order.machineID, msg, (key, oldValue) => msg);
									DictOrders.AddOrUpdate(order.OrderNo, dict, (key, oldValue) => dict);
								}
							}
							// Whenever the order has an entry in DictOrders, the joined text
							// replaces the single message.
							var mess = GetMessage(order.OrderNo);
							if (!string.IsNullOrWhiteSpace(mess))
							{
								OnSldEvent(mess, order.OrderNo, stat, order.machineID, orderStatus.printedNum);
							}
							else
							{
								OnSldEvent(msg, order.OrderNo, stat, order.machineID, orderStatus.printedNum);
							}
						}
					}
					catch (Exception)
					{
						OnSldEvent("Error", order.OrderNo, SuccessStatus.Error, order.machineID, 0);
					}
					break;

				case DirectPrint.PrinterEvent.Error:
					Thread.Sleep(500);
					var (error, _) = DirectPrint.XmlFile.ReadErrorStatus(printerEventArgs.Filename, 5);
					var machId = error.MachineID;
					// The error is tied to the first registered job on the same machine, whose
					// progress becomes Event. The caption reads "machine: Error" or "machine:
					// Warning".
					var job = JobStatuses.FirstOrDefault(p => p.Value.MachineId == machId).Value;
					if (job != null)
					{
						job.Progress = JobProgress.Event;
					}
					var recovery = error.Recovery;
					var caption = error.MachineID;
					caption += (recovery == "1" ? ": Error" : ": Warning");

					Task.Run(() =>
					{
						MessageBox.Show(error.ErrorNo + Environment.NewLine + error.ErrorString1 + Environment.NewLine + error.ErrorString2 + Environment.NewLine + error.ErrorString3, caption, MessageBoxButton.OK, MessageBoxImage.Warning);
						if (recovery == "1")
						{
							DirectPrint.XmlFile.Save(new DirectPrint.Command { Instruction = DirectPrint.XmlFileResult.RecoverNearEnd }, DirectPrint.RalrenoSettings.CommandXmlFile);
						}
					});

					break;

				// After a one-second pause, the report is read and renamed with its task id. A
				// failed rename is ignored. The job with that task id then takes its outcome:
				// Notice means Printed, Warning means Warning, anything else Error.
				case DirectPrint.PrinterEvent.Report:
					Thread.Sleep(1000);
					if (File.Exists(printerEventArgs.Filename))
					{
						var (report, _) = DirectPrint.XmlFile.ReadReportStatus(printerEventArgs.Filename, 5);
						if (report == null) { return; }
						var taskId = report.TaskID;
						try
						{
							RenameReport(printerEventArgs.Filename, taskId);
						}
						catch (Exception)
						{
							// silent fail.
						}
						var type = report.LogMessage.Type;
						var text = report.LogMessage.Text;
						var code = report.LogMessage.FujiErrorCode;
						JobStatuses.TryGetValue(taskId, out var jobstat);
						if (jobstat == null) { return; }
						jobstat.LastTime = DateTime.Now;
						switch (type)
						{
							case "Notice":
								jobstat.IsError = SuccessStatus.Printed;
								break;
							case "Warning":
								jobstat.IsError = SuccessStatus.Warning;
								break;
							case "Error":
								jobstat.IsError = SuccessStatus.Error;
								break;
							default:
								jobstat.IsError = SuccessStatus.Error;
								break;
						}
						jobstat.Message = text;
						// An error code containing "cancelled", in any letter case, marks the job
						// Cancelled and raises the event here. Otherwise it becomes Finished,
						// which ends WaitForLastPrint.
						if (code != null && code.ToLower().Contains("cancelled"))
						{
							jobstat.Progress = JobProgress.Cancelled;
							OnSldEvent("Cancelled", taskId, SuccessStatus.Cancelled, "", 0);
						}
						else
						{
							jobstat.Progress = JobProgress.Finished;
						}
					}
					break;
			}
		}

		/// <summary>
		/// Joins the texts with commas and no comma after the last, e.g. "A" and "B" give "A,B". It
		/// returns null when the order has no entry and an empty string for an empty map.
		/// </summary>
		private static string GetMessage(string orderNumber)
		{
			if (!DictOrders.TryGetValue(orderNumber, out var dictMach)) { return null; }
			var strbld = new StringBuilder();
			var count = dictMach.Count;
			var sum = 0;
			foreach (var line in dictMach)
			{
				sum++;
				if (sum == count)
				{
					strbld.Append(line.Value ?? "");
				}
				else
				{
					strbld.Append(line.Value + ",");
				}
			}
			return strbld.ToString();
		}

		/// <summary>
		/// Keeps the report in its folder under a new name, e.g. r.xml for order 42 becomes
		/// r.xml.42.processed. If that name already exists, the file is left as it is.
		/// </summary>
		private static void RenameReport(string reportFile, string orderNumber)
		{
			var folder = Path.GetDirectoryName(reportFile);
			var file = Path.GetFileName(reportFile);
			var newFile = Path.Combine(folder, file + "." + orderNumber + ".processed");
			if (File.Exists(newFile))
			{
				return;
			}
			File.Move(reportFile, newFile);
		}

		/// <summary>
		/// Returns the path, creating the folder first when it is missing. It returns null if
		/// creation throws.
		/// </summary>
		private string GetTempFolder(string tempFolder)
		{
			if (!Directory.Exists(tempFolder))
			{
				try
				{
					OMPrintInterfaces.FileHelper.DirectoryCreate(tempFolder, 3);
				}
				catch (Exception)
				{
					return null;
				}
			}
			return tempFolder;
		}

		/// <summary>
		/// Returns false if the folder is already gone. An IOException triggers a retry after 500
		/// ms with count decremented. With the default of 5, deletion is tried six times, at counts
		/// 5 down to 0, before count -1 returns false.
		/// </summary>
		private bool DeleteTempFolder(string folder, int count = 5)
		{
			if (!Directory.Exists(folder))
			{
				return false;
			}
			if (count < 0)
			{
				return false;
			}
			try
			{
				Directory.Delete(folder, true);
				return true;
			}
			catch (IOException)
			{
				Thread.Sleep(500);
				return DeleteTempFolder(folder, --count);
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
