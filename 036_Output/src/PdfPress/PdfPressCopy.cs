/*
 * Builds PDF press files for a list of jobs and writes them into subfolders under an output
 * folder, reporting progress and failures through PrintStatusEvent. Callers load settings with
 * GetPdfPressStoredData and hot-folder options with GetHotFolderOptions, then pass both to
 * PrintJobList, checking for null first. For each job, PrintJobList turns it into a print order
 * and splits its print jobs into groups. For each group it picks a PDF path with SetPdfFolder,
 * fills in backprint text with UpdatePdfPrintJob, builds a PdfOrder and renders it through a
 * single PdfManage created once per call. SetPdfFolder writes the orderFolder field, and the
 * status overload that takes a SuccessStatus reads it, so those events carry the folder of the
 * latest group. The first failing job ends the whole call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BackPrint2;
using MeldaNia;
using ImageInterfaces.ColorConvert;
using Output.Dpof;
using OMInterfaces.MinilabInterfaces;
using OMInterfaces.Enums;
using OMPrintInterfaces;
using OMPrintInterfaces.Order;
using OMSqlite2020a;
using PdfWrite;

namespace Output.PdfPress
{
	/// <summary>
	/// Create PDF Press files for copy
	/// </summary>
	public class PdfPressCopy
	{
		private const string Tempfolder = "IPSTEMP";
		private readonly string _minilabname;
		private readonly IImageProcessor _imageProcessor;

		/// <summary>
		/// Holds the last value assigned by SetPdfFolder, which is null or empty when GetFolderList
		/// returned nothing; it stays null until the first group is processed.
		/// </summary>
		private string orderFolder;

		/// <summary>
		/// An event that is triggered when a print successful status occurs
		/// </summary>
		public event EventHandler<PrintingSuccess> PrintStatusEvent;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="minilabname"></param>
		/// <param name="imageProcessor"></param>
		public PdfPressCopy(string minilabname, IImageProcessor imageProcessor)
		{
			_minilabname = minilabname;
			_imageProcessor = imageProcessor;
		}

		/// <summary>
		/// Get stored minilab settings
		/// </summary>
		/// <param name="minilabname"></param>
		/// <returns></returns>
		public async Task<PdfPressStoredData> GetPdfPressStoredData(string minilabname)
		{
			IPdfPressData pdfpressMinilab = new PdfPressData();

			var minilabSettings = await pdfpressMinilab.PdfPressAllSettingsAsync(minilabname);
			// Failures are reported through the event and returned as null rather than thrown, so
			// callers must test the result.
			if (minilabSettings == null)
			{
				OnStatusEvent(SuccessStatus.Error, "Database error");
				return null;
			}

			// The settings must carry a hot-folder minilab id, because GetHotFolder and
			// GetHotFolderOptions both take it as a non-nullable Guid.
			if (!minilabSettings.HotFolderMinilabId.HasValue)
			{
				OnStatusEvent(SuccessStatus.Error, "Missing hot folder name");
				return null;
			}

			return minilabSettings;
		}

		/// <summary>
		/// Get the hot folder directory folder path to save files in
		/// </summary>
		/// <param name="hotFolderMinilabId"></param>
		/// <returns></returns>
		public string GetHotFolder(Guid hotFolderMinilabId)
		{
			IMinilab minilabData = new MinilabData();
			var hotFolder = minilabData.GetFolder(hotFolderMinilabId);
			if (string.IsNullOrEmpty(hotFolder))
			{
				OnStatusEvent(SuccessStatus.Error, "Invalid hot folder name");
				return null;
			}

			// A name that is present but points to no existing directory is rejected separately,
			// with the path included in the message.
			if (!Directory.Exists(hotFolder))
			{
				OnStatusEvent(SuccessStatus.Error, $"Hot folder name {hotFolder} is not valid");
				return null;
			}

			return hotFolder;
		}

		/// <summary>
		/// Get the hotFolderOptions settings
		/// </summary>
		/// <param name="hotFolderMinilabId"></param>
		/// <returns></returns>
		public async Task<HotFolderOptions> GetHotFolderOptions(Guid hotFolderMinilabId)
		{
			IHotFolder hotFolderMinilab = new HotFolderData();
			var hotFolderOptions = await hotFolderMinilab.HotFolderAllSettingsAsync(hotFolderMinilabId);

			if (hotFolderOptions == null)
			{
				OnStatusEvent(SuccessStatus.Error, "Invalid hot folder settings");
				return null;
			}

			return hotFolderOptions;
		}

		/// <summary>
		/// Print jobs
		/// </summary>
		/// <param name="jobs"></param>
		/// <param name="backprintInputs"></param>
		/// <param name="outFolder"></param>
		/// <param name="pdfSettings"></param>
		/// <param name="hotFolderOptions"></param>
		/// <returns></returns>
		public SuccessStatus PrintJobList(List<RalrenoJob> jobs, BackprintInputs backprintInputs, string outFolder, PdfPressStoredData pdfSettings, HotFolderOptions hotFolderOptions)
		{
			BackprintText backPrintText = null;
			if (pdfSettings.SelectedBackprintId != null)
			{
				backPrintText = new BackprintText(pdfSettings.SelectedBackprintId.Value, backprintInputs);
			}

			// Any unit other than exactly "mm" or "in", null included, falls through to points.
			var hotFolderUnits = pdfSettings.Unit switch
			{
				"mm" => PdfWrite.Units.Mm,
				"in" => PdfWrite.Units.Inch,
				_ => PdfWrite.Units.Points
			};

			OnStatusEvent(SuccessStatus.Busy, "Copying files...");

			var pdfManage = new PdfManage(_imageProcessor, hotFolderUnits);
			var jobIndex = 0;
			pdfManage.progress += PdfManageProgress;

			foreach (var job in jobs)
			{
				// Any status other than NoError stops the loop, including NoPrint for a job with
				// no print jobs.
				var jobStatus = PrintRalrenoJob(job, pdfSettings.Collate);
				if (jobStatus != SuccessStatus.NoError)
				{
					OnStatusEvent(jobStatus, "Error", jobIndex);
					return jobStatus;
				}

				jobIndex++;
			}

			pdfManage.progress -= PdfManageProgress;

			return SuccessStatus.NoError;

			// This local function captures jobIndex, so progress events report the job currently
			// running; during the third job, for example, JobItem is 2.
			void PdfManageProgress(PdfProgressArgs pdfProgress)
			{
				OnStatusEvent(pdfProgress.Status, $"{pdfProgress.CurrentPage}/{pdfProgress.TotalPages} {pdfProgress.Message}", jobIndex);
			}

			SuccessStatus PrintRalrenoJob(RalrenoJob job, bool collate)
			{
				// Option values are concatenated with no separator, so "A" and "B" become "AB";
				// the result is passed on for folder naming.
				var printingOrderOptions = "";
				foreach (var productOption in job.RalrenoOrder.PrintingOrderOptions)
				{
					printingOrderOptions += productOption.Value;
				}

				var printOrder = ConvertRalreno2PrintOrder.GetPrintOrder(job);
				if (!printOrder.PrintJobs.Any())
				{
					return SuccessStatus.NoPrint;
				}

				var wid = printOrder.WidthIn;
				var len = printOrder.HeightIn;
				var printSize = printOrder.Printsize;

				Dictionary<int, IList<PrintJob>> printJobSplits;
				// With collate on, Quantity is forced to Single on the shared hotFolderOptions
				// object, so later jobs and folder naming also see Single. All collated jobs then
				// go under key 1. RepeatQuantity likewise uses key 1, and any other mode takes the
				// keys from CollatePrintJobList.
				if (collate)
				{
					hotFolderOptions.Quantity = HotFolderOptions.FolderFileQty.Single;
					var printJobsCollate = PrintJobHelper.CollatePrintJobList(printOrder.PrintJobs, true, false, false);
					printJobSplits = new Dictionary<int, IList<PrintJob>>
					{
						{1, printJobsCollate}
					};
				}
				else if (hotFolderOptions.Quantity == HotFolderOptions.FolderFileQty.RepeatQuantity)
				{
					var printJob = PrintJobHelper.ExpandPrintJobList(printOrder.PrintJobs);
					printJobSplits = new Dictionary<int, IList<PrintJob>>
					{
						{1, printJob}
					};
				}
				else
				{
					printJobSplits = PrintJobHelper.CollatePrintJobList(printOrder.PrintJobs);
				}

				// Max never runs on an empty sequence, because the empty case already returned
				// NoPrint above.
				var maxFileLen = printOrder.PrintJobs.Select(p => p.Filenameshort.Length).Max();

				foreach (var jobSplit in printJobSplits)
				{
					// The dictionary key is passed as the count used to build the hot-folder image
					// and folder names.
					var pdfName = SetPdfFolder(printSize, jobSplit.Key, hotFolderOptions,
						backprintInputs, printingOrderOptions, outFolder, maxFileLen);

					var printStatus = UpdatePdfPrintJob(jobSplit.Value, printSize, backPrintText, backprintInputs);

					// UpdatePdfPrintJob signals success with Busy rather than NoError, so any
					// other status means a missing image and fails the job.
					if (printStatus.Item1 != SuccessStatus.Busy)
					{
						OnStatusEvent(SuccessStatus.Error, printStatus.Item2 + " to folder", jobIndex);
						return SuccessStatus.Error;
					}

					var pdfOrder = GetPdfOrder(jobSplit.Value, backprintInputs.Ordernumber);

					try
					{
						// An empty pdfName or a zero page count is reported as an error, as are
						// exceptions.
						var pdfResult = PrintPdfPressOrder(pdfManage, pdfOrder, wid, len, printSize,
							backPrintText, backprintInputs, pdfName, pdfSettings);
						// A zero first item covers two cases: an empty pdfName, which carries its
						// own message, and zero pages written, which carries an empty message and
						// is reported as "No pages written".
						if (pdfResult.Item1 == 0)
						{
							OnStatusEvent(SuccessStatus.Error, string.IsNullOrEmpty(pdfResult.Item2) ? "No pages written" : pdfResult.Item2, jobIndex);
							return SuccessStatus.Error;
						}
					}
					catch (Exception ex)
					{
						OnStatusEvent("Pdf Error", ex, jobIndex);
						return SuccessStatus.Error;
					}
				}

				return SuccessStatus.NoError;
			}
		}

		/// <summary>
		/// Create PdfOrder object to send to the Pdf Print engine
		/// </summary>
		/// <param name="printOrderJobs"></param>
		/// <param name="orderNumber"></param>
		/// <returns></returns>
		public static PdfOrder GetPdfOrder(IList<PrintJob> printOrderJobs, string orderNumber)
		{
			// One PdfFile is added per print job, in list order. The two backprint lines are
			// joined with no separator between them.
			var pdfOrder = new PdfOrder { OrderNumber = orderNumber };

			foreach (var printOrderJob in printOrderJobs)
			{
				var printPdfJob = new PdfFile
				{
					FileName = printOrderJob.ImageFilename,
					ImageHeightPx = printOrderJob.PixelHeight,
					ImageWidthtPx = printOrderJob.PixelWidth,
					BackPrint = $"{printOrderJob.BackprintLine1}{printOrderJob.BackprintLine2}",
					AdjustValues = printOrderJob.AdjustValues,
					Invert = printOrderJob.Invert
				};

				pdfOrder.PdfFiles.Add(printPdfJob);
			}

			return pdfOrder;
		}

		private (int, string) PrintPdfPressOrder(PdfManage pdfManage, PdfOrder pdfOrder, double wid, double len, string printSize,
			BackprintText backPrintText, BackprintInputs backprintInputs, string pdfName, PdfPressStoredData pdfSettings)
		{
			if (string.IsNullOrEmpty(pdfName))
			{
				return (0, "Invalid hot folder path");
			}

			var result = PrintPrintJobs(pdfOrder, wid, len, pdfManage, pdfSettings, pdfName, backprintInputs.Ordernumber);
			return (result, "");
		}

		private string SetPdfFolder(string printsize, int count, HotFolderOptions hotFolderOptions, BackprintInputs backprintInputs, string printOrdOption, string outFolder, int fileLength)
		{
			// This value becomes the PDF's base file name, while GetFolderList below gives the
			// subfolder, relative to outFolder, that holds it.
			var folder = HotFolder.HotFolderCopy.GetHotFolderImage(hotFolderOptions, backprintInputs.Ordernumber, printsize, count,
				backprintInputs.Customername, printsize, printOrdOption);

			orderFolder = HotFolder.HotFolderCopy.GetFolderList(hotFolderOptions, backprintInputs.Ordernumber, printsize, count,
				backprintInputs.Customername, printOrdOption);
			if (string.IsNullOrEmpty(orderFolder))
			{
				// An empty return makes PrintPdfPressOrder report "Invalid hot folder path" for
				// this group.
				return string.Empty;
			}

			orderFolder = Path.Combine(outFolder, orderFolder);
			FileHelper.DirectoryCreate(orderFolder, 3);

			var pdfName = Path.Combine(orderFolder, $"{folder}.pdf");

			// An existing file is never overwritten; GetUniqueFile supplies a different name
			// instead.
			if (File.Exists(pdfName))
			{
				pdfName = FileHelper.GetUniqueFile(pdfName);
			}

			return pdfName;
		}

		private int PrintPrintJobs(PdfOrder pdfFiles, double wid, double len, PdfManage pdfManage,
			PdfPressStoredData pdfSettings,
			string pdfName, string orderNumber)
		{
			// The page count from PrintPressDocument is returned as is, and zero means nothing was
			// written.
			var pagesOut = pdfManage.PrintPressDocument(pdfFiles, pdfName, wid, len, pdfSettings.Slug, pdfSettings.Bleed, pdfSettings.AddBleed,
				pdfSettings.CropMarks, pdfSettings.CropBox);

			if (pagesOut == 0)
			{
				return 0;
			}

			return pagesOut;
		}

		private static (SuccessStatus, string) UpdatePdfPrintJob(IList<PrintJob> printOrderJobs, string printSize, BackprintText backPrintText,
			BackprintInputs backprintInputs)
		{
			foreach (var printOrdJob in printOrderJobs)
			{
				// Entries with an empty file name are skipped, while a null name or a file that is
				// not on disk aborts the whole group.
				if (printOrdJob.ImageFilename == string.Empty)
				{
					continue;
				}

				if (printOrdJob.ImageFilename == null || !File.Exists(printOrdJob.ImageFilename))
				{
					return (SuccessStatus.Error, $"Missing file {printOrdJob.ImageFilename}");
				}

				//Update image to backprint 
				if (backPrintText != null)
				{
					// Only the file name, without its directory, is passed to the backprint text,
					// and BackprintLine1 is overwritten in place on the shared PrintJob.
					var filename = Path.GetFileName(printOrdJob.ImageFilename);
					printOrdJob.BackprintLine1 = backPrintText.BackPrintTextSingleLine(backprintInputs, printSize, filename);
				}
			}

			return (SuccessStatus.Busy, "");
		}

		/// <summary>
		/// Exception reports carry no Folder.
		/// </summary>
		private void OnStatusEvent(string msg, Exception ex, int? jobItem = null)
		{
			// Status is always Error here, whatever the reason the caller reports.
			var _event = new PrintingSuccess
			{
				Message = msg,
				Status = SuccessStatus.Error,
				ExceptionError = ex,
				JobItem = jobItem
			};
			PrintStatusEvent?.Invoke(this, _event);
		}

		private void OnStatusEvent(SuccessStatus successStatus, string msg, int? jobItem = null)
		{
			// Unlike the exception overload, this event includes orderFolder, which may still be
			// null or belong to an earlier group.
			var _event = new PrintingSuccess
			{
				Message = msg,
				Status = successStatus,
				Folder = orderFolder,
				JobItem = jobItem
			};

			PrintStatusEvent?.Invoke(this, _event);
		}
	}
}
