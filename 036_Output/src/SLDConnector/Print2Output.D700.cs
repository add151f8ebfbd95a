using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using OMInterfaces;
using OMInterfaces.Enums;
using OMInterfaces.MinilabInterfaces;
using OMPrintInterfaces;

namespace Output
{
	public partial class Print2Output
	{
		/// <summary>
		/// The SLD Printer Connector (Fuji D700) output, type "7". The jobs' images are copied into
		/// the order's folder inside the connector's shared folder (D700Connector deletes it once
		/// the printer has reported) and listed in one D700 order whose TaskID is the order number.
		/// With UseSurface the job's channel is the surface number (700, 701, 702); without it the
		/// surface is left Unknown. An order held by HoldAutoprint is sent only when clicked.
		/// </summary>
		private async Task<SuccessStatus> PrintD700Async(PrintItem printItem, CancellationToken token, bool clicked)
		{
			var jobs = printItem.JobList;
			var minilabName = printItem.MinilabName;
			ID700ConnectorData d700Data = new OMSqlite2020a.D700ConnectorData();
			if (!d700Data.D700ConnectorAllSettings(minilabName, out var folder, out var useSurface, out var indexEnum, out var holdAutoprint))
			{
				_printerStatusManage.SetJobStatuses(jobs, "Output not found", SuccessStatus.Error, minilabName);
				return SuccessStatus.Error;
			}
			if (holdAutoprint && !clicked)
			{
				_printerStatusManage.SetJobStatuses(jobs, "Held, print by hand", SuccessStatus.Held, minilabName);
				return SuccessStatus.Held;
			}

			var orderNumber = jobs.First().RalrenoOrder.OrderNumber;
			var order = new DirectPrint.PrintingOrderD700 { TaskID = orderNumber };
			try
			{
				await Task.Run(() =>
				{
					var orderFolder = Path.Combine(folder, orderNumber);
					FileHelper.DirectoryCreate(orderFolder, 3);
					var count = 0;
					foreach (var job in jobs)
					{
						var surface = useSurface && int.TryParse(job.JobChannel.Channel, out var s) ? s : (int)DirectPrint.MediaSurface.Unknown;
						var border = job.JobChannel.Option.HasFlag(CheckOption.Border) ? 1 : 0;
						foreach (var printJob in ConvertRalreno2PrintOrder.GetPrintJobs(job, orderNumber))
						{
							// Named order-image-count, the form Print.OriginalImage reads back; the count
							// runs over the whole order, so an image in two jobs gets two files.
							var file = Path.Combine(orderFolder, orderNumber + "-" + Path.GetFileNameWithoutExtension(printJob.ImageFilename) + "-" + ++count + Path.GetExtension(printJob.ImageFilename));
							File.Copy(printJob.ImageFilename, file, true);
							order.Prints.Add(new DirectPrint.Print { File = file, Width = job.WidthIn, Height = job.HeightIn, Qty = printJob.Quantity, Border = border, Surface = surface });
						}
					}
				}, token);
			}
			catch (OperationCanceledException)
			{
				_printerStatusManage.SetJobStatuses(jobs, "Printing cancelled.", SuccessStatus.Cancelled, minilabName);
				return SuccessStatus.Cancelled;
			}
			catch (Exception ex)
			{
				_printerStatusManage.SetJobStatuses(jobs, "Cannot copy images", ex, minilabName);
				return SuccessStatus.Error;
			}
			if (order.Prints.Count == 0)
			{
				_printerStatusManage.SetJobStatuses(jobs, "No image to print", SuccessStatus.Error, minilabName);
				return SuccessStatus.Error;
			}

			using (var connector = new SLDConnector.D700Connector(folder, indexEnum ?? OrderIndexEnum.None))
			{
				// The connector reports each stage (waiting, printed n/m on a machine, the printer's
				// final report) to all jobs of the order.
				connector.SldEvent += (sender, sldEvent) => _printerStatusManage.SetJobStatuses(jobs, sldEvent.Message, sldEvent.Progress, minilabName, string.Empty);
				var result = await connector.WriteOrderAsync(order, orderNumber, minilabName, new[] { token });
				// The first nine members of the two enums agree by number.
				return (SuccessStatus)result;
			}
		}
	}
}
