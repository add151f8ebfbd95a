using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BackPrint2;
using Output.Dpof;
using ColorConvert;
using ImageInterfaces.ColorConvert;
using OMInterfaces;
using OMInterfaces.Enums;
using OMInterfaces.MinilabInterfaces;
using OMPrintInterfaces;
using OMSqlite2020a;
using OMPrintInterfaces.Order;

namespace Output.Noritsu
{
	/// <summary>
	/// Print to a file folder that Noritsu printer uses
	/// </summary>
	public sealed class PrinterOutNoritsu
	{
		private INoritsuNet _noritsuNet;

		/// <summary>
		/// Event that is invoked when a print succes of failure state is sent
		/// </summary>
		public event EventHandler<PrintingSuccess> PrintStatusEvent;
		
	  /// <summary>
	  /// Print a PrintItem that contains a list of print orders
	  /// </summary>
	  /// <param name="backprintInputs">Text that appears under imge</param>
	  /// <param name="printItem">Print item that contains a list of print orders to print</param>
	  /// <param name="token">Cancellation information to stop job</param>
	  /// <returns></returns>
	  public async Task<SuccessStatus> PrintJobList(BackprintInputs backprintInputs, PrintItem printItem, CancellationToken token)
		{
			var printOrders = printItem.GetPrintOrders();
			var outFolder = printItem.OutFolder;
			
			_noritsuNet = new NoritsuNetData();
			var minilabSettings = await _noritsuNet.NoritsuNetAllSettings(printItem.MinilabId);
			if (minilabSettings == null)
			{
				throw new Exception("Invalid settings: " + printItem.MinilabName);
			}

			double maxProfileFileSize = 0;
			// Without a MaxFileSize setting, 0 is passed to the image processor.
			if (minilabSettings.MaxFileSize.HasValue)
			{
				maxProfileFileSize = (double)minilabSettings.MaxFileSize.Value;
			}

			ImageInterfaces.ColorConvert.IImageProcessor imageProcessor = new ImageProcessor(printItem.Profilesettings, maxProfileFileSize);
		
			OMPrintInterfaces.SuccessStatus result = OMPrintInterfaces.SuccessStatus.NoError;
			var counter = 0;
			foreach (var printOrder in printOrders)
			{
				if (!string.IsNullOrWhiteSpace(printOrder.Channel))
				{
					var indexBool = printOrder.IndexEnum;
					// When the Optimize option is set, the order is handled as DPOF and the duplex
					// quantity is taken from the first job's quantity.
					var dpof = printOrder.Option.HasFlag(CheckOption.Optimize);
					if (dpof)
					{
						// First() runs before the empty check below, so an order with no jobs and
						// Optimize set throws here instead of reporting "No image to print".
						printOrder.DuplexQty = printOrder.PrintJobs.First().Quantity;
					}

					if (!printOrder.PrintJobs.Any())
					{
						OnStatusEvent(SuccessStatus.Error, "No image to print", counter);
						return SuccessStatus.Error;
					}

					DpofOutput dpofOutput = null;
					try
					{
						// The output folder is cleared once, before the order's first job.
						dpofOutput = new DpofOutput(outFolder, imageProcessor, minilabSettings.ExtendedOrder, counter == 0 ? minilabSettings.ClearOutput : false,
							minilabSettings.VerifyPrinted, minilabSettings.TriggerTxt, minilabSettings.Autoprint, true);

						// The handler is added for each order and removed in finally, so a
						// DpofOutput never keeps a reference to this closure.
						dpofOutput.PrintStatusEvent += DpofOutputStatusEvent;

						var orderResult = await dpofOutput.PrintJobAsync(printOrder, backprintInputs, minilabSettings.Backprintid, indexBool, dpof, token);
						if (result != SuccessStatus.Error)
						{
							result = orderResult;
						}
					}
					catch (TaskCanceledException)
					{
						OnStatusEvent(SuccessStatus.Cancelled, "Cancelled");
						return SuccessStatus.Cancelled;
					}
					catch (Exception xx)
					{
						OnStatusEvent(ErrorMessages.GetMessage("Noritsu error", "N-10187"), xx, counter);
						// Other exceptions mark the result as Error but the loop goes on to the
						// next order; once result is Error, later orders do not overwrite it.
						result = SuccessStatus.Error;
					}
					finally
					{
						if (dpofOutput != null)
						{
							dpofOutput.PrintStatusEvent -= DpofOutputStatusEvent;
						}
					}

					dpofOutput = null;
				}
				else
				{
					// An order with no channel stops the list before any later order is printed.
					OnStatusEvent(SuccessStatus.Error, "No channel", counter);
					return SuccessStatus.Error;
				}

				counter++;
			}

			return result;

			// Relays DpofOutput status under this printer's event, tagged with the current order
			// index; events carrying an exception are always reported as Error.
			void DpofOutputStatusEvent(object sender, PrintingSuccess success)
			{
				if (success.ExceptionError != null)
				{
					OnStatusEvent(success.Message, success.ExceptionError, counter);
					return;
				}

				OnStatusEvent(success.Status, success.Message, counter);
			}
		}

		private void OnStatusEvent(string msg, Exception ex, int? jobItem = null)
		{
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
		 var _event = new PrintingSuccess
		 {
			 Message = msg,
			 Status = successStatus,
			 JobItem = jobItem
		 };

		 PrintStatusEvent?.Invoke(this, _event);
	  }
 }
}
