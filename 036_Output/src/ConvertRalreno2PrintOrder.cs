/*
 * Turns RalrenoJob objects into PrintOrder objects. It can merge several jobs into one order using
 * header values from the caller, or build an order from one job's own order, customer and channel
 * data. Both paths collect print jobs through GetPrintJobsList, which filters each job's images
 * and numbers the kept ones as frames.
 */
using MeldaNia;
using OMInterfaces;
using OMInterfaces.Enums;
using OMInterfaces.MinilabInterfaces;
using OMPrintInterfaces.Order;
using System.Collections.Generic;
using System.Linq;

namespace Output
{
    public static class ConvertRalreno2PrintOrder
    {
        /// <summary>
        /// Width and height come only from the first job, so jobs must not be empty or First
        /// throws. Each job's print jobs are appended in list order, and frame numbers restart at 1
        /// for each job.
        /// </summary>
        public static PrintOrder GetPrintOrder(IList<RalrenoJob> jobs, string orderNumber, PageFill pageFill, string kioskId= "", string customerName="", string businessName = "")
        {
            var printorder = new PrintOrder();
            printorder.OrderNumber = orderNumber;
            printorder.KioskOrderId = kioskId;
            printorder.CustomerName = customerName;
            printorder.WidthIn = jobs.First().WidthIn;
            printorder.HeightIn = jobs.First().HeightIn;
            printorder.Comment = orderNumber;
            printorder.FitFill = pageFill;
            foreach (var job in jobs)
            {
                printorder.PrintJobs.AddRange(GetPrintJobsList(job));
            }

            return printorder;
        }

        public static PrintOrder GetPrintOrder(RalrenoJob ralrenoJob)
        {
            var printorder = new PrintOrder();
            printorder.OrderNumber = ralrenoJob.RalrenoOrder.OrderNumber;
            printorder.KioskOrderId = ralrenoJob.RalrenoOrder.KioskOrderId;
            printorder.CustomerName = ralrenoJob.RalrenoOrder.Customer.CustomerName;
            // With no kiosk id, the comment is the order number alone, or empty when that is null;
            // otherwise order "A12" with kiosk "K7" gives "A12#K7".
            printorder.Comment = string.IsNullOrWhiteSpace(ralrenoJob.RalrenoOrder.KioskOrderId) ? 
                ralrenoJob.RalrenoOrder.OrderNumber ?? "" :
                ralrenoJob.RalrenoOrder.OrderNumber + "#" + ralrenoJob.RalrenoOrder.KioskOrderId;
            printorder.WidthIn = ralrenoJob.WidthIn;
            printorder.HeightIn = ralrenoJob.HeightIn;
            printorder.CustomerName = ralrenoJob.RalrenoOrder.Customer.CustomerName;
            printorder.Channel = ralrenoJob.JobChannel.Channel;
            printorder.Printsize = ralrenoJob.Name;
            // Photo-factory jobs never get index prints. Other jobs use the channel's index
            // setting only when its options carry the IndexPrints flag.
            if (ralrenoJob.IsPhotoFactory)
            {
                printorder.IndexEnum = OrderIndexEnum.Ignore;
            }
            else
            {
                printorder.IndexEnum = ralrenoJob.JobChannel.Option.HasFlag(CheckOption.IndexPrints) ? ralrenoJob.JobChannel.IndexEnum : OrderIndexEnum.Ignore;

            }

            printorder.Option = ralrenoJob.JobChannel.Option;
            var printjobs = GetPrintJobsList(ralrenoJob);
            // This assigns a new list instead of appending to the existing one.
            printorder.PrintJobs = printjobs;
            return printorder;
        }

        public static List<PrintJob> GetPrintJobs(RalrenoJob ralrenoJob, string orderNumber)
        {
            return GetPrintJobsList(ralrenoJob);
        }

        private static List<PrintJob> GetPrintJobsList(RalrenoJob ralrenoJob)
        {
            var printjobs = new List<PrintJob>();
            int frame = 0;
            foreach (var jimage in ralrenoJob.Imagelist.ToList())
            {
                // Only images with a filename, Normal format and no Ignore mark become print jobs.
                // Frame is incremented just for those, so frames run 1, 2, 3 with no gaps for
                // skipped images.
                if (!string.IsNullOrEmpty(jimage.ImageFilename) && jimage.ImageFormat == FileFormat.Normal && !jimage.Ignore)
                {
                    printjobs.Add(GetPrintJob(jimage, ++frame, ralrenoJob.JobChannel.Channel, ralrenoJob.IsIndex));
                }
            }
            return printjobs;
        }

        private static PrintJob GetPrintJob(JobImage jobImage, int counter, string channel, bool isIndex)
        {
            // Channel and the index flag come from the job; the file names, adjustments, date,
            // quantity and pixel size come from the image.
            return new PrintJob()
            {
                Channel = channel,
                AdjustValues = jobImage.AdjustValues,
                ImageFilename = jobImage.ImageFilename,
                Filenameshort = jobImage.Filenameshort,
                IsIndex = isIndex,
                PhotoDate = jobImage.PhotoDate,
                FrameNum = counter,
                Quantity = jobImage.Quantity,
                PixelWidth = jobImage.PixelWidth,
                PixelHeight = jobImage.PixelHeight
            };
        }
    }
}
