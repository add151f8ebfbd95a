/*
 * Prints a list of PrintOrders to an Epson lab through DPOF output, one order at a time in list
 * order. For each order it loads the lab's settings by minilab id and may clear the output folder
 * before the first order. It then builds a DpofOutput whose status events are relayed through this
 * class's PrintStatusEvent, tagged with the order's index. The overall result is Error if any
 * order failed, otherwise the last order's result. A helper also picks the next free sequential
 * "p"-prefixed order folder and stores the following number.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ColorConvert;
using MeldaNia;
using ImageInterfaces.ColorConvert;
using ImageInterfaces.IccProfiles;
using OMInterfaces.Enums;
using OMInterfaces.MinilabInterfaces;
using OMPrintInterfaces;
using OMPrintInterfaces.Order;
using Output.Dpof;
using OMSqlite2020a;

namespace Output.Epson
{
    internal class PrintEpsonDpof
    {
        private readonly string _minilabname;
        private readonly Guid _minilabId;
        private IEpsonDpof _epsonDpofData;
        public event EventHandler<PrintingSuccess> PrintStatusEvent;

        public PrintEpsonDpof(Guid minilabId, string minilabname)
        {
            _minilabname = minilabname;
            _minilabId = minilabId;
        }

        /// <summary>
        /// Orders are awaited one after another, so order n+1 only starts once order n has finished
        /// or thrown. The same token goes to each order.
        /// </summary>
        public async Task<SuccessStatus> PrintJobList(List<PrintOrder> printOrders, string outFolder, BackPrint2.BackprintInputs backprintInputs, CancellationToken token)
        {
            // Once an order ends in Error, later orders do not overwrite it; an empty list returns
            // Printed.
            SuccessStatus success = SuccessStatus.Printed;
           
            // The counter is the order's position in the list: 0 triggers the folder clear, and it
            // is also the index reported in status events.
            int counter = 0;
            foreach (PrintOrder printOrder in printOrders)
            {
               
                var jobIndex = counter;
                counter++;
                var orderResult = await PrintEpson(printOrder, jobIndex, _minilabId, backprintInputs, outFolder, token);
                if (success != SuccessStatus.Error)
                {
                    success = orderResult;
                }

            }

            return success;
        }
        private async Task<SuccessStatus> PrintEpson(PrintOrder printOrder, int jobIndex, Guid minilabId, BackPrint2.BackprintInputs backprintInputs, string outputPath, CancellationToken token)
        {
            // Settings are reloaded for every order. If they are missing, the order returns Error
            // without raising a status event.
            _epsonDpofData = new EpsonDpofData();
            var defsettings = await _epsonDpofData.EpsonDpofSettings(minilabId);
            if (defsettings == null) return SuccessStatus.Error;


            // ClearOutput empties the whole output folder once, before the list's first order.
            if (jobIndex == 0 && defsettings.ClearOutput.HasValue && defsettings.ClearOutput.Value)
            {
               
                FileHelper.ClearFolders(outputPath);
            }

            // A null size limit becomes 0 for the ImageProcessor.
            double maxFileSize = 0;
            if (defsettings.MaxFileSize.HasValue)
            {
                maxFileSize = defsettings.MaxFileSize.Value;
            }

            // This check runs after the clear, so an empty first order still empties the output
            // folder.
            if (!printOrder.PrintJobs.Any())
            {
                OnStatusEvent(SuccessStatus.Error, "No image to print");
                return SuccessStatus.Error;
            }

            // Each order gets a default ProfileSettings instead of one supplied by the caller.
            IImageProcessor imageProcessor = new ImageProcessor(new ProfileSettings(), maxFileSize);

            bool verifyPrinted = false;
            // DpofOutput waits for the lab to take the order when the VerifyPrinted option is set.
            if (defsettings.Options.HasValue && defsettings.Options.Value.HasFlag(MinilabOption.VerifyPrinted))
            {
                verifyPrinted = true;
            }
            const bool relativePath = false;
            // The handler is a new closure per order and captures that order's index. Events
            // carrying an exception go through the overload that always reports Error; others keep
            // DpofOutput's status.
            EventHandler<PrintingSuccess> statusHandler = (sender, success) =>
            {
                int? lastJobDone = +jobIndex;
                if (success.ExceptionError != null)
                {
                    OnStatusEvent(success.Message, success.ExceptionError, lastJobDone);
                }
                else
                {
                    OnStatusEvent(success.Status, success.Message,lastJobDone); 
                }
            };
            DpofOutput dpofOutput = null;
            try
            {
                // The output folder was already cleared above, so DpofOutput does not clear it again.
                dpofOutput = new DpofOutput(outputPath, imageProcessor, false, false, verifyPrinted,
                    false, null, false);
                dpofOutput.PrintStatusEvent += statusHandler;
                // The result of DpofOutput becomes this order's result, which the caller folds
                // into the list's overall status.
                var success = await dpofOutput.PrintJobAsync(printOrder, backprintInputs, null, printOrder.IndexEnum, relativePath, token);
                return success;
            }
            catch (TaskCanceledException exception)
            {
                // Cancellation is reported without a job index, and the loop in PrintJobList still
                // goes on to the remaining orders.
                OnStatusEvent(SuccessStatus.Cancelled, "Cancelled");
                return SuccessStatus.Cancelled;
            }
            catch (Exception e)
            {
                // Any other exception is reported with a coded message and the order's index, then
                // falls through to return Error.
                OnStatusEvent(ErrorMessages.GetMessage("Epson error", "E-10187"), e, jobIndex);
            }
            finally
            {
                // Detaching in finally stops this order's closure from relaying any later events
                // from that DpofOutput, whatever the outcome.
                if (dpofOutput != null) dpofOutput.PrintStatusEvent -= statusHandler;
                
            }
            return SuccessStatus.Error;
        }

        public static PrintOrder GetPrintOrder(RalrenoJob ralrenoJob)
        {
            return ConvertRalreno2PrintOrder.GetPrintOrder(ralrenoJob);
        }

        /// <summary>
        /// Creates outFolder if it is missing. With no subfolders, it stores 1 and returns the path
        /// for "p0000001" without creating that folder. Otherwise it starts from the stored number
        /// and steps past numbers already in use. For example, stored 5 with "p0000005" present
        /// tries 6, creates "p0000006" and stores 7.
        /// </summary>
        private string GetNextSeqOrderFolder(Guid minilabId, string outFolder)
        {
            if (!Directory.Exists(outFolder))
            {
                FileHelper.DirectoryCreate(outFolder);
            }
            IEpsonDpof epsonDpofData = new EpsonDpofData();
            var directoryInfo = new DirectoryInfo(outFolder);
            if (!directoryInfo.GetDirectories().Any())
            {
                epsonDpofData.SetOrderNumber(minilabId, 1);
                return Path.Combine(outFolder, "p0000001");
            }
            var orderNo = epsonDpofData.GetOrderNumberString(out var newNumber);

            while (Foldernumberexists(directoryInfo, orderNo))
            {
                newNumber += 1;
                // Numbers are zero-padded to seven digits so folder names match the "p" plus
                // seven-digit form searched for.
                orderNo = newNumber.ToString(CultureInfo.InvariantCulture).PadLeft(7, '0');
            }
            var newfoldername = Path.Combine(outFolder, "p" + orderNo);
            FileHelper.DirectoryCreate(newfoldername);
            epsonDpofData.SetOrderNumber(minilabId, newNumber + 1);
            return newfoldername;
        }

        private static bool Foldernumberexists(DirectoryInfo di, string subfolder)
        {
            // "?" matches any single leading character, so a folder such as "x0000006abc" also
            // counts as taken. GetLength(0) is the number of matches.
            var directories = di.GetDirectories("?" + subfolder + "*");

            return directories.GetLength(0) > 0;
        }


        /// <summary>
        /// This overload always reports Error.
        /// </summary>
        private void OnStatusEvent(string msg, Exception ex, int? jobItem = null)
        {
            PrintingSuccess ps = new PrintingSuccess
                {Message = msg, Status = SuccessStatus.Error, ExceptionError = ex, JobItem = jobItem};
            PrintStatusEvent?.Invoke(this, ps);
            
        }
        /// <summary>
        /// Unlike the overload above, the caller chooses the status, and no exception is attached.
        /// </summary>
        private void OnStatusEvent(SuccessStatus successStatus, string msg, int? jobItem = null)
        {
            PrintingSuccess ps = new PrintingSuccess(){Message = msg,Status = successStatus, JobItem = jobItem};
            PrintStatusEvent?.Invoke(this,ps);
        }
    }
}
