using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ImageInterfaces.ColorConvert;
using OMPrintInterfaces;
using OMPrintInterfaces.Order;

namespace Output.Dpof
{
	/// <summary>
	/// Writes one DPOF order: the order folder with its MISC folder, the converted images, and the
	/// description file MISC\AUTPRINT.MRK that the lab's order controller reads.
	/// </summary>
	public class DpofPrint
	{
		private const string DescriptionFile = "AUTPRINT.MRK";
		private readonly string _outFolder;
		private readonly IImageProcessor _imageProcessor;
		private readonly bool? _clearFolder;
		private readonly bool _extendedOrder;
		private readonly Manufacturer _manufacturer;

		public enum QssStatus
		{
			Ok,
			NoResponse,
			Invalid,
			Error
		}

		/// <summary>
		/// The outcome of a step; Msg says why it failed.
		/// </summary>
		public class Result
		{
			public bool OK;
			public string Msg { get; set; }
		}

		public DpofPrint(string outFolder, IImageProcessor imageProcessor, bool? clearFolder, bool extendedOrder, Manufacturer manufacturer)
		{
			_outFolder = outFolder;
			_imageProcessor = imageProcessor;
			_clearFolder = clearFolder;
			_extendedOrder = extendedOrder;
			_manufacturer = manufacturer;
		}

		public DpofFolder OrderFolderPath { get; private set; }

		/// <summary>
		/// Makes the order folder, after emptying the output folder when ClearOutput is set.
		/// </summary>
		public async Task<Result> CreateFolder(PrintOrder printOrder, string subDir)
		{
			try
			{
				if (_clearFolder == true)
					FileHelper.ClearFolders(_outFolder);
				OrderFolderPath = await new DpofFolderCreate(_outFolder, _extendedOrder)
					.CreateFolderAsync(printOrder.OrderNumber, printOrder.Printsize, subDir);
				return new Result { OK = true };
			}
			catch (Exception ex)
			{
				return new Result { Msg = ex.Message };
			}
		}

		/// <summary>
		/// Converts each print's image into the image folder; DestFilename is set to the file
		/// written.
		/// </summary>
		public Result CopyFiles(PrintOrder printOrder)
		{
			foreach (var printJob in printOrder.PrintJobs)
			{
				var destination = FileHelper.GetUniqueFile(Path.Combine(OrderFolderPath.ImageFolder, Path.GetFileName(printJob.ImageFilename)));
				var fileData = _imageProcessor.ProcessImage(printJob.ImageFilename, destination, printJob.AdjustValues);
				if (fileData?.Filename == null)
					return new Result { Msg = $"Cannot copy {printJob.ImageFilename}" };
				printJob.DestFilename = fileData.Filename;
			}
			return new Result { OK = true };
		}

		/// <summary>
		/// Writes the description file, one job per print in the order's sequence.
		/// </summary>
		public Result WriteJob(PrintOrder printOrder, bool? autoCorrect)
		{
			var images = printOrder.PrintJobs
				.Select(p => new DpofImage(p.DestFilename, p.Quantity, p.BackprintLine1, p.BackprintLine2, p.ImageFilename))
				.ToList();
			var header = new DpofHdr(_manufacturer, printOrder.Channel, printOrder.CustomerName, printOrder.Email,
				printOrder.OrderNumber, printOrder.Comment, OrderFolderPath.ImageRelativeFolder, printOrder.Printsize,
				images, autoCorrect, printOrder.DuplexQty);
			try
			{
				File.WriteAllText(Path.Combine(OrderFolderPath.MiscFolder, DescriptionFile), header.ToString());
				return new Result { OK = true };
			}
			catch (Exception ex)
			{
				return new Result { Msg = ex.Message };
			}
		}

		/// <summary>
		/// Waits until the order controller has taken the order, which it shows by removing the
		/// description file. Ok gives the order folder (what is left of it can go); NoResponse
		/// when the wait runs out; Invalid when the order folder is not there. A cancelled wait
		/// throws TaskCanceledException, so the printer reports it as Cancelled.
		/// </summary>
		public async Task<(QssStatus, string)> VerifyQssReceivedAsync(string outFolder, string dirName, int waitMs, CancellationToken token)
		{
			var orderFolder = Path.Combine(outFolder, dirName);
			if (!Directory.Exists(orderFolder))
				return (QssStatus.Invalid, null);

			var descriptionFile = Path.Combine(orderFolder, "MISC", DescriptionFile);
			var waited = 0;
			while (File.Exists(descriptionFile))
			{
				if (waited >= waitMs)
					return (QssStatus.NoResponse, null);
				await Task.Delay(500, token);
				waited += 500;
			}
			return (QssStatus.Ok, orderFolder);
		}
	}
}
