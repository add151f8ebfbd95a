/*
 * Prints RalrenoJobs on a Windows printer. PrintJobList first checks that the printer exists. For
 * each job, ProcessRalrenoJob then loads the saved page setup (devmode, schema and mode flags) for
 * the lab, printer and channel, converts the job into a PrintOrder, drops entries without an
 * image, optionally adds an index print, and passes the rest to WinPrint. Results and progress are
 * reported only through PrintStatusEvent, with JobItem set to the job's list position where it is
 * known.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ColorConvert;
using MeldaNia;
using ImageInterfaces.IccProfiles;
using OMInterfaces;
using OMInterfaces.MinilabInterfaces;
using OMPrintInterfaces;
using OMPrintInterfaces.Order;
using WinPrinterOutput;
using OMSqlite2020a;
using Notify;
using System.Threading.Tasks;

namespace Output.WinPrinter
{
    internal sealed class WinPrinter
    {
        private readonly string _printerName;
        private readonly ProfileSettings _profilesettings;
        /// <summary>
        /// When set, non-index jobs get an index print of this kind added before printing.
        /// </summary>
        private readonly int? _indexPrintOption;
        private readonly string _labName;
        /// <summary>
        /// Overwritten by each job's page setup, so it holds the flags of the job being printed.
        /// </summary>
        private WinPrinterMode _options;

        public event EventHandler<PrintingSuccess> PrintStatusEvent;



        /// <summary>
        /// When the profile settings are not marked as set, UseIccProfile is changed to
        /// ProfileOption.Printer on the object passed in.
        /// </summary>
        public WinPrinter(string labName, ProfileSettings profilesettings, string printerName,
            int? indexPrintOption)
        {
            _profilesettings = profilesettings;
            if (!_profilesettings.IsSet)
            {
                _profilesettings.UseIccProfile = ImageInterfaces.IccProfiles.ProfileOption.Printer;
            }

            _indexPrintOption = indexPrintOption;
            _printerName = printerName;
            _labName = labName;
        }

        public async Task<SuccessStatus> PrintJobList(List<RalrenoJob> jobs, string minilabName, Guid minilabId)
        {
            if (!WinPrint.PrinterExists(_printerName))
            {
                OnStatusEvent(SuccessStatus.PrintError, "Printer not found");

                return SuccessStatus.PrintError;
            }


            IWinPrinterPagesData winPrinterPagesData = new WinPrinterPagesData();
            // An empty list starts as false, so it returns PrintError without printing anything.
            bool success = jobs.Any();
            // Every job is printed; the list fails when any of its jobs failed.
            foreach (var job in jobs)
            {
                // Because the results are combined with &=, every job still runs after a failure;
                // results true, false, true give PrintError.
                success &= await ProcessRalrenoJob(job, jobs, minilabName, minilabId,winPrinterPagesData);
            }

            return success ? SuccessStatus.Success : SuccessStatus.PrintError;
        }

        private async Task<bool> ProcessRalrenoJob(RalrenoJob job, List<RalrenoJob> jobs, string minilabName, Guid minilabId, IWinPrinterPagesData winPrinterPagesData)
        {
            var devmode = winPrinterPagesData.GetDevMode(minilabId, _printerName, job.JobChannel.Channel, out var schema,
                out _options);

            // With no saved page setup for this lab, printer and channel, the job fails, but the
            // list goes on.
            if (devmode == null)
            {
                var msg = minilabName + " Printer page setting not found";

                OnStatusEvent(SuccessStatus.PrintError, msg, jobs.GetSafeIndex(job));
                return false;
            }


            bool split = false;
            bool collate = false;

            var nimageCount = 0;
            var printOrder = ConvertRalreno2PrintOrder.GetPrintOrder(job);

            var frameless = new List<PrintJob>();

            foreach (var printJob in printOrder.PrintJobs)
            {
                if (printJob.ImageFilename != null)
                {
                    nimageCount += 1;
                    // The source image is printed directly; the Crop flag selects CropFill, and
                    // otherwise the image keeps its aspect ratio.
                    printJob.DestFilename = printJob.ImageFilename;

                    printJob.FitFill = _options.HasFlag(WinPrinterMode.Crop)
                        ? PageFill.CropFill
                        : PageFill.UseRatio;
                }
                else
                {
                    frameless.Add(printJob);
                }
            }

            //remove any frameless from the order
            foreach (var printJob in frameless)
            {
                // Removal happens in a second loop because removing from PrintJobs while
                // enumerating it would throw.
                printOrder.PrintJobs.Remove(printJob);
            }

            if (_options.HasFlag(WinPrinterMode.Collate))
            {
                collate = true;
            }

            // Reverse order applies only to photo factory jobs whose page setup has the Reverse
            // flag.
            var reverse = job.IsPhotoFactory && _options.HasFlag(WinPrinterMode.Reverse);


            // Index jobs never get a further index print of their own.
            if (!job.IsIndex && _indexPrintOption != null)
            {
                await IndexPrint.OrderPrint.GetIndexPrint(printOrder,
                    (OrderIndexEnum)(_indexPrintOption.GetValueOrDefault()), _labName, "", default(PrinterType), false);
            }

            var winProcess = new WinProcess(_profilesettings, _options.HasFlag(WinPrinterMode.Crop))
            {
                CropMarks = _options.HasFlag(WinPrinterMode.CropMarks),
                CentreImage = _options.HasFlag(WinPrinterMode.AutoCentre)
            };

            // A new WinPrint is created and subscribed for each job, so progress events refer to
            // the job now printing.
            var winPrint = new WinPrint(winProcess, reverse);
           
            winPrint.progress += WinPrint_progress;

            if (split && printOrder.PrintJobs.Count > 1)
            {
                return ProcessSplit(printOrder, job, jobs, winPrint, devmode, schema);
            }

            return PrintJob(job, _printerName, winPrint, devmode, schema, printOrder.WidthIn, printOrder.HeightIn, collate,
                _options.HasFlag(WinPrinterMode.Invert), printOrder.PrintJobs, jobs.GetSafeIndex(job));
        }

        /// <summary>
        /// Manual duplex: positions 0, 2, 4 are printed first; the user flips the sheets and
        /// confirms; then positions 1, 3, 5 are printed, sorted by frame. With five pages that is
        /// positions 0, 2, 4, then 1 and 3. Collate is off for both passes.
        /// </summary>
        private bool ProcessSplit(PrintOrder printOrder, RalrenoJob job, List<RalrenoJob> jobs,WinPrint winPrint,byte[] devmode,int schema)
        {
            var evenSet = printOrder.PrintJobs.Where((item, index) => index % 2 != 0)
                .OrderBy(p => p.FrameNum).ToList();

            var oddPrintJobs = printOrder.PrintJobs.Where((item, index) => index % 2 == 0).ToList();
            
            var printStatus = PrintJob(job, _printerName, winPrint, devmode, schema, printOrder.WidthIn, printOrder.HeightIn, false,
                _options.HasFlag(WinPrinterMode.Invert), oddPrintJobs, jobs.GetSafeIndex(job));

            if (!printStatus)
            {
                return false;
            }
            
            // PrintRetryable is reported while the modal dialog blocks this thread waiting for the
            // user.
            OnStatusEvent(SuccessStatus.PrintRetryable, "Waiting for duplex prompt", jobs.GetSafeIndex(job));
            if (
               MessageBox.Show(
                    _printerName + Environment.NewLine +
                   "When the first set of pages have been printed, flip them over and reload in the tray to print the other side." + Environment.NewLine +
                   " When pages are loaded click OK to continue...",
                    "Manual Duplex for Order number:" + printOrder.OrderNumber, MessageBoxButton.OKCancel,
                    MessageBoxImage.Asterisk, MessageBoxResult.OK) == MessageBoxResult.OK)
            {
                return PrintJob(job, _printerName, winPrint, devmode, schema, printOrder.WidthIn, printOrder.HeightIn, false,
                    _options.HasFlag(WinPrinterMode.Invert), evenSet, jobs.GetSafeIndex(job));
            }
            else
            {
                // Cancelling reports PrintUnknown and fails the job without printing the second
                // side.
                OnStatusEvent(SuccessStatus.PrintUnknown, "Cancelled", jobs.GetSafeIndex(job));
                return false;
            }
        }

        /// <summary>
        /// An exception in the args is reported as PrintError along with it; otherwise IsError
        /// chooses between PrintError and Printed.
        /// </summary>
        private void WinPrint_progress(object sender, PrintEventArgs winPrintEventArgs)
        {
            var status = winPrintEventArgs.IsError ? SuccessStatus.PrintError : SuccessStatus.Printed;

            if (winPrintEventArgs.ExceptionError != null)
            {
                OnStatusEvent(_printerName + " " + winPrintEventArgs.Message, winPrintEventArgs.ExceptionError);
                return;
            }

            OnStatusEvent(status, _printerName + " " + winPrintEventArgs.Message);
        }


        /// <summary>
        /// Returns true only when Print reports success. A failed result and each kind of exception
        /// raise a PrintError event and return false, and out-of-memory errors get their own
        /// message.
        /// </summary>
        private bool PrintJob(RalrenoJob job, string printerName, WinPrint winPrint, byte[] devmode, int schema, double widthIn,
            double heightIn, bool collate, bool invert, List<PrintJob> printJobs, int? jobItem)
        {
            (bool success, string message) winProcess;

            try
            {
                winProcess = winPrint.Print(job.Name, printerName, devmode, schema, widthIn, heightIn,printJobs, collate, invert, false);

                if (winProcess.success)
                {
                    OnStatusEvent(SuccessStatus.Success, winProcess.message, jobItem);
                    return true;
                }
            }
            catch (WinPrintException ex)
            {
                OnStatusEvent(ex.Message,ex, jobItem);
                return false;
            }
            catch (OutOfMemoryException ex)
            {
                OnStatusEvent("Out of memory", ex, jobItem);
                return false;
            }
            catch (Exception ex)
            {
                OnStatusEvent("Error", ex, jobItem);
                return false;
            }

            // Reached only when Print returned without success; its message is passed on.
            OnStatusEvent(SuccessStatus.PrintError, winProcess.message, jobItem);

            return false;
        }

        /// <summary>
        /// Events raised with an exception always carry PrintError.
        /// </summary>
        private void OnStatusEvent(string msg, Exception ex, int? jobItem = null)
        {
            var printingSuccess = new PrintingSuccess { Message = msg, Status = SuccessStatus.PrintError, ExceptionError = ex, JobItem = jobItem };

            PrintStatusEvent?.Invoke(this, printingSuccess);
        }

        private void OnStatusEvent(SuccessStatus successStatus, string msg, int? jobItem = null)
        {
            var printingSuccess = new PrintingSuccess { Message = msg, Status = successStatus, JobItem = jobItem };

            PrintStatusEvent?.Invoke(this, printingSuccess);
        }

    }
}
