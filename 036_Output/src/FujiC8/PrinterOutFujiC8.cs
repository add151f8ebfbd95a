/*
 * Sends a job list to a Fuji C8 minilab as one print order. Settings stored under the minilab name
 * supply the background id, auto path, backprint mode, page fill, delete option and size limit.
 * The jobs are merged into a single PrintOrder, the images are copied into the order folder, and
 * then the order itself is written. Progress and outcome reach callers only through
 * PrintStatusEvent, and each failure returns at once.
 */
using ColorConvert;
using MeldaNia;
using FujiC8Output;
using OMInterfaces;
using OMInterfaces.MinilabInterfaces;
using OMPrintInterfaces;
using OMPrintInterfaces.Order;
using OMSqlite2020a;
using System;
using System.Collections.Generic;
using System.Linq;
using BackPrint2;
using Converter;
using ImageInterfaces.ColorConvert;
using ImageInterfaces.IccProfiles;

namespace Output.FujiC8
{
    public class PrinterOutFujiC8
    {
        public event EventHandler<PrintingSuccess>? PrintStatusEvent;
        private readonly string _minilabname;
        private readonly ProfileSettings _profilesettings;

        public PrinterOutFujiC8(string minilabname, ProfileSettings profilesettings)
        {
            _minilabname = minilabname;
            _profilesettings = profilesettings;
        }

        public SuccessStatus PrintJobList(IList<RalrenoJob> jobs, string outFolder, BackprintInputs backprintInputs)
        {
            IImageProcessor imageProcessor;
            FujiC8Data fujiC8Data = new FujiC8Data();
            fujiC8Data.FujiC8AllSettings(_minilabname, out Guid? backgroundId, out string? autopath,out string? backgroundname,
                out string[]? fileformats, out bool? deleteAfter, out byte backprintnumber, out byte pagefill, out string mediaType, out double? maxImageSize);
            // All jobs are merged into one print order carrying the order number; the stored page
            // fill byte is cast straight to PageFill.
            PrintOrder printOrder = ConvertRalreno2PrintOrder.GetPrintOrder(jobs, backprintInputs.Ordernumber, (PageFill)pagefill, "", "", "");
            // The stored DSC check is written as condition.txt's DSC_Chk.
            printOrder.AutoCorrect = deleteAfter;
            // A null maximum size becomes 0 for the image processor.
            if (maxImageSize is not null)
            {
                imageProcessor= new ImageProcessor(_profilesettings, maxImageSize.Value);
            }
            else
            {
                imageProcessor = new ImageProcessor(_profilesettings, 0);
            }
            // The stored backprint byte is cast to C8Backprint. The order folder is derived from
            // the order number and created before any file is copied.
            OutputC8 outputC8 = new OutputC8(outFolder, autopath, imageProcessor, (C8Backprint)backprintnumber, true);
            var orderFolder = outputC8.GetOrderFolder(backprintInputs.Ordernumber);
            outputC8.CreateOutputFolder(orderFolder, true);
            if (backgroundId != null)
            {
                // Backprint text for the whole order uses the first job's name, so First throws if
                // jobs is empty while a background id is set.
                Print2Output.SetBackprints(printOrder.PrintJobs, backgroundId.Value, jobs.First().Name, backprintInputs);
            }

            // Images are copied before the order is written, so a copy failure stops before any
            // order data is written.
            if (!outputC8.CopyFiles(orderFolder!, printOrder.PrintJobs))
            {
                OnStatusEvent(SuccessStatus.Failed, "The image files were not copied to " + _minilabname);
                return SuccessStatus.Failed;
            }
            var ok = outputC8.OutputOrder(printOrder, backprintInputs.Ordernumber, false, false, orderFolder);
            if (ok.Item1)
            {
                OnStatusEvent(SuccessStatus.Printed, "Sent to " + _minilabname);
                return SuccessStatus.Printed;
            }
            else
            {
                // The writer's error text is passed to ErrorMessages together with the code
                // F-10057 to build the reported message.
                OnStatusEvent(SuccessStatus.Failed, ErrorMessages.GetMessage(ok.Item2, "F-10057"));
                return SuccessStatus.Failed;
            }
        }

        /// <summary>
        /// Always reports Failed with the exception attached; this overload does not set JobItem.
        /// </summary>
        private void OnStatusEvent(string msg, Exception? ex, int? jobItem = null)
        {
            var onPrintEvent = new PrintingSuccess()
            {
                Message = msg,
                Status = SuccessStatus.Failed,
                ExceptionError = ex
            };
            PrintStatusEvent?.Invoke(this, onPrintEvent);
        }

        /// <summary>
        /// Reports the given status and passes the optional job index through as JobItem.
        /// </summary>
        private void OnStatusEvent(SuccessStatus successStatus, string msg, int? jobItem = null)
        {
            var onPrintEvent = new PrintingSuccess()
            {
                Message = msg,
                Status = successStatus,
                JobItem = jobItem
            };
            PrintStatusEvent?.Invoke(this, onPrintEvent);
        }
    }
}
